/*
 * Reacts to reader events, menu clicks, tree-view selection and drag-and-drop to decide which
 * readers, antennas and tags appear, and where. Scan-mode and antenna-count events from an
 * RfidReader reach its ReaderItem through objRef, and affected readers are then redrawn with
 * ModifyTagDisplay. Tree clicks keep one selected reader of three kinds, plus a set of Shift-shown
 * readers in displayedReader. Antennas dropped on the free-view canvas or on grid cells become
 * anchors: tags are placed at an RSSI-weighted average of canvas antenna positions, or grouped at
 * the mean of the grid cells of the antennas that saw them. Drag handlers share
 * DragDropStartPoint, DragDropStartEvent and CanvasDropPos, so a press must be recorded before a
 * move can start a drag, and a drop uses the position last stored by DragEnter or DragOver.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ReaderManagement;
using System.Windows.Interop;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Linq;
using TagToImage.Windows;
using System.ComponentModel;

namespace TagToImage
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        #region ****************************      Reader Methods (for events)    ******************************            
        
        /// <summary>
        /// The sender must be an RfidReader whose objRef holds its ReaderItem. The item re-reads
        /// its scan mode before any redraw. A selected reader also rebuilds the memory grid every
        /// time; a reader that is only shown just has its tags redrawn.
        /// </summary>
        private void reader_changeScanModeSuccessful(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Scan mode changed");

            ((sender as RfidReader).objRef as ReaderItem).UpdateScanMode();

            if (((sender as RfidReader).objRef as ReaderItem).IsSelected)
            {
                ModifyTagDisplay((sender as RfidReader).objRef as ReaderItem);
                CreateMemGrid();
            }
            else if (((sender as RfidReader).objRef as ReaderItem).Show)
            {
                ModifyTagDisplay((sender as RfidReader).objRef as ReaderItem);
            }
        }

        /// <summary>
        /// The failure path still refreshes the item's scan mode and redraws it. Unlike the success
        /// path, the memory grid is rebuilt only when MemGridReader is checked.
        /// </summary>
        private void reader_changeScanModeFailed(Object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Scan mode could not be changed");

            ((sender as RfidReader).objRef as ReaderItem).UpdateScanMode();

            if (((sender as RfidReader).objRef as ReaderItem).IsSelected)
            {
                ModifyTagDisplay((sender as RfidReader).objRef as ReaderItem);
                if (MemGridReader.IsChecked == true)
                {
                    CreateMemGrid();
                }
            }
            else if (((sender as RfidReader).objRef as ReaderItem).Show)
            {
                ModifyTagDisplay((sender as RfidReader).objRef as ReaderItem);
            }
        }

        /// <summary>
        /// A successful update only logs and refreshes the item; nothing is redrawn here.
        /// </summary>
        private void reader_updateScanModeSuccessful(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Scan mode updated");

            ((sender as RfidReader).objRef as ReaderItem).UpdateScanMode();
        }

        /// <summary>
        /// Follows the same rules as a failed scan-mode change: refresh, redraw a selected or shown
        /// reader, and rebuild the memory grid only when MemGridReader is checked.
        /// </summary>
        private void reader_updateScanModeFailed(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Scan mode could not be updated");

            ((sender as RfidReader).objRef as ReaderItem).UpdateScanMode();

            if (((sender as RfidReader).objRef as ReaderItem).IsSelected)
            {
                ModifyTagDisplay((sender as RfidReader).objRef as ReaderItem);
                if (MemGridReader.IsChecked == true)
                {
                    CreateMemGrid();
                }
            }
            else if (((sender as RfidReader).objRef as ReaderItem).Show)
            {
                ModifyTagDisplay((sender as RfidReader).objRef as ReaderItem);
            }
        }

        /// <summary>
        /// The item is resized to the count the reader now reports in AntennaeCount.
        /// </summary>
        private void reader_updateAntennaCountSuccessful(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Antenna count updated");

            ((sender as RfidReader).objRef as ReaderItem).ChangeAntCount((sender as RfidReader).AntennaeCount);
        }

        /// <summary>
        /// A failed antenna-count update changes no item state; it is only logged.
        /// </summary>
        private void reader_updateAntennaCountFailed(Object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Antenna count could not be updated");
        }

        #endregion   


        #region ***************************          Click events from GUI             ***********************************

        
        /// <summary>
        /// A false result from ScanOnce is logged as a scan already in progress, so a second click
        /// during a scan starts nothing.
        /// </summary>
        private void ScanOnce_Click(object sender, RoutedEventArgs e)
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

        
        /// <summary>
        /// Checking and unchecking the menu entry map one-to-one onto starting and stopping the
        /// manager's automatic scan.
        /// </summary>
        private void MenuAutomaticScan_Checked(object sender, RoutedEventArgs e)
        {
           manager.StartAutoScan();
           AddMessageToLog("Automatic scan activated");
        }

        private void MenuAutomaticScan_Unchecked(object sender, RoutedEventArgs e)
        {
            manager.StopAutoScan();
            AddMessageToLog("Automatic scan deactivated");
        }
        
        #endregion


        #region ********************                   TreeView events              *****************************************


        /// <summary>
        /// Selection is kept in each item's own IsSelected and Show flags, not in the tree's native
        /// selection. Plain click on an unselected item selects it and clears any other selection
        /// of any kind. Ctrl-click on the selected item deselects it. Shift-click toggles Show for
        /// readers and Selretec readers. Ctrl and Shift together do nothing. A plain click on an
        /// item that is already selected matches no branch, but the memory grid is still rebuilt at
        /// the end.
        /// </summary>
        private void ReaderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
          
            // Clearing a container's IsSelected below raises this event again with a null new
            // value, and that call stops here.
            if (e.NewValue == null) return;

            // The clicked item's container is deselected at once and focus is returned to the
            // tree, so the next click on the same item raises SelectionChanged again. Any
            // exception while finding the container is swallowed.
            if (e.NewValue is ReaderItem)
            {
                 // My selection is out of initial treeview, so the old selection in the treeview has to be deleted
                 try { (LocalReaderTVI.ItemContainerGenerator.ContainerFromItem((sender as TreeView).SelectedItem) as TreeViewItem).IsSelected = false; 
                       (sender as TreeView).Focus(); 
                 }
                 catch (Exception) { }

                ReaderItem readerItem = (ReaderItem)e.NewValue;

                // With both modifiers held, the handler returns before CreateMemGrid, so nothing
                // at all changes.
                if (IsShiftPressed && IsCtrlPressed)
                    return;

                // displayedReader holds every reader that is shown or selected, so only an
                // unselected reader is added or removed here. For example, Shift-clicking the
                // selected reader flips Show but leaves the display as it is.
                if (IsShiftPressed) // Shift is Pressed only
                {
                    readerItem.Show = !readerItem.Show;
                    if (readerItem.Show && !readerItem.IsSelected)
                    {                      
                        displayedReader.Add(readerItem);
                        ModifyTagDisplay(readerItem);
                    }
                    else if (!readerItem.Show && !readerItem.IsSelected)
                    {
                        displayedReader.Remove(readerItem);
                        ModifyTagDisplay(readerItem);
                    }
                }
                else if (!readerItem.IsSelected) // Nothing is pressed
                {
                    // The previous selection is cleared first, so a reader that was only selected
                    // leaves the display before the new one is added. The new reader is added only
                    // if it is not already there because of Show.
                    DeselectReaderTVI();
                    readerItem.IsSelected = true;
                    SelectedReader = readerItem;
                    UpdateTrayCollection(); 
                   
                    if (!readerItem.Show)
                    {
                        displayedReader.Add(readerItem);
                        ModifyTagDisplay(readerItem); 
                    }
                }
                else if (IsCtrlPressed) // Ctrl is pressed only
                {
                    // Ctrl-click on the selected reader drops the selection and the tray contents.
                    // The reader leaves the display only if Show is not keeping it there.
                    readerItem.IsSelected = false;
                    SetSelectedReaderToNull();
                    ResetTrayCollection();
                    if (!readerItem.Show)
                    {
                        displayedReader.Remove(readerItem);
                        ModifyTagDisplay(readerItem);
                    }
                }
            }
            else if (e.NewValue is HidReaderItem)
            {                    

                // My selection is out of initial treeview, so the old selection in the treeview has to be deleted
                 try { (LocalHidReaderTVI.ItemContainerGenerator.ContainerFromItem((sender as TreeView).SelectedItem) as TreeViewItem).IsSelected = false; 
                       (sender as TreeView).Focus(); 
                 }
                 catch (Exception) { }

                // Shift is pressed. So stop function.
                if (IsShiftPressed) return;


                // HID readers have no Show state, so any Shift click is ignored. Only plain select
                // and Ctrl deselect apply, and neither redraws tags.
                HidReaderItem htv = e.NewValue as HidReaderItem;

                if (!htv.IsSelected) // Nothing is pressed
                {
                    DeselectReaderTVI();
                    htv.IsSelected = true; 
                    SelectedHidReader = htv; 
                }
                else if (IsCtrlPressed) // Ctrl is pressed only
                {
                    htv.IsSelected = false;
                    SetSelectedHidReaderToNull();
                }
            }
            else if (e.NewValue is SelretecReaderItem)
            {

                // My selection is out of initial treeview, so the old selection in the treeview has to be deleted
                try { (LocalSelretecReaderTVI.ItemContainerGenerator.ContainerFromItem((sender as TreeView).SelectedItem) as TreeViewItem).IsSelected = false;
                (sender as TreeView).Focus(); 
                }
                catch (Exception) { }

                // Selretec readers follow the same modifier rules as ReaderItem, but they are not
                // tracked in displayedReader; only ModifyTagDisplay is called. Both Shift branches
                // make the same call once Show is flipped.
                SelretecReaderItem fti = (SelretecReaderItem)e.NewValue;
                if (IsShiftPressed && IsCtrlPressed) return;
                if (IsShiftPressed)
                {
                    fti.Show = !fti.Show;
                    if (fti.Show && !fti.IsSelected)
                    { 
                        
                        ModifyTagDisplay(fti);
                    }
                    else if (!fti.Show && !fti.IsSelected)
                    {
                        
                        ModifyTagDisplay(fti);
                    }
                }
                else if (!fti.IsSelected)
                {
                    DeselectReaderTVI();
                    fti.IsSelected = true;
                    SelectedSelretecReader = fti;
                    // Selecting a Selretec reader empties the tray collection instead of filling
                    // it, unlike a ReaderItem selection, which calls UpdateTrayCollection.
                    ResetTrayCollection();
                    if (!fti.Show)
                    {
                        ModifyTagDisplay(fti);
                    }
                }
                else if (IsCtrlPressed) // Ctrl is pressed only
                {
                    fti.IsSelected = false;
                    SetSelectedSelretecReaderToNull();
                    if (!fti.Show)
                    {
                        ModifyTagDisplay(fti);
                    }
                }
            }

            // Reached after every handled item kind, including branches that changed nothing, so
            // the memory grid always follows the current selection.
            CreateMemGrid();
        }

        /// <summary>
        /// Clears whichever single selection exists, reader, HID reader or Selretec reader. A reader
        /// that is not shown is taken off the display, which keeps the displayedReader rule.
        /// </summary>
        private void DeselectReaderTVI()
        {
            // At most one selection exists, so the checks are exclusive and only the first true
            // branch runs.
            if(ReaderSelected)
            {
                SelectedReader.IsSelected = false;
                if (!SelectedReader.Show)
                {
                    displayedReader.Remove(SelectedReader);
                    ModifyTagDisplay(SelectedReader);
                }
                SetSelectedReaderToNull();
            }
            else if(HidReaderSelected)
            { 
                // A HID reader has no display entry to withdraw, so only its flag and the stored
                // selection are cleared.
                SelectedHidReader.IsSelected = false;
                SetSelectedHidReaderToNull();
            }
            else if (SelretecReaderSelected)
            {
                SelectedSelretecReader.IsSelected = false;
                if (!SelectedSelretecReader.Show)
                {
                    ModifyTagDisplay(SelectedSelretecReader);
                }
                SetSelectedSelretecReaderToNull();
            }
        }

        /// <summary>
        /// Both properties read the live keyboard state when called, not the state at the moment of
        /// the click, and accept either left or right key.
        /// </summary>
        private bool IsCtrlPressed
        {
            get { return (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)); }
        }
        private bool IsShiftPressed
        {
            get { return (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)); }
        }



        /// <summary>
        /// Antenna containers sit inside each reader's TreeViewItem, so the clicked antenna's
        /// container is found through each reader's own generator. It is then deselected, letting
        /// each click raise this event again. If a reader container is not generated yet, the
        /// exception ends the search quietly.
        /// </summary>
        private void AntennaTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
              if (e.NewValue == null) return;
              
              // My selection is out of initial treeview, so the old selection in the treeview has to be deleted  
              try { foreach (ReaderItem rtvi in AntennaTreeView.Items)
                    {
                      TreeViewItem tvi = AntennaTreeView.ItemContainerGenerator.ContainerFromItem(rtvi) as TreeViewItem; 
                      if(tvi.ItemContainerGenerator.ContainerFromItem((sender as TreeView).SelectedItem)!=null)
                      {
                        (tvi.ItemContainerGenerator.ContainerFromItem((sender as TreeView).SelectedItem) as TreeViewItem).IsSelected=false;
                        break;
                      }
                    }
                    (sender as TreeView).Focus(); 
                  }
                  catch (Exception) { }

              // Nothing is checked. The map is not in use.
              if (DefaultView.IsChecked != true && DetailView.IsChecked != true)  return;
              
              // Each click toggles the antenna's selection, so a second click on the same antenna
              // undoes the first.
              if (e.NewValue is AntennaItem)
              {
                  AntennaItem at = (AntennaItem)e.NewValue;
                  at.IsSelected = !at.IsSelected;
                  UpdateDisplayedTags(at);
              }
        }


        /// <summary>
        /// Selecting an antenna adds every not-yet-displayed tag of its reader that lists that
        /// antenna number, inserted in Uid order. Deselecting walks DisplayedTagItems from the end,
        /// so removals do not shift entries still to be visited. A tag is kept whenever
        /// FilterOutByAntenna returns true for it. The deselect pass checks all displayed tags of
        /// the reader, not only those seen by this antenna.
        /// </summary>
        public void UpdateDisplayedTags(AntennaItem atvi)
        {
            bool isFound;

            if (atvi.IsSelected)
            {
                foreach (TagItem ti in atvi.ReaderTVItem.TagItems)
                {
                    if (!ti.IsDisplayed)
                    {
                        isFound = false;
                        // The loop keeps going after a match; isFound only records whether any
                        // antenna entry carries this number.
                        foreach (RfidAntenna ra in ti.Tag.AntennaList)
                        {
                            if (ra.AntennaNumber == atvi.Number)
                            {
                                isFound = true;
                            }
                        }
                        if (isFound)
                        {
                            ti.IsDisplayed = true;
                            AddTagToDisplay(ti);
                            atvi.ReaderTVItem.DisplayedTagItems.Add(ti);
                        }   
                    }
                }
            }

            else
            {
                for (int i = atvi.ReaderTVItem.DisplayedTagItems.Count - 1; i >= 0; i--)
                {
                    TagItem ti = atvi.ReaderTVItem.DisplayedTagItems[i];
                    if (!FilterOutByAntenna(ti))
                    {
                        ti.IsDisplayed = false;
                        tagItemList.Remove(ti);
                        atvi.ReaderTVItem.DisplayedTagItems.Remove(ti);
                    }
                }
            }
        }  


        /// <summary>
        /// A positioned antenna moves every tag of its reader that it saw; tags placed for the
        /// first time join tagItemListFreeView and TagItemsWithPosition. An unpositioned antenna
        /// makes every positioned tag of the reader be rechecked from the end. Tags rejected by
        /// FilterOutByPosition are unplaced, and the rest are moved using the remaining antennas.
        /// </summary>
        public void UpdateDisplayedTagsFreeView(AntennaItem atvi)
        {
            if (atvi.HasPosition)
            {
                foreach (TagItem ti in atvi.ReaderTVItem.TagItems)
                {
                    RfidTag t = ti.Tag;
                    bool isFound = false;

                    foreach (RfidAntenna ra in t.AntennaList)
                    {
                        if (ra.AntennaNumber == atvi.Number)
                        {
                            isFound = true;
                        }
                    }
                    if (isFound)
                    {
                        if (ti.HasPosition)
                        {
                            ti.ChangePos(UpdatePosition(ti));
                        }
                        else
                        {
                            Point p = UpdatePosition(ti);
                            // UpdatePosition sets both coordinates to NaN when no positioned
                            // antenna can weigh the tag, so testing X alone is enough. Such a tag
                            // stays off the canvas.
                            if (!Double.IsNaN(p.X))
                            {
                                ti.ChangePos(p);
                                ti.HasPosition = true;
                                tagItemListFreeView.Add(ti); 
                                atvi.ReaderTVItem.TagItemsWithPosition.Add(ti);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = atvi.ReaderTVItem.TagItemsWithPosition.Count - 1; i >= 0; i--)
                {
                    TagItem ti = atvi.ReaderTVItem.TagItemsWithPosition[i];
                    if (!FilterOutByPosition(ti))
                    {
                        ti.HasPosition = false;
                        tagItemListFreeView.Remove(ti);
                        atvi.ReaderTVItem.TagItemsWithPosition.Remove(ti);                      
                    }
                    else
                    {
                        ti.ChangePos(UpdatePosition(ti));                        
                    }
                }
            }
        }

        /// <summary>
        /// Keeps tagItemList sorted by Uid, ignoring case. A tag goes before the first entry that
        /// compares greater, so equal Uids land after existing ones. For example, inserting "b2"
        /// into ["A1","C3"] places it at index 1.
        /// </summary>
        private void AddTagToDisplay(TagItem tagItem)
        {
            for (int i = 0; i < tagItemList.Count; i++){
                if(string.Compare ( tagItemList[i].Tag.Uid, tagItem.Tag.Uid, true) > 0){
                    tagItemList.Insert(i, tagItem);
                    return;
                }
            }
            tagItemList.Add(tagItem);
        }

        /// <summary>
        /// The error handler is detached from every old reader before the list is cleared, so
        /// discarded readers stop reporting into this window. Each new reader is subscribed before
        /// it is wrapped and listed.
        /// </summary>
        void manager_newHIDReaderList(object sender, ReaderManagement.HIDReaderEventArgs e)
        {
            foreach (var item in HidReaderItemList)
            {
                item.Reader.receivedErrorMessage -= Reader_receivedErrorMessage;
            }
            HidReaderItemList.Clear();
            foreach (var item in e.ReaderList)
            {
                item.receivedErrorMessage += Reader_receivedErrorMessage;
                HidReaderItemList.Add(new HidReaderItem(item));
            }
        }
        #endregion

        
        #region *************************** Events for Display ***************************************

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public Int32 DefaultThumbnailSize
        {
            get { return this.defaultThumbnailSize; }
            set
            {
                this.defaultThumbnailSize = value;
                this.NotifyPropertyChanged("DefaultThumbnailSize");
            }
        }




        /// <summary>
        /// Only free view and grid view accept antenna drags. IsChecked is nullable, so a null
        /// state does not equal false and does not stop this handler.
        /// </summary>
        private void AntennaTreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (FreeView.IsChecked == false  && GridView.IsChecked == false ) return;
            DragDropStartPoint = e.GetPosition(null);
            DragDropStartEvent = e;     
        }

        /// <summary>
        /// A drag starts only while the left button is down and the pointer has moved past the
        /// system minimum drag distance on either axis. The handler climbs the visual tree from the
        /// element first pressed to its TreeViewItem, and only an AntennaItem header is dragged.
        /// DoDragDrop blocks until the drop completes.
        /// </summary>
        private void AntennaTreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (FreeView.IsChecked == false && GridView.IsChecked == false ) return;

            Point newPos = e.GetPosition(null);
            Vector delta = DragDropStartPoint - newPos;

            if (e.LeftButton == MouseButtonState.Pressed && DragDropStartEvent != null)
            {
                if (Math.Abs(delta.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(delta.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DependencyObject dep = (DragDropStartEvent as MouseButtonEventArgs).OriginalSource as DependencyObject;
                    while (dep != null && !(dep is TreeViewItem))
                        dep = VisualTreeHelper.GetParent(dep);
                    if (dep == null || !((dep as TreeViewItem).Header is AntennaItem))
                        return;
                    else
                    {
                        DataObject dataObject = new DataObject(((TreeViewItem)dep).Header);
                        DragDrop.DoDragDrop(dep, dataObject, DragDropEffects.Link);
                    }
                }
            }
        }

        /// <summary>
        /// The pointer position is recorded relative to DefaultDisplay so the drop handler can use
        /// it.
        /// </summary>
        private void imageCanvas_DragEnter(object sender, DragEventArgs e)
        {
            if (FreeView.IsChecked == false) return;

            CanvasDropPos = e.GetPosition(DefaultDisplay);

            e.Effects = DragDropEffects.Link;
        }

        /// <summary>
        /// Keeps CanvasDropPos current while dragging, because Drop reads this stored value and not
        /// its own event position.
        /// </summary>
        private void imageCanvas_DragOver(object sender, DragEventArgs e)
        {
            if (FreeView.IsChecked == false) return;

            CanvasDropPos = e.GetPosition(DefaultDisplay);
            e.Effects = DragDropEffects.Link;
        }

        /// <summary>
        /// An antenna without a position is added to displayedAntennaList once; dropping an already
        /// placed antenna only moves it. Tags are then placed again around its new position.
        /// </summary>
        private void imageCanvas_Drop(object sender, DragEventArgs e)
        {
            if (FreeView.IsChecked == false) return;

            if (e.Data.GetDataPresent(typeof(AntennaItem)))
            {
                AntennaItem antenna = e.Data.GetData(typeof(AntennaItem)) as AntennaItem;
                if( ! antenna.HasPosition)
                {
                    displayedAntennaList.Add(antenna);
                }
                antenna.ChangePos(CanvasDropPos);
                antenna.IsDisplayed = true;
                UpdateDisplayedTagsFreeView(antenna);
            }
        }
        #endregion

        #region ************************** Functions for FreeView Display ***********************

        /// <summary>
        /// In free view, a double-click on either a tree item or a canvas list item takes the
        /// antenna off the canvas. In grid view only tree items are handled, and they take the
        /// antenna off the grid.
        /// </summary>
        protected void AntennaDoubleClick(object sender, MouseButtonEventArgs e) // event for TreeView and ListBox
        {
            if (FreeView.IsChecked == true)
            {
                if ((sender is TreeViewItem) && ((sender as TreeViewItem).Header != null) && ((sender as TreeViewItem).Header is AntennaItem))
                {
                    RemoveAnt((sender as TreeViewItem).Header as AntennaItem);
                }
                else if ((sender is ListBoxItem) && ((sender as ListBoxItem).Content != null) && ((sender as ListBoxItem).Content is AntennaItem))
                {
                    RemoveAnt((sender as ListBoxItem).Content as AntennaItem);
                }
            }
            else if ((GridView.IsChecked == true) && (sender is TreeViewItem) && ((sender as TreeViewItem).Header != null) && ((sender as TreeViewItem).Header is AntennaItem))
            {
                RemoveAntFromGrid((sender as TreeViewItem).Header as AntennaItem);
            }
        }

        /// <summary>
        /// Unplaced antennas are ignored. Among the reader's positioned tags, those that listed
        /// this antenna are checked from the end. Tags that FilterOutByPosition rejects lose their
        /// position, and the rest are recomputed without this antenna.
        /// </summary>
        public void RemoveAnt(AntennaItem atvi)
        {
            if (!atvi.HasPosition) return; 
            displayedAntennaList.Remove(atvi);   
            atvi.RemoveFromFreeView();

            for (int i = atvi.ReaderTVItem.TagItemsWithPosition.Count - 1; i >= 0; i--)
            {
                TagItem ti = atvi.ReaderTVItem.TagItemsWithPosition[i] ;

                bool isFound = false;
                foreach (RfidAntenna ra in ti.Tag.AntennaList)
                {
                    if (ra.AntennaNumber == atvi.Number)
                    {
                        isFound = true;
                    }                
                }
                if (isFound)
                {
                    if (!FilterOutByPosition(ti))
                    {
                        ti.HasPosition = false;
                        tagItemListFreeView.Remove(ti);
                        atvi.ReaderTVItem.TagItemsWithPosition.Remove(ti); 
                    }
                    else
                    {
                        ti.ChangePos(UpdatePosition(ti));
                    }
                }
            }
        }

        /// <summary>
        /// The antenna leaves its group, and its grid coordinates become NaN so no group can match
        /// them later. Tag groups are recomputed only when it was displayed, since UpdateTagGroup
        /// counts displayed antennas only.
        /// </summary>
        public void RemoveAntFromGrid(AntennaItem ant)
        {
            if(!ant.HasPositionOnGrid) return;

            bool wasDisplayedOnGrid = ant.IsDisplayedOnGrid;
            ant.IsDisplayedOnGrid = false;
            if ( ant.AntennaGroup != null)
                ant.AntennaGroup.Antennas.Remove(ant);
            ant.AntennaGroup = null;
            ant.HasPositionOnGrid = false;
            ant.GridPositionTop = Double.NaN;
            ant.GridPositionLeft = Double.NaN;
            if(wasDisplayedOnGrid)
                UpdateGridTagPositions(ant);
        }

        /// <summary>
        /// Returns the average of the tag's positioned antennas, each weighted by RssiValue1 +
        /// RssiValue2 + 1, or by the tag's RssiResolution when that sum is not positive. Antenna
        /// numbers start at 1 and index Antennas at number - 1. The bounds test runs before the
        /// lookup, so numbers of 0 or above the count are skipped without indexing. For example,
        /// antenna 1 at (100,0) with RSSI 1 and 1 has weight 3, and antenna 2 at (0,200) with RSSI
        /// 0 and 0 has weight 1. The sum is 4, giving (75, 50).
        /// </summary>
        private Point UpdatePosition(TagItem tagItem)
        {
            Point p = new Point(0, 0);

            if (tagItem.ReaderTVItem == null || tagItem.ReaderTVItem.Antennas.Count == 0)
            {
                return new Point(Double.NaN, Double.NaN);
            }

            List<KeyValuePair<RfidAntenna, int>> antennaList = new List<KeyValuePair<RfidAntenna, int>>();

            double sum = 0;
            foreach (RfidAntenna ra in tagItem.Tag.AntennaList)
            {
                if ( ra.AntennaNumber <= tagItem.ReaderTVItem.Antennas.Count &&
                     ra.AntennaNumber != 0 &&  
                     tagItem.ReaderTVItem.Antennas[ra.AntennaNumber - 1].HasPosition)
                {
                    int val = ( ra.RssiValue1 + ra.RssiValue2 + 1 ) > 0 ? ( ra.RssiValue1 + ra.RssiValue2 + 1 ) : tagItem.Tag.RssiResolution ;
                    sum += val;
                    antennaList.Add(new KeyValuePair<RfidAntenna, int>(ra, val));
                }
            }

            // A zero total means no usable antenna, or weights that cancel; either way the tag
            // cannot be placed.
            if (sum == 0)
            {
                return new Point(Double.NaN, Double.NaN);
            }

            foreach (KeyValuePair<RfidAntenna, int> x in antennaList)
            {
                p.X += (x.Value / sum) * tagItem.ReaderTVItem.Antennas[x.Key.AntennaNumber - 1].PositionLeft;
                p.Y += (x.Value / sum) * tagItem.ReaderTVItem.Antennas[x.Key.AntennaNumber - 1].PositionTop;
            }
            return p;
        }
       
        /// <summary>
        /// Lets antennas already on the canvas be picked up and dragged again, but only in free
        /// view.
        /// </summary>
        private void ImageDisplay_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (FreeView.IsChecked == false) return;
            DragDropStartPoint = e.GetPosition(null);
            DragDropStartEvent = e;     
        }

        /// <summary>
        /// Climbs from the element first pressed to the nearest ListBoxItem holding an AntennaItem,
        /// then drags that antenna with the same payload type the tree drag uses.
        /// </summary>
        private void ImageDisplay_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (FreeView.IsChecked == false) return;

            Point newPos = e.GetPosition(null);
            Vector delta = DragDropStartPoint - newPos;

            if (e.LeftButton == MouseButtonState.Pressed && DragDropStartEvent != null)
            {
                if (Math.Abs(delta.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(delta.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DependencyObject dep = (DragDropStartEvent as MouseButtonEventArgs).OriginalSource as DependencyObject;
                    while (dep != null && (!(dep is ListBoxItem) || (((dep as ListBoxItem).Content == null) || !((dep as ListBoxItem).Content is AntennaItem))))
                        dep = VisualTreeHelper.GetParent(dep);
                    if (dep == null)
                        return;
                    
                    DataObject dataObject = new DataObject((dep as ListBoxItem).Content);
                    DragDrop.DoDragDrop(dep, dataObject, DragDropEffects.Link);                    
                }
            }
        }

        #endregion

        #region ******************* Functions for grid view *******************

        /// <summary>
        /// Rebuilds the grid as Height by Width groups, one per row and column pair, after clearing
        /// the old groups so none are duplicated. For example, a 2 by 3 configuration yields 6
        /// groups, and a zero dimension yields none.
        /// </summary>
        public void CreateGrid()
        {
            gridAntennaGroupCollection.Clear();
            for (int i = 0; i < this.Config.GridConfiguration.Height; i++)
                for (int h = 0; h < this.config.GridConfiguration.Width; h++)
                    gridAntennaGroupCollection.Add(new GridAntennaGroup(i, h, this.Config.GridConfiguration));
        }

        /// <summary>
        /// The grid is rebuilt first, because ResetGridView attaches antennas to groups by
        /// searching the new collection.
        /// </summary>
        private void GridConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height" || e.PropertyName == "Width")
            {
                CreateGrid();
                ResetGridView();
            }
        }

        /// <summary>
        /// For each shown or selected reader with at least one grid-placed antenna, every antenna
        /// is detached. Placed antennas then rejoin the new group whose coordinates match their
        /// stored GridPositionLeft and GridPositionTop. An antenna with no matching group after the
        /// grid shrinks stays placed but hidden, and it reappears if the grid grows back. Every tag
        /// of such a reader then has its group recomputed.
        /// </summary>
        public void ResetGridView()
        {
            foreach (ReaderItem ri in readerItemList)
            {
                if (ri.Show || ri.IsSelected)
                {
                    bool foundDisplayed = false;
                    foreach (AntennaItem att in ri.Antennas)
                    {
                        if (att.HasPositionOnGrid)
                        {
                            foundDisplayed = true;
                            break;
                        }
                    }
                    if (foundDisplayed)
                    {
                        foreach (AntennaItem att in ri.Antennas)
                        {
                            att.AntennaGroup = null;
                            att.IsDisplayedOnGrid = false;
                            if (att.HasPositionOnGrid)
                            {
                                foreach (GridAntennaGroup grp in gridAntennaGroupCollection)
                                {
                                    if (grp.HorizontalPosition == att.GridPositionLeft &&
                                            grp.VerticalPosition == att.GridPositionTop)
                                    {
                                        att.IsDisplayedOnGrid = true;
                                        att.AntennaGroup = grp;
                                        grp.Antennas.Add(att);
                                        break;
                                    }
                                }
                            }
                        }
                        foreach (TagItem tagI in ri.TagItems)
                        {
                            UpdateTagGroup(tagI);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the group of each displayed antenna that saw the tag and places the tag at the
        /// mean of their coordinates. For example, groups at (0,0) and (2,1) give (1, 0.5). With no
        /// displayed antenna, the tag leaves its group. An unchanged position leaves everything as
        /// is. Otherwise the tag moves to an existing group at exactly those coordinates or to a
        /// new one. A group left without tags is removed from gridTagGroupCollection.
        /// </summary>
        private void UpdateTagGroup(TagItem tag)
        {
            if (tag.ReaderTVItem == null) return;
            List<GridAntennaGroup> grpLst = new List<GridAntennaGroup>();
            foreach (RfidAntenna rftA in tag.Tag.AntennaList)
            {
                foreach (AntennaItem att in tag.ReaderTVItem.Antennas)
                {
                    if (rftA.AntennaNumber == att.Number && att.IsDisplayedOnGrid)
                    {
                        grpLst.Add(att.AntennaGroup);
                        break;
                    }
                }
            }
            // The tag is not grouped when no antenna that saw it is displayed on the grid.
            if (grpLst.Count == 0)
            {
                if (tag.TagGroup != null)
                {
                    tag.TagGroup.Tags.Remove(tag);
                    if (tag.TagGroup.Tags.Count == 0)
                    {
                        gridTagGroupCollection.Remove(tag.TagGroup);
                    }
                    tag.TagGroup = null;
                }
                return;
            }
            double yPos = 0, xPos = 0;
            foreach (GridAntennaGroup grAtt in grpLst)
            {
                xPos += (double)grAtt.HorizontalPosition / grpLst.Count;
                yPos += (double)grAtt.VerticalPosition / grpLst.Count;
            }
            if (tag.TagGroup != null)
            {
                if (tag.TagGroup.VerticalPosition == yPos && tag.TagGroup.HorizontalPosition == xPos)
                {
                    return;
                }
                else
                {
                    tag.TagGroup.Tags.Remove(tag);
                    if (tag.TagGroup.Tags.Count == 0)
                    {
                        gridTagGroupCollection.Remove(tag.TagGroup);
                    }
                    tag.TagGroup = null; 
                }
            }
            bool foundGroup = false;
            foreach (GridTagGroup gtg in gridTagGroupCollection)
            {
                if (gtg.HorizontalPosition == xPos && 
                        gtg.VerticalPosition == yPos)
                {
                    gtg.Tags.Add(tag);
                    tag.TagGroup = gtg;
                    foundGroup = true;
                    break;
                }
            }
            if (!foundGroup)
            {
                GridTagGroup gtg = new GridTagGroup(yPos, xPos, this.config.GridConfiguration);
                gtg.Tags.Add(tag);
                tag.TagGroup = gtg;
                gridTagGroupCollection.Add(gtg);
            }
        }

        /// <summary>
        /// Only tags of this antenna's reader whose antenna list contains its number are regrouped;
        /// the inner break stops after the first match, so each tag is regrouped at most once.
        /// </summary>
        public void UpdateGridTagPositions(AntennaItem ant)
        {
            foreach (TagItem tag in ant.ReaderTVItem.TagItems)
            {
                foreach (RfidAntenna rftA in tag.Tag.AntennaList)
                {
                    if (rftA.AntennaNumber == ant.Number)
                    {
                        UpdateTagGroup(tag);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The target must be exactly a ListBoxItem holding exactly a GridAntennaGroup; other
        /// types, subclasses included, are ignored. A new antenna is placed in the group and stores
        /// its coordinates. A placed antenna is moved unless it is already displayed in this very
        /// group, in which case nothing changes. This also lets a hidden antenna be reattached to
        /// any cell. Tag groups are updated only after an actual change.
        /// </summary>
        private void GridAntennaGroup_Drop(object sender, DragEventArgs e)
        {
            if (!sender.GetType().Equals(typeof(ListBoxItem)) || !((sender as ListBoxItem).Content.GetType().Equals(typeof(GridAntennaGroup))))
            {
                return;
            }
            if (e.Data.GetDataPresent(typeof(AntennaItem)))
            {
                AntennaItem antenna = e.Data.GetData(typeof(AntennaItem)) as AntennaItem;

                if(!antenna.HasPositionOnGrid)
                {
                    antenna.HasPositionOnGrid = true;
                    antenna.IsDisplayedOnGrid = true;
                    antenna.AntennaGroup = (sender as ListBoxItem).Content as GridAntennaGroup;
                    ((sender as ListBoxItem).Content as GridAntennaGroup).Antennas.Add(antenna);
                    antenna.GridPositionLeft = antenna.AntennaGroup.HorizontalPosition;
                    antenna.GridPositionTop = antenna.AntennaGroup.VerticalPosition;
                }
                else
                {
                    if (! (antenna.IsDisplayedOnGrid && ((sender as ListBoxItem).Content as GridAntennaGroup).Equals( antenna.AntennaGroup) ))
                    {
                        antenna.IsDisplayedOnGrid = true;
                        if (antenna.AntennaGroup != null)
                            antenna.AntennaGroup.Antennas.Remove(antenna);
                        antenna.AntennaGroup = (sender as ListBoxItem).Content as GridAntennaGroup;
                        ((sender as ListBoxItem).Content as GridAntennaGroup).Antennas.Add(antenna);
                        antenna.GridPositionLeft = antenna.AntennaGroup.HorizontalPosition;
                        antenna.GridPositionTop = antenna.AntennaGroup.VerticalPosition;
                    }
                    else
                    {
                        return;
                    }
                }
                UpdateGridTagPositions(antenna);
            }
        }

        /// <summary>
        /// Only one configuration window is kept in gridConfWindow; further clicks just focus it.
        /// </summary>
        private void MenuGridConfig_Click(object sender, RoutedEventArgs e)
        {
            if (gridConfWindow == null)
            {
                gridConfWindow = new GridConfigWindow(this.Config, this);
                gridConfWindow.ResizeMode = ResizeMode.NoResize;
                gridConfWindow.Show();
            }
            else
            {
                gridConfWindow.Focus();
            }
        }
        #endregion
    }
}
