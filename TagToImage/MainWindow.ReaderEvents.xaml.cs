/*
 * Connects MainWindow to the events raised by RFID readers and Selretec readers, and turns each
 * event into changes to that reader's view item, the displayed tag lists and the log. Each reader
 * keeps its view item in objRef. Every handler casts sender back to the reader and reaches the
 * item through that reference, so objRef must be set before the reader raises events. The paired
 * AddEventListener and RemoveEventListener overloads attach and detach the same handler sets.
 * Firmware update and mode switch outcomes call manager.RemoveReader. The click handlers at the
 * end pass user actions to the manager or to dialog windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Xml.Serialization;
using ReaderManagement;
using IO = System.IO;
using MessageBox = System.Windows.MessageBox;
using Path = System.Windows.Shapes.Path;
using Rectangle = System.Windows.Shapes.Rectangle;
using TagToImage.Windows;

namespace TagToImage
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribes every ReaderItem handler below to readerItem.Reader's events. The handlers
        /// never use readerItem; they find the item again through sender's objRef, so one handler
        /// method can serve many readers at once. Calling this twice for the same reader attaches
        /// each handler twice, and each event would then run it twice.
        /// </summary>
        private void AddEventListener(ReaderItem readerItem)
        {
            readerItem.Reader.tagChanged += new TagChangedEventHandler(reader_tagChanged);
            readerItem.Reader.updateAntennaCountFailed += new EventHandler(reader_updateAntennaCountFailed);
            readerItem.Reader.updateAntennaCountSuccessful += new EventHandler(reader_updateAntennaCountSuccessful);
            readerItem.Reader.updateScanModeSuccessful += new EventHandler(reader_updateScanModeSuccessful);
            readerItem.Reader.updateScanModeFailed += new EventHandler(reader_updateScanModeFailed);
            readerItem.Reader.changeScanModeFailed += new EventHandler(reader_changeScanModeFailed);
            readerItem.Reader.changeScanModeSuccessful += new EventHandler(reader_changeScanModeSuccessful);
            readerItem.Reader.updateStarted += new EventHandler(reader_updateStarted);
            readerItem.Reader.updateProgressChanged += new EventHandler(reader_updateProgressChanged);
            readerItem.Reader.updateSuccessful += new EventHandler(reader_updateSuccessful);
            readerItem.Reader.updateFailed += new EventHandler(Reader_updateFailed);
            readerItem.Reader.switchModeFailed += new EventHandler(reader_switchModeFailed);
            readerItem.Reader.switchModeSuccessful += new EventHandler(reader_switchModeSuccessful);
            readerItem.Reader.tagSystemInformationReceived += new EventHandler(reader_tagSystemInformationReceived);
            readerItem.Reader.tagSystemInformationNotReceived += new EventHandler(reader_tagSystemInformationNotReceived);
            readerItem.Reader.readWriteTagMemRowProgress += new ReadWriteTagMemRowProgressEventHandler(reader_readWriteTagMemRowProgress);
            readerItem.Reader.readTagMemorySuccessful += new EventHandler(reader_readTagMemorySuccessful);
            readerItem.Reader.readTagMemoryFailed += new EventHandler(reader_readTagMemoryFailed);
            readerItem.Reader.getReaderInformationsFailed += new EventHandler(reader_getReaderInformationsFailed);
            readerItem.Reader.getReaderInformationsSuccessful += new EventHandler(reader_getReaderInformationsSuccessful);
            readerItem.Reader.hfFieldStatusUpdateFailed += new EventHandler(reader_hfFieldStatusUpdateFailed);
            readerItem.Reader.hfFieldStatusUpdateSuccessful += new EventHandler(reader_hfFieldStatusUpdateSuccessful);
            readerItem.Reader.setHfPowerFailed += new EventHandler(Reader_setHfPowerFailed);
            readerItem.Reader.setHfPowerSuccessful += new EventHandler(Reader_setHfPowerSuccessful);
            readerItem.Reader.changeHfFieldStatusFailed += new EventHandler(Reader_changeHfFieldStatusFailed);
            readerItem.Reader.changeHfFieldStatusSuccessful += new EventHandler(Reader_changeHfFieldStatusSuccessful);
            readerItem.Reader.updateIsoModesFailed += new EventHandler(Reader_updateIsoModesFailed);
            readerItem.Reader.updateIsoModesSuccessful += new EventHandler(Reader_updateIsoModesSuccessful);
            readerItem.Reader.setIsoModesFailed += new EventHandler(Reader_setIsoModesFailed);
            readerItem.Reader.setIsoModesSuccessful += new EventHandler(Reader_setIsoModesSuccessful);
            readerItem.Reader.getLEDStateSingleFailed += new EventHandler(Reader_getLEDStateSingleFailed);
            readerItem.Reader.getLEDStateSingleSuccessful += new GetLEDStateSingleEventHandler(Reader_getLEDStateSingleSuccessful);
            readerItem.Reader.getAllLEDStatesFailed += new EventHandler(Reader_getAllLEDStatesFailed);
            readerItem.Reader.getAllLEDStatesSuccessful += new GetAllLEDStatesEventHandler(Reader_getAllLEDStatesSuccessful);
            readerItem.Reader.setLEDStateFailed += new GetLEDStateSingleEventHandler(Reader_setLEDStateFailed);
            readerItem.Reader.setLEDStateSuccessful += new GetLEDStateSingleEventHandler(Reader_setLEDStateSuccessful);
            readerItem.Reader.readSelectedTagMemoryFailed += new StringEventHandler(Reader_readSelectedTagMemoryFailed);
            readerItem.Reader.readSelectedTagMemorySuccessful += new TagMemoryChangedEventHandler(Reader_readSelectedTagMemorySuccessful);
            readerItem.Reader.writeSelectedTagMemoryFailed += new WriteMemoryContentEventHandler(Reader_writeSelectedTagMemoryFailed);
            readerItem.Reader.writeSelectedTagMemorySuccessful += new WriteMemoryContentEventHandler(Reader_writeSelectedTagMemorySuccessful);
            readerItem.Reader.receivedErrorMessage += new StringEventHandler(Reader_receivedErrorMessage);
        }

        /// <summary>
        /// Mirrors AddEventListener line by line. A delegate newly built from the same target and
        /// method compares equal to the subscribed one, so each -= removes the matching
        /// subscription. A handler name that differs from its += counterpart is silently left
        /// attached, and removing a handler that was never added does nothing.
        /// </summary>
        private void RemoveEventListener(ReaderItem readerItem)
        {
            readerItem.Reader.tagChanged -= new TagChangedEventHandler(reader_tagChanged);
            readerItem.Reader.updateAntennaCountFailed -= new EventHandler(reader_updateAntennaCountFailed);
            readerItem.Reader.updateAntennaCountSuccessful -= new EventHandler(reader_updateAntennaCountSuccessful);
            readerItem.Reader.updateScanModeSuccessful -= new EventHandler(reader_updateScanModeSuccessful);
            readerItem.Reader.updateScanModeFailed -= new EventHandler(reader_updateScanModeFailed);
            readerItem.Reader.changeScanModeFailed -= new EventHandler(reader_changeScanModeFailed);
            readerItem.Reader.changeScanModeSuccessful -= new EventHandler(reader_changeScanModeSuccessful);
            readerItem.Reader.updateStarted -= new EventHandler(reader_updateStarted);
            readerItem.Reader.updateProgressChanged -= new EventHandler(reader_updateProgressChanged);
            readerItem.Reader.updateSuccessful -= new EventHandler(reader_updateSuccessful);
            readerItem.Reader.updateFailed -= new EventHandler(Reader_updateFailed);
            readerItem.Reader.switchModeFailed -= new EventHandler(reader_switchModeFailed);
            readerItem.Reader.switchModeSuccessful -= new EventHandler(reader_switchModeSuccessful);
            readerItem.Reader.tagSystemInformationReceived -= new EventHandler(reader_tagSystemInformationReceived);
            readerItem.Reader.tagSystemInformationNotReceived -= new EventHandler(reader_tagSystemInformationNotReceived);
            readerItem.Reader.readWriteTagMemRowProgress -= new ReadWriteTagMemRowProgressEventHandler(reader_readWriteTagMemRowProgress);
            readerItem.Reader.readTagMemorySuccessful -= new EventHandler(reader_readTagMemorySuccessful);
            readerItem.Reader.readTagMemoryFailed -= new EventHandler(reader_readTagMemoryFailed);
            readerItem.Reader.getReaderInformationsFailed -= new EventHandler(reader_getReaderInformationsFailed);
            readerItem.Reader.getReaderInformationsSuccessful -= new EventHandler(reader_getReaderInformationsSuccessful);
            readerItem.Reader.hfFieldStatusUpdateFailed -= new EventHandler(reader_hfFieldStatusUpdateFailed);
            readerItem.Reader.hfFieldStatusUpdateSuccessful -= new EventHandler(reader_hfFieldStatusUpdateSuccessful);
            readerItem.Reader.setHfPowerFailed -= new EventHandler(Reader_setHfPowerFailed);
            readerItem.Reader.setHfPowerSuccessful -= new EventHandler(Reader_setHfPowerSuccessful);
            readerItem.Reader.changeHfFieldStatusFailed -= new EventHandler(Reader_changeHfFieldStatusFailed);
            readerItem.Reader.changeHfFieldStatusSuccessful -= new EventHandler(Reader_changeHfFieldStatusSuccessful);
            readerItem.Reader.updateIsoModesFailed -= new EventHandler(Reader_updateIsoModesFailed);
            readerItem.Reader.updateIsoModesSuccessful -= new EventHandler(Reader_updateIsoModesSuccessful);
            readerItem.Reader.setIsoModesFailed -= new EventHandler(Reader_setIsoModesFailed);
            readerItem.Reader.setIsoModesSuccessful -= new EventHandler(Reader_setIsoModesSuccessful);
            readerItem.Reader.getLEDStateSingleFailed -= new EventHandler(Reader_getLEDStateSingleFailed);
            readerItem.Reader.getLEDStateSingleSuccessful -= new GetLEDStateSingleEventHandler(Reader_getLEDStateSingleSuccessful);
            readerItem.Reader.getAllLEDStatesFailed -= new EventHandler(Reader_getAllLEDStatesFailed);
            readerItem.Reader.getAllLEDStatesSuccessful -= new GetAllLEDStatesEventHandler(Reader_getAllLEDStatesSuccessful);
            readerItem.Reader.setLEDStateFailed -= new GetLEDStateSingleEventHandler(Reader_setLEDStateFailed);
            readerItem.Reader.setLEDStateSuccessful -= new GetLEDStateSingleEventHandler(Reader_setLEDStateSuccessful);
            readerItem.Reader.readSelectedTagMemoryFailed -= new StringEventHandler(Reader_readSelectedTagMemoryFailed);
            readerItem.Reader.readSelectedTagMemorySuccessful -= new TagMemoryChangedEventHandler(Reader_readSelectedTagMemorySuccessful);
            readerItem.Reader.writeSelectedTagMemoryFailed -= new WriteMemoryContentEventHandler(Reader_writeSelectedTagMemoryFailed);
            readerItem.Reader.writeSelectedTagMemorySuccessful -= new WriteMemoryContentEventHandler(Reader_writeSelectedTagMemorySuccessful);
            readerItem.Reader.receivedErrorMessage -= new StringEventHandler(Reader_receivedErrorMessage);
        }

        /// <summary>
        /// Keeps selretecReaderItemList in step with the manager's reader list. Only ReaderAdded
        /// builds a new item; every other action is handled as a removal, which finds the item
        /// whose Equals matches the reader's objRef.
        /// </summary>
        private void manager_selretecReaderListChanged(object sender, SelretecReaderListChangedEventArgs e)
        {
            if (e.Action == ReaderListAction.ReaderAdded)
            {
                // The new item wraps the reader, and objRef stores a reference back to it so that
                // handlers can get from the reader to its item.
                SelretecReaderItem readerItem = new SelretecReaderItem(e.Reader);
                e.Reader.objRef = readerItem;
                selretecReaderItemList.Add(readerItem);
                // The item is in the list and objRef is set before its events are hooked, because
                // selretecReader_tagChanged resolves the item through objRef.
                AddEventListener(readerItem);
                // SelretecReaderAvailable turns true with the first reader and false again only when
                // the list becomes empty.
                if (!SelretecReaderAvailable)
                {
                    SelretecReaderAvailable = true;
                }
                AddMessageToLog(e.Reader.PortName, "Reader added");
            }
            else
            {
                // Looks for the item to remove. If no item matches objRef, nothing changes and
                // nothing is logged.
                foreach (SelretecReaderItem rlvi in selretecReaderItemList)
                {
                    if (rlvi.Equals(e.Reader.objRef))
                    {
                        // A selected item is first deselected, and the window's selected Selretec
                        // reader is cleared. Then, like an item that is only shown, it gets Show
                        // set to false and goes through ModifyTagDisplay. An item that is neither
                        // selected nor shown skips ModifyTagDisplay.
                        if (rlvi.IsSelected)
                        {
                            rlvi.IsSelected = false;
                            SetSelectedSelretecReaderToNull();
                            rlvi.Show = false;
                            ModifyTagDisplay(rlvi);

                        }
                        else if (rlvi.Show)
                        {
                            rlvi.Show = false;
                            ModifyTagDisplay(rlvi);
                        }

                        // The break below comes right after Remove, so the foreach never goes on
                        // over a list it has just changed. Unhooking here stops tagChanged from
                        // reaching an item that is no longer in the list.
                        selretecReaderItemList.Remove(rlvi);
                        RemoveEventListener(rlvi);

                        if (selretecReaderItemList.Count == 0)
                        {
                            SelretecReaderAvailable = false;
                        }

                        AddMessageToLog(e.Reader.PortName, "Reader removed");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Selretec readers get only the tagChanged subscription from the window. Any other
        /// subscriptions belong to the item itself.
        /// </summary>
        private void AddEventListener(SelretecReaderItem readerItem)
        {
            readerItem.Reader.tagChanged += new TagChangedEventHandler(selretecReader_tagChanged);
        }

        /// <summary>
        /// Besides the window's own tagChanged handler, this calls the item's RemoveEventListener
        /// so the item also releases whatever it subscribed to.
        /// </summary>
        private void RemoveEventListener(SelretecReaderItem readerItem)
        {
            readerItem.Reader.tagChanged -= new TagChangedEventHandler(selretecReader_tagChanged);
            readerItem.RemoveEventListener();
        }


        /// <summary>
        /// Expects sender to be a SelretecReader whose objRef is a SelretecReaderItem. If either
        /// cast yields null, the member accesses below throw NullReferenceException.
        /// </summary>
        private void selretecReader_tagChanged(object sender, TagChangedEventArgs e)
        {
            SelretecReader reader = sender as SelretecReader;
            SelretecReaderItem rlvi = reader.objRef as SelretecReaderItem;

            // TagAdded and TagUpdated are handled the same way. A Uid already in TagItems is ignored, so
            // TagCount never counts a tag twice.
            if (e.Action == TagListAction.TagAdded || e.Action == TagListAction.TagUpdated)
            {
                bool itemFound = false;
                // A linear scan by Uid over every known tag of this reader, so the cost grows with
                // TagItems.Count.
                foreach (TagItem ti in rlvi.TagItems)
                {
                    if(ti.Tag.Uid == e.Tag.Uid)
                    {
                        itemFound = true;
                        break;
                    }
                }

                if(!itemFound)
                {
                    // An unseen Uid always goes into TagItems and raises TagCount. It is also
                    // marked IsDisplayed and added to the shared tagItemList and to
                    // DisplayedTagItems only when the reader is selected or shown. Example: a
                    // hidden, unselected reader gets tag A, so TagItems and TagCount become 1 and
                    // tagItemList is unchanged.
                    TagItem tagItem = new TagItem(e.Tag, null, rlvi);
                    LinkTagConfig(tagItem);
                    rlvi.TagItems.Add(tagItem);
                    rlvi.TagCount++;
                    if (!rlvi.IsSelected && !rlvi.Show)
                        return;
                    tagItem.IsDisplayed = true;
                    this.tagItemList.Add(tagItem);
                    rlvi.DisplayedTagItems.Add(tagItem);
                }
            }
            else
            {
                // Any other action removes the tag by Uid. IsDisplayed tells whether it also has
                // to leave the two display lists, so those lists never keep a tag that TagItems
                // has dropped. An unknown Uid changes nothing.
                foreach (TagItem item in rlvi.TagItems)
                {
                    if (item.Tag.Uid == e.Tag.Uid)
                    {
                        if (item.IsDisplayed)
                        {
                            tagItemList.Remove(item);
                            rlvi.DisplayedTagItems.Remove(item);
                        }
                        rlvi.TagItems.Remove(item);
                        rlvi.TagCount--;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows reader error text in a modal box. The call blocks until the user dismisses it.
        /// </summary>
        private void Reader_receivedErrorMessage(object sender, StringEventArgs e)
        {
            MessageBox.Show(e.Msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Finds the written tag by Uid among this reader's TagItems. It marks every byte of its
        /// MemCollection WriteOk and rebuilds the memory string. The log line is written even when
        /// no tag matches.
        /// </summary>
        private void Reader_writeSelectedTagMemorySuccessful(object sender, MemoryContentArgs e)
        {
            ReaderItem rli = (sender as RfidReader).objRef as ReaderItem;
            foreach (TagItem tagItem in rli.TagItems)
            {
                if (tagItem.Tag.Uid == e.Uid)
                {
                    if (tagItem.MemCollection != null)
                    {
                        TagMemoryItem[,] mem = tagItem.MemCollection;

                        // Bounds come from GetLowerBound and GetUpperBound, so the loops cover the
                        // whole array. Example: 8 blocks of 4 bytes runs i over 0..7 and j over
                        // 0..3, 32 cells.
                        int lastBlock = mem.GetUpperBound(0);
                        int lastByte = mem.GetUpperBound(1);
                        
                        for (int i = mem.GetLowerBound(0); i <= lastBlock; i++)
                        {
                            for (int j = mem.GetLowerBound(1); j <= lastByte; j++)
                            {
                                // After a successful write every byte is marked WriteOk and the
                                // memory string is rebuilt. On failure the bytes are marked
                                // WriteError and the string is left as it was.
                                mem[i, j].Status = MemoryByteStatus.WriteOk;
                            }
                        }
                    }
                    // This sits outside the null check, so the string is rebuilt even for a tag
                    // with no MemCollection.
                    tagItem.UpdateMemString();
                    
                    break;
                }
            }
            this.AddMessageToLog((sender as RfidReader).PortName, "Write tag memory successful for tag: " + e.Uid);
        }

        /// <summary>
        /// Mirrors the success handler, but marks each byte WriteError and does not call
        /// UpdateMemString.
        /// </summary>
        private void Reader_writeSelectedTagMemoryFailed(object sender, MemoryContentArgs e)
        {
            ReaderItem rli = (sender as RfidReader).objRef as ReaderItem;
            foreach (TagItem tagItem in rli.TagItems)
            {
                if (tagItem.Tag.Uid == e.Uid)
                {
                    if (tagItem.MemCollection != null)
                    {
                        TagMemoryItem[,] mem = tagItem.MemCollection;

                        int lastBlock = mem.GetUpperBound(0);
                        int lastByte = mem.GetUpperBound(1);

                        for (int i = mem.GetLowerBound(0); i <= lastBlock; i++)
                        {
                            for (int j = mem.GetLowerBound(1); j <= lastByte; j++)
                            {
                                // Every cell is marked, not only the ones the failed write
                                // touched, because the event carries only the Uid.
                                mem[i, j].Status = MemoryByteStatus.WriteError;
                            }
                        }
                    }
                    break;
                }
            }
            this.AddMessageToLog((sender as RfidReader).PortName, "Write tag memory failed fortag: " + e.Uid);
        }

        /// <summary>
        /// Stores the read memory on the matching TagItem. The step after the loop runs whether or
        /// not a tag matched.
        /// </summary>
        private void Reader_readSelectedTagMemorySuccessful(object sender, TagMemoryChangedEventArgs e)
        {
            ReaderItem rli = (sender as RfidReader).objRef as ReaderItem;
            foreach (TagItem tagItem in rli.TagItems)
            {
                if (tagItem.Tag.Uid == e.Uid)
                {
                    tagItem.SetMemory(e.MemoryArray);
                    this.AddMessageToLog((sender as RfidReader).PortName, "Tag memory updated for tag " + e.Uid);
                    // The memory grid is rebuilt only when the tray's selected item holds a tag
                    // with this Uid. The null checks come first, so a tray item without a tag
                    // never reaches the Uid comparison.
                    if (TrayDisplay.SelectedItem != null && (TrayDisplay.SelectedItem as TrayItem).Tag != null && (TrayDisplay.SelectedItem as TrayItem).Tag.Tag.Uid == e.Uid)
                    {
                        CreateMemGrid();
                    }
                    break;
                }
            }
            // CanStartSearch false marks a memory search in progress. An answer for the searched
            // Uid lets the item move on through GotMemSearchAnswer.
            if (rli.CanStartSearch == false && rli.SearchTagUid == e.Uid)
            {
                rli.GotMemSearchAnswer();
            }
        }

        /// <summary>
        /// On failure, e.Msg is compared with SearchTagUid, so a failed read still counts as an
        /// answer to a running search and the search moves on.
        /// </summary>
        private void Reader_readSelectedTagMemoryFailed(object sender, StringEventArgs e)
        {
            ReaderItem rli = (sender as RfidReader).objRef as ReaderItem;
            if (rli.CanStartSearch == false && rli.SearchTagUid == e.Msg)
            {
                rli.GotMemSearchAnswer();
            }
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to read tag memory");
        }

        /// <summary>
        /// e.States holds one character per antenna, in antenna order. Limiting the loop to the
        /// shorter length keeps Substring and the Antennas index in range. Example: "101" with 2
        /// antennas sets 1 and 0, and the third character is ignored. A character that is not a
        /// digit makes Convert.ToInt16 throw FormatException.
        /// </summary>
        private void Reader_getAllLEDStatesSuccessful(object sender, LEDStatesEventArgs e)
        {
            ReaderItem rli = (sender as RfidReader).objRef as ReaderItem;
            int length = Math.Min(e.States.Length, rli.Antennas.Count);
            for (int i = 0; i < length; i++)
            {
                rli.Antennas[i].LEDState = Convert.ToInt16(e.States.Substring(i, 1));
            }
            this.AddMessageToLog((sender as RfidReader).PortName, "LED states updated");
        }

        private void Reader_getAllLEDStatesFailed(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to update LED states");
        }

        /// <summary>
        /// e.Antenna counts from 1, so antenna 3 maps to Antennas[2]. Values outside 1..Count
        /// change no state, but the log line is still written.
        /// </summary>
        private void Reader_setLEDStateSuccessful(object sender, LEDStateSingleEventArgs e)
        {
            ReaderItem rli = (sender as RfidReader).objRef as ReaderItem;
            if (e.Antenna > 0 && e.Antenna <= rli.Antennas.Count)
            {
                rli.Antennas[e.Antenna - 1].LEDState = e.State;
            }
            this.AddMessageToLog((sender as RfidReader).PortName, "Changed LED state for antenna " + e.Antenna);
        }

        private void Reader_setLEDStateFailed(object sender, LEDStateSingleEventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to change LED state");
        }

        /// <summary>
        /// Same 1-based check and mapping as the set handler. Here the state came from a read
        /// rather than a change.
        /// </summary>
        private void Reader_getLEDStateSingleSuccessful(object sender, LEDStateSingleEventArgs e)
        {
            ReaderItem rli = (sender as RfidReader).objRef as ReaderItem;
            if (e.Antenna > 0 && e.Antenna <= rli.Antennas.Count)
            {
                rli.Antennas[e.Antenna - 1].LEDState = e.State;
            }
            this.AddMessageToLog((sender as RfidReader).PortName, "LED state for antenna " + e.Antenna + " updated");
        }

        private void Reader_getLEDStateSingleFailed(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to update LED state");
        }

        /// <summary>
        /// Logs first and then refreshes the item's field status. The update handler further down
        /// does these two steps in the opposite order.
        /// </summary>
        private void Reader_changeHfFieldStatusSuccessful(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "HF field status changed");
            ((sender as RfidReader).objRef as ReaderItem).SetHfFieldStatus();
        }

        private void Reader_changeHfFieldStatusFailed(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to change HF field status");
        }

        private void Reader_setHfPowerSuccessful(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Set HF power successful");
        }

        private void Reader_setHfPowerFailed(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Set HF power failed");
        }

        /// <summary>
        /// Reads the modes from the reader's IsoModes property, not from the event arguments. Index
        /// 0 feeds IsISO15693 and index 1 feeds IsISO14443A. A null array leaves both flags
        /// unchanged.
        /// </summary>
        private void Reader_setIsoModesSuccessful(object sender, EventArgs e)
        {
            bool[] modes = (sender as RfidReader).IsoModes;
            this.AddMessageToLog((sender as RfidReader).PortName, "ISO modes selected");
            if (modes != null)
            {
                ((sender as RfidReader).objRef as ReaderItem).IsISO15693 = modes[0];
                ((sender as RfidReader).objRef as ReaderItem).IsISO14443A = modes[1];
            }
        }

        private void Reader_setIsoModesFailed(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to select ISO mode(s)");
        }

        /// <summary>
        /// Even though this is the success event, a null IsoModes is logged as a failed update, and
        /// the flags are left untouched.
        /// </summary>
        private void Reader_updateIsoModesSuccessful(object sender, EventArgs e)
        {
            bool[] modes = (sender as RfidReader).IsoModes;
            if (modes == null)
            {
                this.AddMessageToLog((sender as RfidReader).PortName, "Failed to update ISO modes");
                return;
            }
            this.AddMessageToLog((sender as RfidReader).PortName, "ISO modes updated");
            ((sender as RfidReader).objRef as ReaderItem).IsISO15693 = modes[0];
            ((sender as RfidReader).objRef as ReaderItem).IsISO14443A = modes[1];
        }

        /// <summary>
        /// Logs only; the item's ISO flags keep their earlier values.
        /// </summary>
        private void Reader_updateIsoModesFailed(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to update ISO modes");
        }

        /// <summary>
        /// Refreshes the item's HF field display before logging, so the log entry follows the
        /// change.
        /// </summary>
        private void reader_hfFieldStatusUpdateSuccessful(object sender, EventArgs e)
        {
            ((sender as RfidReader).objRef as ReaderItem).SetHfFieldStatus();
            this.AddMessageToLog((sender as RfidReader).PortName, "HF field status updated");
        }

        private void reader_hfFieldStatusUpdateFailed(object sender, EventArgs e)
        {
            this.AddMessageToLog((sender as RfidReader).PortName, "Failed to update HF field status");
        }

        /// <summary>
        /// Both outcomes of a full memory read call UpdateMemoryContent, so the item refreshes its
        /// memory view whether the read succeeded or failed.
        /// </summary>
        private void reader_readTagMemoryFailed(object sender, EventArgs e)
        {
            ((sender as RfidReader).objRef as ReaderItem).UpdateMemoryContent();
        }

        private void reader_readTagMemorySuccessful(object sender, EventArgs e)
        {
            ((sender as RfidReader).objRef as ReaderItem).UpdateMemoryContent();
        }

        /// <summary>
        /// e.Row indexes the first dimension of both TagMemory arrays; byteIndex walks the second
        /// dimension. The early return on a read also skips the status update
        /// below.
        /// </summary>
        private void reader_readWriteTagMemRowProgress(object sender, ReadWriteTagMemProgressEventArgs e)
        {
            // Shared by both phases below; each loop resets it to 0.
            int byteIndex;
            // Only reads copy data. The row is copied into the item's TagMemory under
            // tagMemoryLock, so it does not mix with other code that takes that lock on the
            // reader's TagMemory.
            if (e.Read)
            {
                lock ((sender as RfidReader).tagMemoryLock)
                {
                    // Guard example: reader and item arrays both 16x4 with Row 5 copies 4 bytes.
                    // Row 16, or an item array of 16x8, returns instead.
                    if ((sender as RfidReader).TagMemory == null || e.Row >= (sender as RfidReader).TagMemory.GetLength(0) || e.Row >= ((sender as RfidReader).objRef as ReaderItem).TagMemory.GetLength(0) || (sender as RfidReader).TagMemory.GetLength(1) != ((sender as RfidReader).objRef as ReaderItem).TagMemory.GetLength(1))
                    {
                        return;
                    }

                    for (byteIndex = 0; byteIndex < ((sender as RfidReader).objRef as ReaderItem).TagMemory.GetLength(1); byteIndex++)
                    {
                        ((sender as RfidReader).objRef as ReaderItem).TagMemory[e.Row, byteIndex].Element = (sender as RfidReader).TagMemory[e.Row, byteIndex];
                    }
                }
            }

            // A separate lock guards the per-row progress array. This step also runs for writes,
            // because only the read path above can return early.
            lock ((sender as RfidReader).tagMemoryReadWriteProgressLock)
            {
                // Returns if there is no progress data, or if the row is outside the progress
                // array or outside the item's rows.
                if ((sender as RfidReader).TagMemoryReadWriteProgress == null || e.Row >= (sender as RfidReader).TagMemoryReadWriteProgress.Length || e.Row >= ((sender as RfidReader).objRef as ReaderItem).TagMemory.GetLength(0))
                {
                    return;
                }

                // Status mapping: READING sets Reading, WRITING sets WriteOk, ERASING sets
                // Erasing. Any other progress value leaves the cells unchanged. This runs for
                // reads and writes alike.
                for (byteIndex = 0; byteIndex < ((sender as RfidReader).objRef as ReaderItem).TagMemory.GetLength(1); byteIndex++)
                {
                    // The progress byte is the same for the whole row; every byte in the row gets
                    // the status it maps to.
                    if ((sender as RfidReader).TagMemoryReadWriteProgress[e.Row] == (byte)RfidReader.TagMemOperationStatus.READING)
                    {
                        ((sender as RfidReader).objRef as ReaderItem).TagMemory[e.Row, byteIndex].Status = MemoryByteStatus.Reading;
                    }
                    else if ((sender as RfidReader).TagMemoryReadWriteProgress[e.Row] == (byte)RfidReader.TagMemOperationStatus.WRITING)
                    {
                        ((sender as RfidReader).objRef as ReaderItem).TagMemory[e.Row, byteIndex].Status = MemoryByteStatus.WriteOk;
                    }
                    else if ((sender as RfidReader).TagMemoryReadWriteProgress[e.Row] == (byte)RfidReader.TagMemOperationStatus.ERASING)
                    {
                        ((sender as RfidReader).objRef as ReaderItem).TagMemory[e.Row, byteIndex].Status = MemoryByteStatus.Erasing;
                    }
                }
            }
        }

        /// <summary>
        /// Both outcomes refresh the item's system information. The memory grid is rebuilt only
        /// when the MemGridReader toggle is checked (IsChecked is a nullable bool, so == true is
        /// required) and this reader is selected.
        /// </summary>
        private void reader_tagSystemInformationNotReceived(object sender, EventArgs e)
        {
            ((sender as RfidReader).objRef as ReaderItem).UpdateTagSystemInformations();
            
            if(MemGridReader.IsChecked == true && ((sender as RfidReader).objRef as ReaderItem).IsSelected)
            {
                CreateMemGrid();
            }
        }

        /// <summary>
        /// Same steps as the not-received handler, so the display updates whether or not
        /// information arrived.
        /// </summary>
        private void reader_tagSystemInformationReceived(object sender, EventArgs e)
        {
            ((sender as RfidReader).objRef as ReaderItem).UpdateTagSystemInformations();
            
            if (MemGridReader.IsChecked == true && ((sender as RfidReader).objRef as ReaderItem).IsSelected)
            {
                CreateMemGrid();
            }
        }

        /// <summary>
        /// After a successful mode switch the reader is dropped from the manager at once, before it
        /// resets.
        /// </summary>
        private void reader_switchModeSuccessful(object sender, EventArgs e)
        {
            manager.RemoveReader((sender as RfidReader).PortName);
            AddMessageToLog((sender as RfidReader).PortName, "Switch mode successful; reader will reset in 1000ms");
        }

        /// <summary>
        /// Logs only; the reader stays registered.
        /// </summary>
        private void reader_switchModeFailed(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Switch mode failed");
        }

        /// <summary>
        /// Logs first, then refreshes the item's reader details.
        /// </summary>
        private void reader_getReaderInformationsSuccessful(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Reader informations updated");
            
            ((sender as RfidReader).objRef as ReaderItem).UpdateReaderInfos();
        }

        private void reader_getReaderInformationsFailed(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Reader informations could not be updated");
        }

        /// <summary>
        /// Success and failure both remove the reader from the manager once the update attempt
        /// ends. Only the log text differs.
        /// </summary>
        private void reader_updateSuccessful(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Send update successful");
            manager.RemoveReader((sender as RfidReader).PortName);
        }

        private void Reader_updateFailed(object sender, EventArgs e)
        {
            AddMessageToLog((sender as RfidReader).PortName, "Send update failed");
            manager.RemoveReader((sender as RfidReader).PortName);
        }

        /// <summary>
        /// CurrentUpdatePacket is a 0-based index, and adding 1 turns it into a count of packets
        /// sent. Example: with 50 packets, index 49 shows 50 of 50.
        /// </summary>
        private void reader_updateProgressChanged(object sender, EventArgs e)
        {
            ((sender as RfidReader).objRef as ReaderItem).CurrentPacketCount = (sender as RfidReader).CurrentUpdatePacket + 1;
        }

        /// <summary>
        /// Marks the item as updating, stores the packet total, and opens a non-modal progress
        /// window bound to the item. Show returns at once, and each updateStarted event opens a new
        /// window.
        /// </summary>
        private void reader_updateStarted(object sender, EventArgs e)
        {
            ReaderItem ri = (sender as RfidReader).objRef as ReaderItem;
            ri.UpdatingFirmware = true;
            ri.PacketsToSend = (sender as RfidReader).TotalUpdatePackets;
            FWUpdateProgressWindow fupw = new FWUpdateProgressWindow(ri);
            fupw.ResizeMode = ResizeMode.CanMinimize;
            fupw.Show();
        }




        /// <summary>
        /// IsLoaded stops removals from running before the window has finished loading.
        /// </summary>
        private void RemoveSelectedReader_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
            {
                return;
            }
            // These checks are not exclusive: if both a reader and a Selretec reader are selected,
            // both are removed.
            if (SelectedReader != null)
            {
                manager.RemoveReader(selectedReader.Reader.PortName);
            }
            if (SelectedSelretecReader != null)
            {
                manager.RemoveSelretecReader(SelectedSelretecReader.Reader.PortName);
            }
        }

        /// <summary>
        /// Passes null as the port name to both manager removal calls, one for each reader kind.
        /// </summary>
        private void RemoveAllReader_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsLoaded)
            {
                return;
            }
            manager.RemoveReader(null);
            manager.RemoveSelretecReader(null);
        }

        /// <summary>
        /// Acts only when the clicked MenuItem's Tag holds a ReaderItem. The rename dialog is modal
        /// and fixed-size.
        /// </summary>
        private void ChangeReaderHeader_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).Tag is ReaderItem)
            {
                RenameReaderHeader rrh = new RenameReaderHeader((sender as MenuItem).Tag as ReaderItem);
                rrh.ResizeMode = ResizeMode.NoResize;
                rrh.ShowDialog();
            }
        }

        /// <summary>
        /// Same Tag check as the rename handler. It opens a modal color dialog for that reader.
        /// </summary>
        private void ChangeColor_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem && (sender as MenuItem).Tag is ReaderItem)
            {
                ColorPickerWindow cpw = new ColorPickerWindow((sender as MenuItem).Tag as ReaderItem);
                cpw.ResizeMode = ResizeMode.NoResize;
                cpw.ShowDialog();
            }
        }

        /// <summary>
        /// A selected HID reader takes precedence. When it switches to CDC, its item leaves
        /// HidReaderItemList; on failure the item is kept and the user is asked to retry.
        /// SelectedReader is used only when no HID reader is selected.
        /// </summary>
        private void MenuSwitchHIDCDCMode_Click(object sender, RoutedEventArgs e)
        {
            if(SelectedHidReader != null)
            {
                if(SelectedHidReader.Reader.SetIntoCDCMode())
                {
                    // Logged while SelectedHidReader still refers to the item, before it is
                    // removed from the list.
                    AddMessageToLog(SelectedHidReader.Header, "Mode switched to CDC");
                    HidReaderItemList.Remove(SelectedHidReader);
                }
                else
                {
                    AddMessageToLog(SelectedHidReader.Header, "Unable to switch mode, please try again");
                }
            }
            else if( SelectedReader != null)
            {
                SelectedReader.Reader.SwitchModeToHID();
            }
        }

        /// <summary>
        /// Seeds TagItems from the reader's current tag list using the constructor that also takes
        /// the reader. There is no Uid check and nothing is added to the display lists, so calling
        /// this again on the same item adds every tag a second time and counts it twice.
        /// </summary>
        private void FirstReaderTagListUpdate(ReaderItem rtvi)
        {
            foreach (RfidTag tag in rtvi.Reader.GetTagList())
            {
                TagItem tagItem = new TagItem(tag, rtvi.Reader, null,  rtvi);
                this.LinkTagConfig(tagItem);
                rtvi.TagItems.Add(tagItem);
                rtvi.TagCount++;
            }
        }
    }
}
