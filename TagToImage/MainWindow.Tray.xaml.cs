using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using ReaderManagement;
using TagToImage.Windows;



namespace TagToImage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// initializes the tray item collection
        /// </summary>
        private void InitTrayItemCollection()
        {

            // Builds 8 rows of 12, which is 96 items in row-major order: item (i, j) sits at index
            // i * 12 + j. TrayMapping values are used as indexes into this collection, so they
            // must stay within 0..95.
            TrayItemCollection.Clear();
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    TrayItemCollection.Add(new TrayItem(i, j, Config.TrayConfiguration));
                    // Every item is subscribed so that a tag change on the selected slot can
                    // refresh the memory grid.
                    TrayItemCollection[i * 12 + j].PropertyChanged += new PropertyChangedEventHandler(TrayItem_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// fired when a trayitem (in the trayitem collection, not in the tray display) recieves an PropertyChanged event, updates the mem grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TrayItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The grid is rebuilt only when the Tag property changes on the item that is currently
            // selected. Changes on any other slot are ignored.
            if (e.PropertyName == "Tag" && (TrayDisplay.SelectedItem != null) && ((TrayDisplay.SelectedItem as TrayItem).Equals(sender as TrayItem)))
            {
                CreateMemGrid();
            }
        }

        /// <summary>
        /// resets all tray items
        /// </summary>
        private void ResetTrayCollection()
        {
            foreach (TrayItem item in TrayItemCollection)
            {
                item.RemoveTag();
                item.RemoveAntenna();
                item.RemoveSearchStatus();
            }
        }

        /// <summary>
        /// updates the tray item collection according to the SelectedReader
        /// </summary>
        private void UpdateTrayCollection()
        {
            // Every slot is cleared first so that nothing from a previously selected reader
            // remains. With no reader selected, the tray stays empty.
            ResetTrayCollection();
            if (!ReaderSelected)
            {
                return;
            }
            foreach (AntennaItem item in SelectedReader.Antennas)
            {
                // Antenna numbers run from 1 to 96 and are mapped to a collection index through
                // TrayMapping. Numbers outside that range are never placed.
                if (item.Number > 0 && item.Number <= 96)
                {
                    TrayItemCollection[Config.TrayConfiguration.TrayMapping[item.Number]].SetAntenna(item);

                }
            }
            // Only the first entry of a tag's AntennaList decides its slot. When two tags report
            // the same antenna, the first one in TagItems keeps the slot and the other is not
            // shown.
            foreach (TagItem item in SelectedReader.TagItems)
            {
                if (item.Tag.AntennaList.Count >= 1 && item.Tag.AntennaList[0].AntennaNumber > 0 && item.Tag.AntennaList[0].AntennaNumber <= 96 &&
                    !(TrayItemCollection[Config.TrayConfiguration.TrayMapping[item.Tag.AntennaList[0].AntennaNumber]].HasLinkedTag))
                {
                    TrayItemCollection[Config.TrayConfiguration.TrayMapping[item.Tag.AntennaList[0].AntennaNumber]].SetTag(item);
                }

            }

            for (int i = 0; i < 96; i++)
            {
                // SearchStatus is indexed from 0, while antenna numbers start at 1. Entry i
                // therefore belongs to antenna i + 1. SearchStatus must hold at least 96 entries.
                TrayItemCollection[Config.TrayConfiguration.TrayMapping[i + 1]].TrayInf = SelectedReader.SearchStatus[i];
            }
        }

        /// <summary>
        /// updates the position of the tag on the tray, according to its antennanumber
        /// </summary>
        /// <param name="tag">the tag to be checked</param>
        private void UpdateTrayPosition(TagItem tag)
        {
            if (tag.TrayPosition != null)
            {
                if (tag.Tag.AntennaList.Count > 0)
                {
                    // If the tag is already shown in the slot of its current antenna, nothing has
                    // changed.
                    if (tag.Tag.AntennaList[0].AntennaNumber > 0 && tag.Tag.AntennaList[0].AntennaNumber <= 96 &&
                    TrayItemCollection[Config.TrayConfiguration.TrayMapping[tag.Tag.AntennaList[0].AntennaNumber]].HasLinkedTag &&
                    TrayItemCollection[Config.TrayConfiguration.TrayMapping[tag.Tag.AntennaList[0].AntennaNumber]].Tag.Equals(tag))
                    {
                        return;
                    }
                    // The tag is taken off its old slot before being placed on the new one, so it
                    // never appears twice.
                    tag.TrayPosition.RemoveTag();
                    if (tag.Tag.AntennaList.Count >= 1 && tag.Tag.AntennaList[0].AntennaNumber > 0 && tag.Tag.AntennaList[0].AntennaNumber <= 96)
                    {
                        // If another tag already holds the target slot, this tag stays off the
                        // tray. It has already been removed from its old slot.
                        if (!TrayItemCollection[Config.TrayConfiguration.TrayMapping[tag.Tag.AntennaList[0].AntennaNumber]].HasLinkedTag)
                        {
                            TrayItemCollection[Config.TrayConfiguration.TrayMapping[tag.Tag.AntennaList[0].AntennaNumber]].SetTag(tag);
                        }
                        else
                        {
                            return;
                        }

                    }
                }
                else
                {
                    // A tag with no antenna entries is no longer placed anywhere.
                    tag.TrayPosition.RemoveTag();
                }
            }
            else
            {
                if (tag.Tag.AntennaList.Count >= 1 && tag.Tag.AntennaList[0].AntennaNumber > 0 && tag.Tag.AntennaList[0].AntennaNumber <= 96)
                {
                    if (!TrayItemCollection[Config.TrayConfiguration.TrayMapping[tag.Tag.AntennaList[0].AntennaNumber]].HasLinkedTag)
                    {
                        TrayItemCollection[Config.TrayConfiguration.TrayMapping[tag.Tag.AntennaList[0].AntennaNumber]].SetTag(tag);
                    }
                    else
                    {
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// updates the position of the led on the trayitem, according to its antennanumber
        /// </summary>
        /// <param name="tag">the tag to be checked</param>
        private void UpdateLEDPosition(TagItem tag)
        {
            if (tag.ReaderTVItem == null)
            {
                return;
            }
            // LEDs follow tags only when their reader item has SetLEDOnTag enabled.
            if (!tag.ReaderTVItem.SetLEDOnTag)
            {
                return;
            }
            // LedTrayPosition holds the antenna number of the LED this tag has set to state 1.
            // Zero means no LED has been set for this tag.
            if (tag.LedTrayPosition != 0)
            {
                if (tag.Tag.AntennaList.Count > 0)
                {
                    // The tag is still at the same antenna, so the LED already matches.
                    if (tag.Tag.AntennaList[0].AntennaNumber == tag.LedTrayPosition)
                    {
                        return;
                    }
                    // The old slot's LED is set to state 0 before the new one is set to 1, so the
                    // tag never has two LEDs at state 1.
                    tag.Reader.SetLEDStateSingle(tag.LedTrayPosition, 0);
                    tag.LedTrayPosition = 0;
                    if (tag.Tag.AntennaList[0].AntennaNumber > 0 && tag.Tag.AntennaList[0].AntennaNumber <= 96)
                    {
                        tag.Reader.SetLEDStateSingle(tag.Tag.AntennaList[0].AntennaNumber, 1);
                        tag.LedTrayPosition = tag.Tag.AntennaList[0].AntennaNumber;
                    }
                }
                else
                {
                    // The tag has no antenna any more, so its LED is set to state 0 and the
                    // position is cleared.
                    tag.Reader.SetLEDStateSingle(tag.LedTrayPosition, 0);
                    tag.LedTrayPosition = 0;
                }
            }
            else
            {
                if (tag.Tag.AntennaList.Count >= 1 && tag.Tag.AntennaList[0].AntennaNumber > 0 && tag.Tag.AntennaList[0].AntennaNumber <= 96)
                {
                    tag.Reader.SetLEDStateSingle(tag.Tag.AntennaList[0].AntennaNumber, 1);
                    tag.LedTrayPosition = tag.Tag.AntennaList[0].AntennaNumber;
                }
            }
        }

        public double TrayTagSize
        {
            get
            {
                return trayTagSize;
            }
            set
            {
                // The size is clamped to 10..250 and rounded to two decimals, then stored in the
                // application settings. Example: 5 becomes 10, and 123.456 becomes 123.46.
                if (value < 10)
                {
                    value = 10;
                }
                else if (value > 250)
                {
                    value = 250;
                }
                value = Math.Round(value, 2);
                trayTagSize = value;
                TagToImage.Properties.Settings.Default.TrayTagSize = value;

                NotifyPropertyChanged("TrayTagSize");
            }
        }



        /// <summary>
        /// fired when menu item MenuTrayConfig is clicked, opens the tray configuration window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuTrayConfig_Click(object sender, RoutedEventArgs e)
        {

            // Handlers can fire before the window has loaded, so they do nothing until then.
            if (!IsLoaded)
            {
                return;
            }
            // At most one tray configuration window is opened from here; a second click focuses
            // the existing window.
            if (trayConfigWin == null)
            {
                trayConfigWin = new TrayConfigWindow(this);
                trayConfigWin.ResizeMode = ResizeMode.NoResize;
                trayConfigWin.Show();
            }
            else
            {
                trayConfigWin.Focus();
            }
        }

        /// <summary>
        /// fired when a tray display item is double clicked, reads the tag memory of its tag
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void TrayDisplayItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if ((sender != null) && (sender is ListBoxItem) && ((sender as ListBoxItem).DataContext != null)
                && ((sender as ListBoxItem).DataContext is TrayItem) && (((sender as ListBoxItem).DataContext as TrayItem).Tag != null))
            {
                ((sender as ListBoxItem).DataContext as TrayItem).Tag.Reader.ReadTagMemory(((sender as ListBoxItem).DataContext as TrayItem).Tag.Tag.Uid, 0, 8);
            }


        }
        /// <summary>
        /// fired when menuitem GetLedStateMenu.. is clicked, requests the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetLEDStateSingle_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (TrayDisplay.SelectedItem != null && (TrayDisplay.SelectedItem as TrayItem).Antenna != null)
            {
                (TrayDisplay.SelectedItem as TrayItem).Antenna.ReaderTVItem.Reader.GetLEDStateSingle((TrayDisplay.SelectedItem as TrayItem).Antenna.Number);
            }
        }

        private void GetAllLEDStates_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (ReaderSelected)
            {
                SelectedReader.Reader.GetAllLEDStates();
            }
        }

        /// <summary>
        /// fired when menuitem SetLEDStateMenu.. is clicked, sets the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetLEDState0_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (TrayDisplay.SelectedItem != null && (TrayDisplay.SelectedItem as TrayItem).Antenna != null)
            {
                (TrayDisplay.SelectedItem as TrayItem).Antenna.ReaderTVItem.Reader.SetLEDStateSingle((TrayDisplay.SelectedItem as TrayItem).Antenna.Number, 0);
            }
        }
        /// <summary>
        /// fired when menuitem SetLEDStateMenu.. is clicked, sets the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetLEDState1_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (TrayDisplay.SelectedItem != null && (TrayDisplay.SelectedItem as TrayItem).Antenna != null)
            {
                (TrayDisplay.SelectedItem as TrayItem).Antenna.ReaderTVItem.Reader.SetLEDStateSingle((TrayDisplay.SelectedItem as TrayItem).Antenna.Number, 1);
            }
        }
        /// <summary>
        /// fired when menuitem SetLEDStateMenu.. is clicked, sets the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetLEDState2_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (TrayDisplay.SelectedItem != null && (TrayDisplay.SelectedItem as TrayItem).Antenna != null)
            {
                (TrayDisplay.SelectedItem as TrayItem).Antenna.ReaderTVItem.Reader.SetLEDStateSingle((TrayDisplay.SelectedItem as TrayItem).Antenna.Number, 2);
            }
        }

        /// <summary>
        /// property for wether click sets first tray item position
        /// </summary>
        public bool SetTrayFirstItemPosition
        {
            get { return setTrayFirstItemPosition; }
            private set
            {
                setTrayFirstItemPosition = value;
                NotifyPropertyChanged("SetTrayFirstItemPosition");
            }
        }
        /// <summary>
        /// property for wether click sets last tray item position
        /// </summary>
        public bool SetTrayLastItemPosition
        {
            get { return setTrayLastItemPosition; }
            private set
            {
                setTrayLastItemPosition = value;
                NotifyPropertyChanged("SetTrayLastItemPosition");
            }
        }

        /// <summary>
        /// fired when trayconfig window opened & mousebutton is pressed --> initialise clickpoint for coordinates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayDisplay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press point is stored, and the release point in the handler below is averaged
            // with it.
            trayConfigStartPoint = e.GetPosition(TrayDisplay);
        }
        /// <summary>
        /// fired when trayconfig window opened & mousebutton is released --> acquire clickpoint for coordinates
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayDisplay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Double.NaN.Equals(Double.NaN) is true, unlike NaN == NaN, so this catches the reset
            // state. A release with no recorded press since the last configuration is ignored.
            if (trayConfigStartPoint.X.Equals(Double.NaN))
            {
                return;
            }
            trayConfigEndPoint = e.GetPosition(TrayDisplay);

            // This runs on every release, but it changes the configuration only while one of the
            // two set-position modes is on.
            ConfigureFirstTrayItem();
        }

        /// <summary>
        /// configures the first tray item according to the clickpoints (averaged)
        /// </summary>
        private void ConfigureFirstTrayItem()
        {
            if (SetTrayFirstItemPosition)
            {
                // The first slot's position is the midpoint of the press and release points.
                // Example: press (100, 50) and release (104, 54) give margins 102 and 52.
                Config.TrayConfiguration.HorizontalMargin = (trayConfigEndPoint.X + trayConfigStartPoint.X) / 2;
                Config.TrayConfiguration.VerticalMargin = (trayConfigEndPoint.Y + trayConfigStartPoint.Y) / 2;

            }
            else if (SetTrayLastItemPosition)
            {
                // The last slot is 11 columns and 7 rows from the first (12 x 8 grid), so the
                // spacing is the distance divided by those counts. Example: margin 102, last
                // midpoint X 652 gives (652 - 102) / 11 = 50. This needs the margins from the
                // first-item step to be set already.
                Config.TrayConfiguration.HorizontalSpacing = ((trayConfigEndPoint.X + trayConfigStartPoint.X) / 2 - Config.TrayConfiguration.HorizontalMargin) / 11;
                Config.TrayConfiguration.VerticalSpacing = ((trayConfigEndPoint.Y + trayConfigStartPoint.Y) / 2 - Config.TrayConfiguration.VerticalMargin) / 7;
            }
            // Both points go back to NaN so that the next release counts only after a new press.
            trayConfigStartPoint = new Point(Double.NaN, Double.NaN);
            trayConfigEndPoint = new Point(Double.NaN, Double.NaN);
        }

        /// <summary>
        /// fired when menuitem ReadTagMemory.. is clicked, reads tag memory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadSelectedTagMemory_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (TrayDisplay.SelectedItem != null && (TrayDisplay.SelectedItem as TrayItem).Tag != null)
            {
                (TrayDisplay.SelectedItem as TrayItem).Tag.Reader.ReadTagMemory((TrayDisplay.SelectedItem as TrayItem).Tag.Tag.Uid, 0, 8);
            }
        }

        /// <summary>
        /// fired when selected item of tray display is changed, recreates mem grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TrayDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CreateMemGrid();
        }

        /// <summary>
        /// fired when menu item GetLedStateMenu.. is clicked from the context menu, requests the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetLEDStateContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (sender != null && sender is MenuItem && (sender as MenuItem).Tag != null && (sender as MenuItem).Tag is TrayItem
                && ((sender as MenuItem).Tag as TrayItem).Antenna != null)
            {
                ((sender as MenuItem).Tag as TrayItem).Antenna.ReaderTVItem.Reader.GetLEDStateSingle(((sender as MenuItem).Tag as TrayItem).Antenna.Number);
            }
        }
        /// <summary>
        /// fired when menuitem SetLEDStateMenu.. is clicked, sets the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetLEDState0ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (sender != null && sender is MenuItem && (sender as MenuItem).Tag != null && (sender as MenuItem).Tag is TrayItem
                && ((sender as MenuItem).Tag as TrayItem).Antenna != null)
            {
                ((sender as MenuItem).Tag as TrayItem).Antenna.ReaderTVItem.Reader.SetLEDStateSingle(((sender as MenuItem).Tag as TrayItem).Antenna.Number, 0);
            }
        }
        /// <summary>
        /// fired when menuitem SetLEDStateMenu.. is clicked, sets the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetLEDState1ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (sender != null && sender is MenuItem && (sender as MenuItem).Tag != null && (sender as MenuItem).Tag is TrayItem
                && ((sender as MenuItem).Tag as TrayItem).Antenna != null)
            {
                ((sender as MenuItem).Tag as TrayItem).Antenna.ReaderTVItem.Reader.SetLEDStateSingle(((sender as MenuItem).Tag as TrayItem).Antenna.Number, 1);
            }
        }
        /// <summary>
        /// fired when menuitem SetLEDStateMenu.. is clicked, sets the state of the target led, if item has antenna
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetLEDState2ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (sender != null && sender is MenuItem && (sender as MenuItem).Tag != null && (sender as MenuItem).Tag is TrayItem
                && ((sender as MenuItem).Tag as TrayItem).Antenna != null)
            {
                ((sender as MenuItem).Tag as TrayItem).Antenna.ReaderTVItem.Reader.SetLEDStateSingle(((sender as MenuItem).Tag as TrayItem).Antenna.Number, 2);
            }
        }

        /// <summary>
        /// fired when context menu item ReadTagMemory.. is clicked, reads tag memory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadSelectedTagMemoryContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (sender != null && sender is MenuItem && (sender as MenuItem).Tag != null && (sender as MenuItem).Tag is TrayItem
                && ((sender as MenuItem).Tag as TrayItem).Tag != null)
            {
                ((sender as MenuItem).Tag as TrayItem).Tag.Reader.ReadTagMemory(((sender as MenuItem).Tag as TrayItem).Tag.Tag.Uid, 0, 8);
            }
        }

        /// <summary>
        /// fired when menu item  MenuScanOnceSensor is clicked, starts scanning
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuScanOnceSensor_Click(object sender, RoutedEventArgs e)
        {
            // ScanOnce returns false when a sensor scan is already in progress.
            if (manager.LF.ScanOnce())
            {
                AddMessageToLog("Sensor Scan started");
            }
            else
            {
                AddMessageToLog("Sensor Scan start failed. Already a scan in progress!");
            }
        }

        /// <summary>
        /// fired when menuitem WriteMemoryMenu.. is clicked, writes tag memory
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WriteMemoryContextMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if ((sender != null) && (sender is MenuItem) && ((sender as MenuItem).Tag != null)
                && ((sender as MenuItem).Tag is TrayItem) && (((sender as MenuItem).Tag as TrayItem).Tag != null) &&
                ((sender as MenuItem).Tag as TrayItem).Tag.MemCollection != null && ((sender as MenuItem).Tag as TrayItem).Tag.MemCollection.Length > 0)
            {
                // MemCollection is a 2-D array, and Length counts every element. It is flattened
                // in row-major order, for example in a 2 x 4 grid element [1, 2] lands at 4 * 1 +
                // 2 = 6. The whole buffer is written starting at offset 0.
                byte[] toWrite = new byte[((sender as MenuItem).Tag as TrayItem).Tag.MemCollection.Length];
                for (int i = 0; i < ((sender as MenuItem).Tag as TrayItem).Tag.MemCollection.GetLength(0); i++)
                {
                    for (int j = 0; j < ((sender as MenuItem).Tag as TrayItem).Tag.MemCollection.GetLength(1); j++)
                    {
                        toWrite[((sender as MenuItem).Tag as TrayItem).Tag.MemCollection.GetLength(1) * i + j] = ((sender as MenuItem).Tag as TrayItem).Tag.MemCollection[i, j].Element;
                    }
                }
                ((sender as MenuItem).Tag as TrayItem).Tag.Reader.WriteTagMemory(((sender as MenuItem).Tag as TrayItem).Tag.Tag.Uid, 0, toWrite);
            }
        }

        /// <summary>
        /// fired when menu item MenuRemoveSensor is clicked, removes reader management sensor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuRemoveSensor_Click(object sender, RoutedEventArgs e)
        {
            manager.LF.RemoveReader();
        }

        /// <summary>
        /// fired when traysearch button is clicked, starts searching all tags with input string
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartTraySearch_Click(object sender, RoutedEventArgs e)
        {
            // An empty search text is ignored, and nothing is searched without a selected reader.
            if(!this.IsLoaded || !ReaderSelected || TraySearchTB.Text == "")
            {
                return;
            }
            SelectedReader.StartSearch(TraySearchTB.Text);
        }
        /// <summary>
        /// fired when key is relesad in traysearch textbox, starts searching all tags with input string if key is return
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TraySearchTB_KeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search, and an empty search text is ignored.
            if (!this.IsLoaded || !ReaderSelected || TraySearchTB.Text == "" || e.Key != Key.Return)
            {
                return;
            }
            SelectedReader.StartSearch(TraySearchTB.Text);
        }

        /// <summary>
        /// fired when menuitem About is clicked, shows About Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow win = new AboutWindow();
            win.ResizeMode = ResizeMode.NoResize;
            win.ShowDialog();
        }

        /// <summary>
        /// fired when close x is clicked on traysearch panel, hides traysearch panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HideTraySearch_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded || !TraySearchIsDisplayed)
            {
                return;
            }
            this.TraySearchIsDisplayed = false;
        }
        /// <summary>
        /// public property for boolean wether tray search panel should be displayed
        /// </summary>
        public bool TraySearchIsDisplayed
        {
            get { return traySearchIsDisplayed; }
            set
            {
                traySearchIsDisplayed = value;
                this.NotifyPropertyChanged("TraySearchIsDisplayed");
            }
        }

        /// <summary>
        /// fired when menu item to show search is clicked, toggles traySearchIsDisplayed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuShowSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
            {
                return;
            }
            this.TraySearchIsDisplayed = !this.TraySearchIsDisplayed;
        }


        /// <summary>
        /// run garbage collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ForceGC_Click(object sender, RoutedEventArgs e)
        {
            // The second collection reclaims objects that were only released by the finalizers run
            // in between.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

        }
        /// <summary>
        /// remove/disconnect all readers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveAll_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            manager.RemoveReader();
        }

        /// <summary>
        /// fired when menu start scan mode item is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuStartScanModeSelretec_Click(object sender, RoutedEventArgs e)
        {
            // This has an effect only while the selected reader is in hold-tag mode.
            if (SelretecReaderSelected && SelectedSelretecReader.HoldTagMode)
            {
                SelectedSelretecReader.HoldTagModeShowTags = true;
            }
        }

        /// <summary>
        /// fired when menu stop scan mode item is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuStopScanModeSelretec_Click(object sender, RoutedEventArgs e)
        {
            if (SelretecReaderSelected && SelectedSelretecReader.HoldTagMode)
            {
                SelectedSelretecReader.HoldTagModeShowTags = false;
            }
        }

        /// <summary>
        /// fired when menu clear tags menu item is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuClearTagsSelretec_Click(object sender, RoutedEventArgs e)
        {
            // The tag list is cleared on the reader itself, whatever mode it is in.
            if (SelretecReaderSelected)
            {
                SelectedSelretecReader.Reader.HoldTagModeRemoveAllTags();
            }
        }

        private void OpenSelretecConfWin_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedSelretecReader != null)
            {
                // Each click opens a separate window; there is no reuse as with the tray
                // configuration window.
                SelretecReaderConfigWindow win = new SelretecReaderConfigWindow(SelectedSelretecReader);
                win.ResizeMode = ResizeMode.NoResize;
                win.Show();
            }
        }
    
        /// <summary>
        /// opens a new window with the user's manual for this program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuUserManual_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two strings are joined without a separator, so one of them must supply the
                // path separator. Any failure to start the process is reported as a missing
                // manual.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(RootDirectory + USERMANUALLOCATION) { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("Could not find the Tag 2 Image user manual", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }
    }
}
