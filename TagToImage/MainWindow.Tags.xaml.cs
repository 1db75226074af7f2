/*
 * Keeps the window's tag views in step with RFID reader events, and handles the menu, panel, log,
 * tag image and background commands. reader_tagChanged finds the TagItem by Uid in its ReaderItem,
 * or creates one, and then uses FilterOutByAntenna and FilterOutByPosition to decide whether it
 * belongs in the shared tagItemList and tagItemListFreeView collections and in the reader's own
 * DisplayedTagItems and TagItemsWithPosition lists. ModifyTagDisplay applies the same rules to a
 * whole reader when it is shown or hidden. The panel handlers animate grid column and row sizes,
 * remember each size in a field, and store visibility in Settings.Default. Log output is capped at
 * Config.MaxLogLineCount lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Serialization;
using ReaderManagement;
using System.Reflection;
using TagToImage.Properties;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Threading;
using TagToImage.Animations;


namespace TagToImage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region tag add/remove

        /// <summary>
        /// Returns true when the tag should be listed, which is the opposite of what the name
        /// suggests, and callers use it that way: true adds the tag to tagItemList and false
        /// removes it. A tag is kept when its reader is unknown or has no antennas, when it was
        /// seen on antenna 0, or when it was seen on an antenna that is in range and selected.
        /// </summary>
        public bool FilterOutByAntenna(TagItem tagItem)
        {
            // With no reader or no antennas there is nothing to filter against, so every such tag
            // is shown.
            if (tagItem.ReaderTVItem == null || tagItem.ReaderTVItem.Antennas.Count == 0)
            {
                return true;
            }
            else
            {
                // The tag passes if any one of the antennas that saw it passes, so the first match
                // returns. Example: the reader has 4 antennas and the tag was seen on antennas 5
                // and 2. Antenna 5 is skipped as out of range, and antenna 2 is checked at index 1
                // for IsSelected.
                foreach (RfidAntenna ant in tagItem.Tag.AntennaList)
                {
                    // Antenna numbers are 1-based indexes into Antennas. This guard stops a number
                    // above the count from indexing past the list. A negative number would still
                    // reach the index below.
                    if (ant.AntennaNumber <= tagItem.ReaderTVItem.Antennas.Count)
                    {
                        // Antenna 0 has no entry in Antennas, so a tag reported on it is always
                        // kept.
                        if (ant.AntennaNumber == 0)
                        {
                            return true;
                        }
                        else if (tagItem.ReaderTVItem.Antennas[ant.AntennaNumber - 1].IsSelected)
                        {
                            return true;
                        }
                    }
                }
            }

            // No antenna in range was selected, so the tag is hidden.
            return false;
        }

        /// <summary>
        /// Returns true when the tag should appear in the free-view list with a computed position.
        /// This needs the reader to be in antenna scan mode, and the first in-range antenna that
        /// decides the result must have a position.
        /// </summary>
        public bool FilterOutByPosition(TagItem tagItem)
        {
            // With no reader, no antennas or antenna scan mode off, no tag can be placed.
            if (tagItem.ReaderTVItem == null || tagItem.ReaderTVItem.Antennas.Count == 0 || !tagItem.ReaderTVItem.IsScanModeAnt)
            {
                return false;
            }
            else
            {
                foreach (RfidAntenna ant in tagItem.Tag.AntennaList)
                {
                    if (ant.AntennaNumber <= tagItem.ReaderTVItem.Antennas.Count)
                    {
                        // Unlike FilterOutByAntenna, antenna 0 rules the tag out. This only
                        // happens when antenna 0 is met before any positioned antenna in the tag's
                        // AntennaList, so the order of that list can change the answer.
                        if (ant.AntennaNumber == 0)
                        {
                            return false;
                        }
                        else if (tagItem.ReaderTVItem.Antennas[ant.AntennaNumber - 1].HasPosition)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Handles every tag event from a reader. TagAdded and TagUpdated either refresh an
        /// existing TagItem or create one; any other action is treated as a removal. The display
        /// lists are only reconciled while the reader is selected or shown. While it is hidden, the
        /// item is kept in readerItem.TagItems, and ModifyTagDisplay brings it into view later.
        /// </summary>
        private void reader_tagChanged(object sender, TagChangedEventArgs e)
        {
            if (e.Action == TagListAction.TagAdded ||
                e.Action == TagListAction.TagUpdated)
            {
                // The RfidReader carries its ReaderItem in objRef; both casts are assumed to
                // succeed, since readerItem is used right away.
                RfidReader reader = sender as RfidReader;
                ReaderItem readerItem = reader.objRef as ReaderItem;

                bool found = false;
                // Linear search by Uid, so the cost grows with the number of tags the reader
                // holds. Uids are expected to be unique per reader, and only the first match is
                // updated.
                foreach (TagItem tagItem in readerItem.TagItems)
                {
                    if (tagItem.Tag.Uid == e.Tag.Uid)
                    {
                        found = true;
                        // The new tag object replaces the old one, so the antenna list and
                        // position checks below use the latest reading.
                        tagItem.Tag = e.Tag;
                        UpdateLEDPosition(tagItem);

                        // The visible state is changed only when it disagrees with the filter, so
                        // no list gets the same item added twice. DisplayedTagItems mirrors the
                        // reader's share of tagItemList.
                        if (readerItem.IsSelected || readerItem.Show)
                        {
                            if (tagItem.IsDisplayed && !FilterOutByAntenna(tagItem))
                            {
                                tagItem.IsDisplayed = false;
                                tagItemList.Remove(tagItem);
                                readerItem.DisplayedTagItems.Remove(tagItem);
                            }
                            else if (!tagItem.IsDisplayed && FilterOutByAntenna(tagItem))
                            {
                                tagItem.IsDisplayed = true;
                                tagItemList.Add(tagItem);
                                readerItem.DisplayedTagItems.Add(tagItem);
                            }

                            // A tag that no longer qualifies for a position is taken out of the
                            // free view first, so the block below can add it back on a later
                            // event.
                            if (tagItem.HasPosition && !FilterOutByPosition(tagItem))
                            {
                                tagItem.HasPosition = false;
                                tagItemListFreeView.Remove(tagItem);
                                readerItem.TagItemsWithPosition.Remove(tagItem);
                            }
                            // A tag that already has a position is recomputed through
                            // UpdatePosition on every update, so its place in the free view
                            // follows the latest antenna readings.
                            if (FilterOutByPosition(tagItem))
                            {
                                if (!tagItem.HasPosition)
                                {
                                    tagItem.ChangePos(UpdatePosition(tagItem));
                                    tagItem.HasPosition = true;
                                    tagItemListFreeView.Add(tagItem);
                                    readerItem.TagItemsWithPosition.Add(tagItem);
                                }
                                else
                                {
                                    tagItem.ChangePos(UpdatePosition(tagItem));
                                }

                            }
                            // update tag group in the tag grid
                            UpdateTagGroup(tagItem);
                            // update grid animation
                            UpdateTrayPosition(tagItem);
                        }
                        // Stops at the first Uid match; found stays true, so the create branch
                        // below is skipped.
                        break;
                    }
                }
                if (!found)
                {
                    // The fourth argument ties the item to its ReaderItem, which the filters read
                    // through ReaderTVItem.
                    TagItem item = new TagItem(e.Tag, reader, null, readerItem);
                                        
                    // A stored config with the same Uid is attached before the item is listed, so
                    // its image and settings apply from the start.
                    LinkTagConfig(item);

                    readerItem.TagItems.Add(item);
                    readerItem.TagCount++;

                    // check if the LED needs to be updated on the reader
                    UpdateLEDPosition(item);

                    // Same rules as the update path. A new item starts with IsDisplayed and
                    // HasPosition false, so only the add branches are needed.
                    if (readerItem.IsSelected || readerItem.Show)
                    {
                        if (FilterOutByAntenna(item))
                        {
                            item.IsDisplayed = true;
                            tagItemList.Add(item);
                            readerItem.DisplayedTagItems.Add(item);
                        }

                        // The position is set with ChangePos before the item enters
                        // tagItemListFreeView, so the free view first shows it at its computed
                        // place.
                        if (FilterOutByPosition(item))
                        {
                            item.ChangePos(UpdatePosition(item));
                            item.HasPosition = true;
                            tagItemListFreeView.Add(item);
                            readerItem.TagItemsWithPosition.Add(item);
                        }

                      

                        // update tag group in the tag grid
                        UpdateTagGroup(item);

                        // update grid animation
                        UpdateTrayPosition(item);
                    }
                }
            }
            else
            {
                // Removal path. The item is found by Uid and taken out of every collection and
                // view that may hold it, in this order, before it is dropped from TagItems.
                RfidReader reader = sender as RfidReader;

                ReaderItem readerItem = reader.objRef as ReaderItem;

                foreach (TagItem tagItem in readerItem.TagItems)
                {
                    if (tagItem.Tag.Uid == e.Tag.Uid)
                    {
                        // check if the LED needs to be resetted on the reader and reset it
                        if (readerItem.SetLEDOnTag && tagItem.LedTrayPosition != 0)
                        {
                            // Sets the LED at this tray position to state 0. Position 0 is
                            // skipped, so a tag without a tray position sends no command.
                            reader.SetLEDStateSingle(tagItem.LedTrayPosition, 0);
                        }

                        // remove tag from any lists it was on
                        if (tagItem.IsDisplayed)
                        {
                            tagItemList.Remove(tagItem);
                            readerItem.DisplayedTagItems.Remove(tagItem);
                        }
                        if (tagItem.HasPosition)
                        {
                            tagItemListFreeView.Remove(tagItem);
                            readerItem.TagItemsWithPosition.Remove(tagItem);
                        }

                        // remove tag from the tag grid and remove it/all together from the collection
                        if (tagItem.TagGroup != null)
                        {
                            // The group is removed from gridTagGroupCollection only once its last
                            // tag has left it, so other tags in the same group stay on the grid.
                            tagItem.TagGroup.Tags.Remove(tagItem);
                            if (tagItem.TagGroup.Tags.Count == 0)
                            {
                                gridTagGroupCollection.Remove(tagItem.TagGroup);
                            }
                        }
                        // remove flashing animation
                        if (tagItem.TrayPosition != null)
                        {
                            // Whether the tray position is selected must be read before RemoveTag
                            // clears it. Afterwards the memory grid on the left would still point
                            // at the removed tag.
                            bool wasSelected = false;
                            if (TrayDisplay.SelectedItem != null && TrayDisplay.SelectedItem.Equals(tagItem.TrayPosition))
                            {
                                wasSelected = true;
                            }

                            tagItem.TrayPosition.RemoveTag();

                            // if this tray position was selected, then it has a reference on the left hand side. Thus
                            // it must be updated. We just create a new grid.
                            if (wasSelected)
                            {
                                // The memory grid is rebuilt from scratch, not patched.
                                CreateMemGrid();
                            }
                        }

                        // The item is removed from the collection being enumerated. The break
                        // right after it is required, because continuing the foreach over a
                        // changed List would throw.
                        readerItem.TagItems.Remove(tagItem);
                        readerItem.TagCount--;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Brings one reader's tags and antennas into line with its Show and IsSelected flags. When
        /// both are false, everything belonging to the reader is removed from the shared lists and
        /// the grid. Otherwise each antenna and tag is checked against its flags and the filters,
        /// and added or removed one by one. UpdateTagGroup runs for every tag in both branches.
        /// </summary>
        private void ModifyTagDisplay(ReaderItem rtvi)
        {
            if (!rtvi.Show && !rtvi.IsSelected)
            {
                // The loop runs backwards because RemoveAt shifts later elements down; a forward
                // loop would skip the element after each one removed.
                for (int i = tagItemList.Count - 1; i >= 0; i--)
                {
                    // Tags are matched by reader object here, and the per-reader list is cleared
                    // in one step afterwards rather than item by item.
                    if (tagItemList[i].Reader != null && tagItemList[i].Reader.Equals(rtvi.Reader))
                    {
                        tagItemList[i].IsDisplayed = false;
                        tagItemList.RemoveAt(i);
                    }
                }
                rtvi.DisplayedTagItems.Clear();

                for (int i = tagItemListFreeView.Count - 1; i >= 0; i--)
                {
                    // Unlike the loop above, there is no null check on Reader, so every item in
                    // the free view is expected to have one.
                    if (tagItemListFreeView[i].Reader.Equals(rtvi.Reader))
                    {
                        tagItemListFreeView[i].HasPosition = false;
                        tagItemListFreeView.RemoveAt(i);
                    }
                }

                // Antennas on the position display are matched by their ReaderTVItem, the same
                // reader item that was passed in.
                for (int i = displayedAntennaList.Count - 1; i >= 0; i--)
                {
                    if (displayedAntennaList[i].ReaderTVItem.Equals(rtvi))
                    {
                        displayedAntennaList[i].IsDisplayed = false;
                        displayedAntennaList.RemoveAt(i);
                    }
                }
                rtvi.TagItemsWithPosition.Clear();

                // Grid antennas are detached from their group but remain in rtvi.Antennas, so the
                // visible branch can attach them again later.
                foreach (AntennaItem antItem in rtvi.Antennas)
                {
                    if (antItem.IsDisplayedOnGrid)
                    {
                        antItem.AntennaGroup.Antennas.Remove(antItem);
                        antItem.AntennaGroup = null;
                        antItem.IsDisplayedOnGrid = false;
                    }
                }

                foreach (TagItem item in rtvi.TagItems)
                {
                    UpdateTagGroup(item);
                }
            }
            else
            {
                // Antennas follow HasPosition, and grid antennas follow HasPositionOnGrid, with
                // the same rule used for tags: change state only when flag and membership
                // disagree.
                foreach (AntennaItem antItem in rtvi.Antennas)
                {
                    if (antItem.IsDisplayed && !antItem.HasPosition)
                    {
                        antItem.IsDisplayed = false;
                        displayedAntennaList.Remove(antItem);
                    }
                    else if (!antItem.IsDisplayed && antItem.HasPosition)
                    {
                        antItem.IsDisplayed = true;
                        displayedAntennaList.Add(antItem);
                    }

                    if (antItem.IsDisplayedOnGrid && !antItem.HasPositionOnGrid)
                    {
                        antItem.AntennaGroup.Antennas.Remove(antItem);
                        antItem.AntennaGroup = null;
                        antItem.IsDisplayedOnGrid = false;
                    }
                    else if (!antItem.IsDisplayedOnGrid && antItem.HasPositionOnGrid)
                    {
                        // An antenna joins the first group whose horizontal and vertical grid
                        // position equals its own. If no group matches, it stays off the grid and
                        // IsDisplayedOnGrid stays false.
                        foreach (GridAntennaGroup gag in gridAntennaGroupCollection)
                        {
                            if (gag.HorizontalPosition == antItem.GridPositionLeft && gag.VerticalPosition == antItem.GridPositionTop)
                            {
                                antItem.IsDisplayedOnGrid = true;
                                antItem.AntennaGroup = gag;
                                gag.Antennas.Add(antItem);
                                break;
                            }
                        }
                    }
                }

                // Same reconciliation as reader_tagChanged, applied to every tag of the reader.
                foreach (TagItem item in rtvi.TagItems)
                {
                    if (item.IsDisplayed && !FilterOutByAntenna(item))
                    {
                        item.IsDisplayed = false;
                        tagItemList.Remove(item);
                        rtvi.DisplayedTagItems.Remove(item);
                    }
                    else if (!item.IsDisplayed && FilterOutByAntenna(item))
                    {
                        item.IsDisplayed = true;
                        tagItemList.Add(item);
                        rtvi.DisplayedTagItems.Add(item);
                    }

                    if (item.HasPosition && !FilterOutByPosition(item))
                    {
                        item.HasPosition = false;
                        tagItemListFreeView.Remove(item);
                        rtvi.TagItemsWithPosition.Remove(item);
                    }
                    // Unlike the update path, a tag that already has a position keeps it here;
                    // only tags that newly qualify get one computed.
                    if (!item.HasPosition && FilterOutByPosition(item))
                    {

                        item.ChangePos(UpdatePosition(item));
                        item.HasPosition = true;
                        tagItemListFreeView.Add(item);
                        rtvi.TagItemsWithPosition.Add(item);
                    }
                    UpdateTagGroup(item);
                }
            }
        }

        /// <summary>
        /// Overload for the other reader type, with no antenna or position filtering. Hiding
        /// removes its tags from tagItemList, matched by SelretecReaderTVItem, and showing adds
        /// every tag not yet displayed. Free view and grid are left untouched.
        /// </summary>
        private void ModifyTagDisplay(SelretecReaderItem readerItem)
        {
            if (!readerItem.Show && !readerItem.IsSelected)
            {
                for (int i = tagItemList.Count - 1; i >= 0; i--)
                {
                    if (tagItemList[i].SelretecReaderTVItem != null && tagItemList[i].SelretecReaderTVItem.Equals(readerItem))
                    {
                        tagItemList[i].IsDisplayed = false;
                        tagItemList.RemoveAt(i);
                    }
                }
                readerItem.DisplayedTagItems.Clear();
            }
            else
            {
                // IsDisplayed keeps an item from being added a second time when the reader is
                // shown again.
                foreach (TagItem item in readerItem.TagItems)
                {
                    if (!item.IsDisplayed)
                    {
                        item.IsDisplayed = true;
                        tagItemList.Add(item);
                        readerItem.DisplayedTagItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// ScanOnce returns false when a scan is already running, and the log message reports that
        /// case.
        /// </summary>
        void MenuScanOnce_Click(object sender, RoutedEventArgs e)
        {
            if (manager.ScanOnce())
            {
                AddMessageToLog("Scan started");
            }
            else
            {
                AddMessageToLog("Scan start failed. Already a scan in progress!");
            }
        }

        void MenuSetScanMode_Click(object sender, RoutedEventArgs e)
        {
            // Skips events raised while the window is still loading, such as menu check states
            // being set from the markup.
            if (!IsLoaded) return;
            if (SelectedReader != null)
            {
                // The four checked states of the scan mode menu items are passed straight through
                // along with the fixed true and false flags, so the reader receives the full set
                // of options each time one item is toggled.
                SelectedReader.Reader.ChangeScanMode(true, MenuScanModeAc.IsChecked,
                    MenuScanModeAnt.IsChecked, MenuScanModeRssi.IsChecked, MenuScanModeData.IsChecked, false, MenuScanModeType.IsChecked);
            }
        }

        void MenuUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (SelectedReader != null)
            {
                // The file is read in UpdateFirmwareFileOk, which is attached to FileOk, rather
                // than after ShowDialog returns.
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = "Select image";
                openFileDialog.InitialDirectory = RootDirectory;
                openFileDialog.Filter = "All files|*.*";
                openFileDialog.FileOk += UpdateFirmwareFileOk;


                openFileDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Reads the chosen file into memory and hands the bytes to the selected reader. A failure
        /// to open or read the file is caught and logged with the reader's port name; a false
        /// return from UpdateFirmware logs the same message, with the buffer-length detail where it
        /// applies.
        /// </summary>
        private void UpdateFirmwareFileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (SelectedReader == null) return;
            try
            {
                var fn = (sender as OpenFileDialog).FileName;
                var fi = new FileInfo(fn);
                // The buffer size comes from FileInfo.Length. The file is read with one Read call
                // into a buffer of exactly that size.
                var b = new BinaryReader(new FileStream(fn, FileMode.Open));
                //copy the contents of the file into a buffer
                var buffer = new byte[fi.Length];
                b.Read(buffer, 0, (int)fi.Length);
                //close file reader
                b.Close();

                //send the raw bytes to the reader
                if (!SelectedReader.Reader.UpdateFirmware(buffer))
                {
                    // A false return from UpdateFirmware is logged with the same text as a read
                    // failure. The following checks add detail when the buffer was empty.
                    AddMessageToLog(SelectedReader.Reader.PortName, "Failed to open/read the file");
                    if (buffer == null)
                    {
                        AddMessageToLog(SelectedReader.Reader.PortName, "File is null");
                    }
                    else if (buffer.Length == 0)
                    {
                        AddMessageToLog(SelectedReader.Reader.PortName, "File has length 0");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from opening or reading the file, or from the update call, lands
                // here. It is logged against the reader's port, and the dialog still closes.
                AddMessageToLog(SelectedReader.Reader.PortName, "Failed to open/read the file");
            }
        }

        /// <summary>
        /// Runs UpdateScanMode on the selected reader; nothing happens when no reader is selected.
        /// </summary>
        void MenuUpdateScanMode_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (SelectedReader != null)
            {
                SelectedReader.Reader.UpdateScanMode();
            }
        }
        #endregion

        #region INotify events
        /// <summary>
        /// Raised through NotifyPropertyChanged so bindings to this window refresh.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies all databound controls a property has changed.
        /// </summary>
        /// <param name="info">The name of the changed property</param>
        private void NotifyPropertyChanged(String info)
        {
            // The event is null when no binding has subscribed, so it must be checked before it is
            // raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region animation things

        /// <summary>
        /// Each side panel follows the same pattern, used again below for the reader, memory and
        /// log panels. A flag field tracks the hidden state, the size is saved when hiding, and an
        /// animation runs from 0 to the saved size or back. The Completed handler then writes the
        /// final size into the grid definition.
        /// </summary>
        void ShowAntennaDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (antennaDisplayIsHidden)
            {
                antennaDisplayIsHidden = false;
                Settings.Default.ShowAntennaList = true;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = new GridLength(0);
                // Grows back to the width saved by HideAntennaDisplay, as a pixel GridLength.
                ani.To = new GridLength(antennaDisplayWidth);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                // With FillBehavior.Stop, the column falls back to its base Width when the
                // animation ends. AntAnim_Completed sets that base value, so the column ends at
                // the right size and can still be resized by the user.
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(AntAnim_Completed);
                AntennaDisplayColumnDef.BeginAnimation(ColumnDefinition.WidthProperty, ani);
            }
        }

        /// <summary>
        /// The flag check means a second hide request while already hidden does nothing, so the
        /// saved width is not overwritten with 0.
        /// </summary>
        void HideAntennaDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (!antennaDisplayIsHidden)
            {
                antennaDisplayIsHidden = true;
                // The current width is saved before the animation starts, because afterwards it
                // would read 0.
                antennaDisplayWidth = AntennaDisplayColumnDef.Width.Value;
                Settings.Default.ShowAntennaList = false;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = AntennaDisplayColumnDef.Width;
                ani.To = new GridLength(0);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(AntAnim_Completed);
                AntennaDisplayColumnDef.BeginAnimation(ColumnDefinition.WidthProperty, ani);
            }
        }

        /// <summary>
        /// Reads the flag at completion time, not at start. If the panel is toggled again during an
        /// animation, the column therefore settles on the state that was requested last.
        /// </summary>
        void AntAnim_Completed(object sender, EventArgs e)
        {
            if (antennaDisplayIsHidden)
            {
                AntennaDisplayColumnDef.Width = new GridLength(0);
            }
            else
            {
                AntennaDisplayColumnDef.Width = new GridLength(antennaDisplayWidth);
            }
        }

        /// <summary>
        /// Same show pattern as the antenna panel, applied to the reader column and its own saved
        /// width and setting.
        /// </summary>
        void ShowReaderDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (readerDisplayIsHidden)
            {
                readerDisplayIsHidden = false;
                Settings.Default.ShowReaderList = true;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = new GridLength(0);
                ani.To = new GridLength(readerDisplayWidth);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(ReaderAnim_Completed);
                ReaderDisplayColumnDef.BeginAnimation(ColumnDefinition.WidthProperty, ani);
            }
        }

        /// <summary>
        /// Saves the reader column width, then shrinks it to 0.
        /// </summary>
        void HideReaderDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (!readerDisplayIsHidden)
            {
                readerDisplayIsHidden = true;
                readerDisplayWidth = ReaderDisplayColumnDef.Width.Value;
                Settings.Default.ShowReaderList = false;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = ReaderDisplayColumnDef.Width;
                ani.To = new GridLength(0);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(ReaderAnim_Completed);
                ReaderDisplayColumnDef.BeginAnimation(ColumnDefinition.WidthProperty, ani);
            }
        }

        /// <summary>
        /// Sets the final base width of the reader column once its animation stops, following the
        /// flag as it is at that moment.
        /// </summary>
        void ReaderAnim_Completed(object sender, EventArgs e)
        {
            if (readerDisplayIsHidden)
            {
                ReaderDisplayColumnDef.Width = new GridLength(0);
            }
            else
            {
                ReaderDisplayColumnDef.Width = new GridLength(readerDisplayWidth);
            }
        }

        /// <summary>
        /// Same show pattern, applied to the memory column.
        /// </summary>
        void ShowMemoryDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (memoryDisplayIsHidden)
            {
                memoryDisplayIsHidden = false;
                Settings.Default.ShowMemory = true;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = new GridLength(0);
                ani.To = new GridLength(memoryDisplayWidth);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(MemAnim_Completed);
                MemoryDisplayColumnDef.BeginAnimation(ColumnDefinition.WidthProperty, ani);
            }
        }

        /// <summary>
        /// Saves the memory column width, then shrinks it to 0.
        /// </summary>
        void HideMemoryDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (!memoryDisplayIsHidden)
            {
                memoryDisplayIsHidden = true;
                memoryDisplayWidth = MemoryDisplayColumnDef.Width.Value;
                Settings.Default.ShowMemory = false;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = MemoryDisplayColumnDef.Width;
                ani.To = new GridLength(0);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(MemAnim_Completed);
                MemoryDisplayColumnDef.BeginAnimation(ColumnDefinition.WidthProperty, ani);
            }
        }

        /// <summary>
        /// Sets the final base width of the memory column, following memoryDisplayIsHidden as it is
        /// at that moment.
        /// </summary>
        void MemAnim_Completed(object sender, EventArgs e)
        {
            if (memoryDisplayIsHidden)
            {
                MemoryDisplayColumnDef.Width = new GridLength(0);
            }
            else
            {
                MemoryDisplayColumnDef.Width = new GridLength(memoryDisplayWidth);
            }
        }
        /// <summary>
        /// The menu bar is shown and hidden without animation; the flag prevents the setting from
        /// being written again when the state has not changed.
        /// </summary>
        private void ToggleShowMenu_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (menuIsHidden)
            {
                menuIsHidden = false;
                Settings.Default.ShowMenu = true;
                MenuButtons.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the menu buttons give up their layout space.
        /// </summary>
        private void ToggleShowMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (!menuIsHidden)
            {
                menuIsHidden = true;
                Settings.Default.ShowMenu = false;
                MenuButtons.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The log and the sensor chart share one grid row. Showing the log unchecks the sensor
        /// toggle and swaps the visible content, then opens the row if it is closed.
        /// </summary>
        void ShowLogDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ToggleShowSensor.IsChecked = false;
            LogTextBox.Visibility = Visibility.Visible;
            SensorLabel.Visibility = Visibility.Collapsed;
            LineChart.Visibility = Visibility.Collapsed;
            if (logDisplayIsHidden)
            {
                logDisplayIsHidden = false;
                Settings.Default.ShowLog = true;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = new GridLength(0);
                ani.To = new GridLength(logDisplayHeight);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(LogAnim_Completed);
                LogDisplayRowDef.BeginAnimation(RowDefinition.HeightProperty, ani);
            }
        }

        /// <summary>
        /// The row is only closed when the sensor toggle is off as well, because the same row also
        /// hosts the sensor chart.
        /// </summary>
        void HideLogDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            if (!logDisplayIsHidden && !ToggleShowSensor.IsChecked)
            {
                logDisplayIsHidden = true;
                logDisplayHeight = LogDisplayRowDef.Height.Value;
                Settings.Default.ShowLog = false;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = LogDisplayRowDef.Height;
                ani.To = new GridLength(0);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(LogAnim_Completed);
                LogDisplayRowDef.BeginAnimation(RowDefinition.HeightProperty, ani);
            }
        }

        /// <summary>
        /// Mirror of ShowLogDisplay: it unchecks the log toggle, shows the sensor label and chart,
        /// and opens the shared row if needed. Opening the row also sets ShowLog, because that flag
        /// records the row's state.
        /// </summary>
        void ShowSensorDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ToggleShowLog.IsChecked = false;
            LogTextBox.Visibility = Visibility.Collapsed;
            SensorLabel.Visibility = Visibility.Visible;
            LineChart.Visibility = Visibility.Visible;
            Settings.Default.ShowSensor = true;
            if (logDisplayIsHidden)
            {
                logDisplayIsHidden = false;
                Settings.Default.ShowLog = true;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = new GridLength(0);
                ani.To = new GridLength(logDisplayHeight);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(LogAnim_Completed);
                LogDisplayRowDef.BeginAnimation(RowDefinition.HeightProperty, ani);
            }
        }

        /// <summary>
        /// ShowSensor is cleared in all cases, but the shared row only closes when the log toggle
        /// is also off.
        /// </summary>
        void HideSensorDisplay(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            Settings.Default.ShowSensor = false;
            if (!logDisplayIsHidden && !ToggleShowLog.IsChecked)
            {
                logDisplayIsHidden = true;
                logDisplayHeight = LogDisplayRowDef.Height.Value;
                Settings.Default.ShowLog = false;
                GridLengthAnimation ani = new GridLengthAnimation();
                ani.From = LogDisplayRowDef.Height;
                ani.To = new GridLength(0);
                ani.BeginTime = new TimeSpan();
                ani.Duration = new Duration(TimeSpan.FromMilliseconds(gridAnimationTime));
                ani.FillBehavior = FillBehavior.Stop;
                ani.Completed += new EventHandler(LogAnim_Completed);
                LogDisplayRowDef.BeginAnimation(RowDefinition.HeightProperty, ani);
            }
        }


        /// <summary>
        /// Sets the final base height of the shared log and sensor row after either panel animates.
        /// </summary>
        void LogAnim_Completed(object sender, EventArgs e)
        {
            if (logDisplayIsHidden)
            {
                LogDisplayRowDef.Height = new GridLength(0);
            }
            else
            {
                LogDisplayRowDef.Height = new GridLength(logDisplayHeight);
            }
        }
        #endregion

        #region log

        /// <summary>
        /// Appends a line that starts with the current time in the culture's long time format, then
        /// scrolls to the end. Oldest lines are removed until the count is within
        /// Config.MaxLogLineCount.
        /// </summary>
        public void AddMessageToLog(string message)
        {
            if (LogTextBox.Text.Length != 0)
            {
                LogTextBox.Text += "\n";
            }
            LogTextBox.Text += "[" + String.Format("{0:T}", DateTime.Now) + "] " + message;
            LogTextBox.ScrollToEnd();

            // Each pass removes everything up to and including the first newline. Example: with a
            // limit of 3 and the text "a\nb\nc\nd", one pass leaves "b\nc\nd", which is three
            // lines, so the loop stops.
            while (LogTextBox.LineCount > Config.MaxLogLineCount)
            {
                LogTextBox.Text = LogTextBox.Text.Substring(LogTextBox.Text.IndexOf("\n") + 1);
            }
        }

        /// <summary>
        /// Same as the overload above, with an identifier such as a reader's port name written
        /// before the message and separated by " &gt; ".
        /// </summary>
        public void AddMessageToLog(string identifier, string message)
        {
            if (LogTextBox.Text.Length != 0)
            {
                LogTextBox.Text += "\n";
            }
            LogTextBox.Text += "[" + String.Format("{0:T}", DateTime.Now) + "] " + identifier + " > " + message;
            LogTextBox.ScrollToEnd();
            
            while (LogTextBox.LineCount > Config.MaxLogLineCount)
            {
                LogTextBox.Text = LogTextBox.Text.Substring(LogTextBox.Text.IndexOf("\n") + 1);
            }
        }
        #endregion

        #region tag configs
        /// <summary>
        /// Opens an image picker for the TagItem stored in the context menu item's Tag; any other
        /// Tag value does nothing.
        /// </summary>
        private void ChangeTagImage_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Tag is TagItem)
            {
                OpenFileDialog openImageDialog = new OpenFileDialog();
                openImageDialog.Title = "Select image";

                // The dialog starts in the folder that holds the running executable.
                Assembly thisExe = Assembly.GetEntryAssembly();

                string folder = System.IO.Path.GetDirectoryName(thisExe.Location);

                // The TagItem travels on the dialog's Tag, which is how openImageDialogFileOK
                // finds out which tag was chosen.
                openImageDialog.Tag = (sender as MenuItem).Tag;
                openImageDialog.InitialDirectory = folder;
                openImageDialog.Filter = "All images|*.jpg;*.gif;*.bmp;*.png|JPEG images|*.jpg;*.jpeg|GIF images|*.gif|PNG images|*.png|Bitmaps|*.bmp";
                openImageDialog.FileOk += new System.ComponentModel.CancelEventHandler(openImageDialogFileOK);
                openImageDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Stores the chosen path on the tag's config. A config not yet in Config is added in
        /// sorted order once, and IsSaved prevents it from being added again on later changes.
        /// </summary>
        private void openImageDialogFileOK(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TagItem tag = (sender as OpenFileDialog).Tag as TagItem;
            tag.Config.ImageUri = (sender as OpenFileDialog).FileName;
            if (!tag.Config.IsSaved)
            {
                Config.AddTagConfigSorted(tag.Config);
                tag.Config.IsSaved = true;
            }
        }

        /// <summary>
        /// Clears the image path on the config; the config itself stays in whatever collection
        /// already holds it.
        /// </summary>
        private void RemoveTagImage_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as MenuItem).Tag is TagItem)
            {
                ((sender as MenuItem).Tag as TagItem).Config.ImageUri = "";
            }
        }

        /// <summary>
        /// Loads in a tag's config based on a matching tag uid. Leaves the config untouched if none was found.
        /// </summary>
        /// <param name="tagItem">Tag to link a config to.</param>
        private void LinkTagConfig(TagItem tagItem)
        {
            // Only the first config with a matching Uid is used; later duplicates are ignored.
            foreach (TagConfig config in Config.TagConfigs)
            {
                if (config.Uid == tagItem.Tag.Uid)
                {
                    tagItem.Config = config;
                    break;
                }
            }
        }

        /// <summary>
        /// Attaches a config to the matching tag of every reader. The break only leaves the inner
        /// loop, so at most one tag per reader is linked, while all readers are searched.
        /// </summary>
        public void LinkTagItem(TagConfig tagConfig)
        {
            foreach (ReaderItem reader in readerItemList)
            {
                foreach (TagItem item in reader.TagItems)
                {
                    if (tagConfig.Uid == item.Tag.Uid)
                    {
                        item.Config = tagConfig;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds every unsaved tag config to the store in sorted order. Configs already marked
        /// IsSaved are skipped, so running this again adds no duplicates.
        /// </summary>
        public void SaveAllTagConfigs()
        {
            foreach (ReaderItem reader in readerItemList)
            {
                foreach (TagItem item in reader.TagItems)
                {
                    if (!item.Config.IsSaved)
                    {
                        config.AddTagConfigSorted(item.Config);
                        item.Config.IsSaved = true;
                    }
                }
            }
        }
        #endregion

        #region background

        /// <summary>
        /// Lets the user pick a display background image, starting in the executable's folder.
        /// </summary>
        private void ChangeDisplayBackgroundImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openImageDialog = new OpenFileDialog();
            openImageDialog.Title = "Select image";
            Assembly thisExe = Assembly.GetEntryAssembly();

            string folder = System.IO.Path.GetDirectoryName(thisExe.Location);
            openImageDialog.InitialDirectory = folder;
            openImageDialog.Filter = "All images|*.jpg;*.gif;*.bmp;*.png|JPEG images|*.jpg;*.jpeg|GIF images|*.gif|PNG images|*.png|Bitmaps|*.bmp";
            openImageDialog.FileOk += new System.ComponentModel.CancelEventHandler(openDisplayImageDialogFileOK);
            openImageDialog.ShowDialog();
        }

        /// <summary>
        /// Stores the chosen path in Config.DisplayBackgroundImage; closing or cancelling the
        /// dialog does not raise FileOk, so the setting stays as it was.
        /// </summary>
        private void openDisplayImageDialogFileOK(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Config.DisplayBackgroundImage = (sender as OpenFileDialog).FileName;
        }

        #endregion
    }
}
