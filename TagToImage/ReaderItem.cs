/*
 * Wraps one RfidReader as a bindable WPF view model. Every public setter stores its value and
 * raises PropertyChanged, so the UI follows the reader's antennas, scan mode flags, tag
 * information, tag memory and firmware-update progress. The reader does not push this state:
 * callers pull it through the Update and Set methods. A memory search walks 96 positions in order.
 * It moves on at once when a tag's memory string is already known. Otherwise it requests a read
 * and waits until GotMemSearchAnswer continues it. TrayInfo holds the per-position mark that the
 * search sets and a one-second DispatcherTimer later clears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.ComponentModel;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ReaderManagement;

namespace TagToImage
{
    /// <summary>
    /// Per-reader state shown in the UI. Most values are copied from Reader on demand, so a
    /// property can lag behind the device until the matching Update method runs. TagItems,
    /// DisplayedTagItems and the position lists are plain lists that raise no change notification.
    /// </summary>
    public class ReaderItem : INotifyPropertyChanged
    {
        // Event to handle the observer pattern
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name and does nothing when no handler is
        /// attached, so setters can run during construction before any binding exists.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        // Speicherung der eingestellten Scan-Mode-Werte
        private ScanModeFlags scanMode;

        /// <summary>
        /// Display grid of the current tag's memory, indexed [block, byte within block].
        /// UpdateTagSystemInformations rebuilds it and UpdateMemoryContent fills it; it is set to
        /// null whenever its shape disagrees with the reader's data.
        /// </summary>
        public TagMemoryItem[,] TagMemory;

        // Konstruktor
        public ReaderItem(RfidReader reader, SolidColorBrush backgroundBrush)
        {
            this.BackgroundBrush = backgroundBrush;
            this.ForegroundBrush = new SolidColorBrush(Colors.Black);

            Reader = reader;
            IsSelected = false;
            Header = reader.ReaderType;
            Tooltip = "Reader informations not available";
            Antennas = new ObservableCollection<AntennaItem>();
            ChangeAntCount(reader.AntennaeCount);
            // ScanMode is assigned directly, so the IsScanMode* flags below are not derived from
            // it. Because UpdateScanMode only acts on a difference, they keep their initial values
            // until the reader reports a scan mode different from this one.
            ScanMode = reader.ScanModeF;
            TagItems = new List<TagItem>();
            displayedTagItems = new List<TagItem>();
            TagItemsWithPosition = new List<TagItem>();

            // These three values reset the expander state, and the following
            // UpdateAntennaListDisplay recomputes it. With 4 antennas the entry ends enabled and
            // expanded, because ShouldBeExpanded is true. With 0 antennas it stays disabled and
            // collapsed.
            IsExpanded = false;
            ShouldBeExpanded = true;
            IsEnabled = false;
            UpdateAntennaListDisplay();

            UpdatingFirmware = false;
            CurrentPacketCount = 0;
            PacketsToSend = 0;

            TagUid = "";
            DataStorageFormatId = "";
            ApplicationFieldId = "";
            BlockCount = 0;
            BlockSize = 0;
            ManufacturerData = "";
            holdTagMode = false;
            holdTagModeShowTags = false;

            CanStartSearch = true;
            StopOnFirstMatch = false;
            SearchMatchCount = 0;
            IsCaseSensitiveSearch = false;

            // One TrayInfo per search position. SearchOnPosition indexes this collection with the
            // value read from TrayConfig.TrayAntPos, so those values must lie in 0..95.
            for (int i = 0; i < 96; i++)
                SearchStatus.Add(new TrayInfo(false));

            // Clears the search marks one second after a search stops. Only StopSearch starts it.
            removeSearchStateTimer = new DispatcherTimer();
            removeSearchStateTimer.Tick += new EventHandler(removeSearchStateTimer_Tick);
            removeSearchStateTimer.Interval = new TimeSpan(0, 0, 1);

            HfFieldStatusKnown = false;
            HfFieldEnabled = false;
            CanHfFieldPowerSet = false;

            CanPlaySound = false;

            IsScanModeUnknown = true;
            IsScanModeEnable = false;
            IsScanModeAnt = false;
            IsScanModeType = false;
            IsScanModeRssi = false;
            IsScanModeData = false;
            IsScanModeAc = false;

            SetLEDOnTag = false;
        }

        /// <summary>
        /// Setting true lights the LED at the first antenna number of each tag whose number lies in
        /// 1..96 and stores that number in LedTrayPosition. Setting false sends state 0 to every
        /// stored position. Example: a tag first seen on antenna 12 gets LED 12 set to 1, and a
        /// later false turns position 12 off. Tags with no antenna or a number outside the range
        /// are skipped. The constructor's false runs with an empty TagItems, so no reader command
        /// is sent then.
        /// </summary>
        public bool SetLEDOnTag
        {
            get { return this.setLEDOnTag; }
            set
            {
                this.setLEDOnTag = value;
                if (setLEDOnTag)
                {
                    foreach (TagItem ti in TagItems)
                    {
                        if (ti.Tag.AntennaList.Count >= 1 && ti.Tag.AntennaList[0].AntennaNumber > 0 && ti.Tag.AntennaList[0].AntennaNumber <= 96)
                        {
                            ti.Reader.SetLEDStateSingle(ti.Tag.AntennaList[0].AntennaNumber, 1);
                            ti.LedTrayPosition = ti.Tag.AntennaList[0].AntennaNumber;
                        }
                    }
                }
                else
                {
                    foreach (TagItem ti in TagItems)
                    {
                        // A position of 0 is skipped, since valid positions start at 1.
                        if (ti.LedTrayPosition != 0)
                            ti.Reader.SetLEDStateSingle(ti.LedTrayPosition, 0);
                    }
                }
                NotifyPropertyChanged("SetLEDOnTag");
            }
        }
        private bool setLEDOnTag;

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { this.isSelected = value; NotifyPropertyChanged("IsSelected"); }
        }
        private bool isSelected;

        public bool Show
        {
            get { return this.show; }
            set { this.show = value; NotifyPropertyChanged("Show"); }
        }
        private bool show;

        public string Header
        {
            get { return this.header; }
            set { this.header = value; NotifyPropertyChanged("Header"); }
        }
        private string header;

        public string Tooltip
        {
            get { return this.tooltip; }
            set { this.tooltip = value; NotifyPropertyChanged("Tooltip"); }
        }
        private string tooltip;

        /// <summary>
        /// Builds the tooltip from whichever of serial number, firmware version (with an optional
        /// build) and firmware date are non-null, one per line. A newline is added only when text
        /// already precedes it. Example: serial "A1" and version "2.0" with no build or date give
        /// "S/N A1\nFW 2.0". When Infos is null the current tooltip is kept. When every part is
        /// null the placeholder text is restored.
        /// </summary>
        public void UpdateReaderInfos()
        {
            RfidReaderInfos infos = this.Reader.Infos;
            if (infos == null)
                return;

            String tooltipStr = "";
            tooltipStr += (infos.SerialNumber != null) ? "S/N " + infos.SerialNumber : "";
            tooltipStr += (infos.FirmwareVersion != null) ? (tooltipStr != "" ? "\n" : "") + "FW " + infos.FirmwareVersion + ((infos.FirmwareBuild != null) ? " Build " + infos.FirmwareBuild : "") : "";
            tooltipStr += (infos.FirmwareDate != null) ? (tooltipStr != "" ? "\n" : "") + infos.FirmwareDate : "";

            if (tooltipStr == "")
                tooltipStr = "Reader informations not available";
            this.Tooltip = tooltipStr;
        }

        public RfidReader Reader { get; set; }

        public ObservableCollection<AntennaItem> Antennas
        {
            get { return this.antennas; }
            set { this.antennas = value; NotifyPropertyChanged("Antennas"); }
        }
        private ObservableCollection<AntennaItem> antennas;

        /// <summary>
        /// Rebuilds the list with antenna numbers 1..antCount, so any earlier selection or position
        /// on the old items is lost. With 0 the list ends empty, and UpdateAntennaListDisplay
        /// disables and collapses the entry.
        /// </summary>
        public void ChangeAntCount(int antCount)
        {
            Antennas.Clear();
            for (int i = 0; i < antCount; i++)
            {
                Antennas.Add(new AntennaItem(i + 1, this));
            }
            UpdateAntennaListDisplay();
            NotifyPropertyChanged("Antennas");
        }

        /// <summary>
        /// Applies a saved configuration only when its antenna count equals the current count;
        /// otherwise nothing changes. For each antenna it syncs selection, free-view position and
        /// grid placement, and asks mainWin to refresh the displays each change affects.
        /// </summary>
        public void LoadReaderConfig(ReaderConfig config, MainWindow mainWin)
        {
            if (Antennas.Count != config.Antennas.Count)
                return;

            if (config.UseHeader)
                this.Header = config.Header;

            for (int i = 0; i < Antennas.Count; i++)
            {
                // The tag display is refreshed only when the selection actually changes.
                if (Antennas[i].IsSelected != config.Antennas[i].IsSelected)
                {
                    Antennas[i].IsSelected = config.Antennas[i].IsSelected;
                    mainWin.UpdateDisplayedTags(Antennas[i]);
                }

                // An antenna that gains a position is first added to mainWin's displayed list and
                // then moved. One that loses its position is removed through mainWin.RemoveAnt.
                if (config.Antennas[i].HasPosition)
                {
                    if (!Antennas[i].HasPosition)
                        mainWin.displayedAntennaList.Add(Antennas[i]);
                    Antennas[i].ChangePos(config.Antennas[i].PositionLeft, config.Antennas[i].PositionTop);
                    mainWin.UpdateDisplayedTagsFreeView(Antennas[i]);
                }
                else if (Antennas[i].HasPosition)
                {
                    mainWin.RemoveAnt(Antennas[i]);
                }

                // Remove antenna from the grid to add it again if necessary
                mainWin.RemoveAntFromGrid(Antennas[i]);

                // Grid coordinates are stored even when they fall outside the configured grid, but
                // IsDisplayedOnGrid and group membership are set only inside it. Example: on a
                // grid of width 4 and height 3, position (3,2) is shown, while (4,0) is stored but
                // not displayed.
                if (config.Antennas[i].HasPositionOnGrid)
                {
                    Antennas[i].HasPositionOnGrid = true;
                    Antennas[i].GridPositionLeft = config.Antennas[i].GridPositionLeft;
                    Antennas[i].GridPositionTop = config.Antennas[i].GridPositionTop;
                    if (Antennas[i].GridPositionLeft < mainWin.Config.GridConfiguration.Width && Antennas[i].GridPositionTop < mainWin.Config.GridConfiguration.Height)
                    {
                        Antennas[i].IsDisplayedOnGrid = true;
                        // Every group with matching coordinates receives the antenna; the loop
                        // does not stop at the first match.
                        foreach (GridAntennaGroup gridAntennaGroup in mainWin.gridAntennaGroupCollection)
                        {
                            if (gridAntennaGroup.HorizontalPosition == Antennas[i].GridPositionLeft && gridAntennaGroup.VerticalPosition == Antennas[i].GridPositionTop)
                            {
                                Antennas[i].AntennaGroup = gridAntennaGroup;
                                gridAntennaGroup.Antennas.Add(Antennas[i]);
                                mainWin.UpdateGridTagPositions(Antennas[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raw flag set copied from the reader. UpdateScanMode is the only place that derives the
        /// IsScanMode* booleans from it.
        /// </summary>
        public ScanModeFlags ScanMode
        {
            get { return this.scanMode; }
            set { this.scanMode = value; NotifyPropertyChanged("ScanMode"); }
        }

        /// <summary>
        /// Last scan mode that was both known and enabled, as recorded by UpdateLastScanMode.
        /// </summary>
        public ScanModeFlags LastScanMode
        {
            get { return this.lastScanMode; }
            set { this.lastScanMode = value; NotifyPropertyChanged("LastScanMode"); }
        }
        private ScanModeFlags lastScanMode;

        /// <summary>
        /// Reads the reader's current flags. Only when they differ from the stored value does it
        /// store them, recompute each IsScanMode* boolean by masking, and refresh the antenna
        /// display and tag information. Example: flags Enable|Ant set IsScanModeEnable and
        /// IsScanModeAnt true and the other five false.
        /// </summary>
        public void UpdateScanMode()
        {
            ScanModeFlags scanModeNew = this.Reader.ScanModeF;
            if (this.scanMode != scanModeNew)
            {
                ScanMode = scanModeNew;

                IsScanModeUnknown = ((ScanMode & ScanModeFlags.Unknown) == ScanModeFlags.Unknown);
                IsScanModeEnable = ((ScanMode & ScanModeFlags.Enable) == ScanModeFlags.Enable);
                IsScanModeAnt = ((ScanMode & ScanModeFlags.Ant) == ScanModeFlags.Ant);
                IsScanModeAc = ((ScanMode & ScanModeFlags.AC) == ScanModeFlags.AC);
                IsScanModeData = ((ScanMode & ScanModeFlags.Data) == ScanModeFlags.Data);
                IsScanModeRssi = ((ScanMode & ScanModeFlags.Rssi) == ScanModeFlags.Rssi);
                IsScanModeType = ((ScanMode & ScanModeFlags.Type) == ScanModeFlags.Type);

                UpdateAntennaListDisplay();
                UpdateTagSystemInformations();
            }
        }

        /// <summary>
        /// Records the current mode only when it is not Unknown and includes Enable. It writes the
        /// backing field, so no LastScanMode notification is raised here.
        /// </summary>
        public void UpdateLastScanMode()
        {
            if ((ScanMode & ScanModeFlags.Unknown) == ScanModeFlags.Unknown)
                return;
            if ((ScanMode & ScanModeFlags.Enable) != ScanModeFlags.Enable)
                return;
            lastScanMode = ScanMode;
        }

        public Boolean IsScanModeUnknown
        {
            get { return this.isScanModeUnknown; }
            set { this.isScanModeUnknown = value; NotifyPropertyChanged("IsScanModeUnknown"); }
        }
        private Boolean isScanModeUnknown;

        public Boolean IsScanModeEnable
        {
            get { return this.isScanModeEnable; }
            set { this.isScanModeEnable = value; NotifyPropertyChanged("IsScanModeEnable"); }
        }
        private Boolean isScanModeEnable;

        public Boolean IsScanModeAnt
        {
            get { return this.isScanModeAnt; }
            set { this.isScanModeAnt = value; NotifyPropertyChanged("IsScanModeAnt"); }
        }
        private Boolean isScanModeAnt;

        public Boolean IsScanModeRssi
        {
            get { return this.isScanModeRssi; }
            set { this.isScanModeRssi = value; NotifyPropertyChanged("IsScanModeRssi"); }
        }
        private Boolean isScanModeRssi;

        public Boolean IsScanModeData
        {
            get { return this.isScanModeData; }
            set { this.isScanModeData = value; NotifyPropertyChanged("IsScanModeData"); }
        }
        private Boolean isScanModeData;

        public Boolean IsScanModeAc
        {
            get { return this.isScanModeAc; }
            set { this.isScanModeAc = value; NotifyPropertyChanged("IsScanModeAc"); }
        }
        private Boolean isScanModeAc;

        public Boolean IsScanModeType
        {
            get { return this.isScanModeType; }
            set { this.isScanModeType = value; NotifyPropertyChanged("IsScanModeType"); }
        }
        private Boolean isScanModeType;

        /// <summary>
        /// Keeps IsEnabled in step with whether any antennas exist. On losing every antenna it
        /// saves IsExpanded into ShouldBeExpanded, then disables and collapses the entry. On
        /// regaining antennas it re-enables the entry and restores the saved expansion. In every
        /// other case nothing changes.
        /// </summary>
        private void UpdateAntennaListDisplay()
        {
            if (IsEnabled && this.Antennas.Count == 0)
            {
                ShouldBeExpanded = IsExpanded;
                IsEnabled = false;
                IsExpanded = false;
            }
            else if (!IsEnabled && this.Antennas.Count > 0)
            {
                IsEnabled = true;
                IsExpanded = ShouldBeExpanded;
            }
        }

        /// <summary>
        /// Copies the reader's tag memory into the display grid while holding the reader's
        /// tagMemoryLock, so the arrays are read as one consistent state. If any array is missing
        /// or the shapes disagree, the grid is set to null instead of being partly copied.
        /// </summary>
        public void UpdateMemoryContent()
        {
            lock (this.Reader.tagMemoryLock)
            {
                // The progress array holds one entry per block, so its length is compared with the
                // grid's first dimension.
                if (this.Reader.TagMemory == null || this.Reader.TagMemoryReadWriteProgress == null || this.TagMemory == null ||
                    this.Reader.TagMemoryReadWriteProgress.Length != this.TagMemory.GetLength(0) ||
                    this.Reader.TagMemory.GetLength(0) != this.TagMemory.GetLength(0) || this.Reader.TagMemory.GetLength(1) != this.TagMemory.GetLength(1))
                {
                    this.TagMemory = null;
                    return;
                }

                for (int i = 0; i < this.Reader.TagMemory.GetLength(0); i++)
                {
                    for (int j = 0; j < this.Reader.TagMemory.GetLength(1); j++)
                    {
                        this.TagMemory[i, j].Element = this.Reader.TagMemory[i, j];
                        // Status is taken from the block's progress entry, so every byte in a
                        // block gets the same status. Any other progress value leaves the previous
                        // status in place.
                        if (this.Reader.TagMemoryReadWriteProgress[i] == 0x02)// -> read
                            this.TagMemory[i, j].Status = MemoryByteStatus.ReadOk;
                        else if (this.Reader.TagMemoryReadWriteProgress[i] == 0x01)// -> written
                            this.TagMemory[i, j].Status = MemoryByteStatus.WriteOk;
                        else if (this.Reader.TagMemoryReadWriteProgress[i] == 0x00)// -> error
                            this.TagMemory[i, j].Status = MemoryByteStatus.ReadError;
                    }
                }
            }
        }

        // For searching
        public void StartSearch(String searchString)
        {
            // Ignored while a search is running. Otherwise it resets the match count, every
            // position mark and the LEDs, clears the highlight flags of tags that matched before,
            // and starts at position 0. When every memory string is already known, the whole
            // search finishes before this method returns.
            if (!this.CanStartSearch)
                return;

            // Cancels a pending clear left over from the previous search.
            this.removeSearchStateTimer.Stop();
            this.SearchMatchCount = 0;
            foreach (TrayInfo info in this.SearchStatus)
                info.SearchFinished = false;

            // SetAllLED(0) only sends commands for antennas whose LEDState is not already 0.
            SetAllLED(0);
            this.TagItems.ForEach(delegate(TagItem ti)
            {
                if (ti.ContainsSearchResult)
                {
                    ti.ContainsSearchResult = false;
                    TagMemoryItem[,] memForReset = ti.MemCollection;
                    int iMax = memForReset.GetUpperBound(0);
                    int jMax = memForReset.GetUpperBound(1);

                    for (int i = memForReset.GetLowerBound(0); i <= iMax; i++)
                        for (int j = memForReset.GetLowerBound(1); j <= jMax; j++)
                            memForReset[i, j].IsSearchResult = false;
                }
            });

            this.CanStartSearch = false;
            this.SearchPosition = 0;
            this.SearchString = searchString;
            SearchOnPosition();
        }

        /// <summary>
        /// Handles one position per call and recurses to the next; position 96 ends the search. The
        /// position is mapped through TrayConfig.TrayAntPos to an index, and the tag whose first
        /// antenna number is that index plus one is checked. If that tag has no MemString yet, its
        /// memory is requested and the method returns without advancing; GotMemSearchAnswer later
        /// continues from the same position. Positions without a matching tag are skipped.
        /// </summary>
        private void SearchOnPosition()
        {
            if (this.SearchPosition == 96)
            {
                StopSearch();
                return;
            }

            // SearchPosition starts at 0, but the table is read at SearchPosition + 1. The result
            // indexes SearchStatus directly and, plus one, serves as the antenna and LED number.
            int antPos = TrayConfig.TrayAntPos[this.SearchPosition + 1];
            this.SearchStatus[antPos].SearchFinished = true;
            // find Id
            foreach (TagItem ti in this.TagItems)
            {
                if (ti.Tag.AntennaList.Count >= 1 && ti.Tag.AntennaList[0].AntennaNumber == (antPos + 1))
                {
                    if (ti.MemString == null)
                    {
                        // The Uid is stored so that GotMemSearchAnswer can find this tag when the
                        // read completes.
                        this.SearchTagUid = ti.Tag.Uid;
                        this.Reader.ReadTagMemory(ti.Tag.Uid, 0, 8);
                    }
                    else
                    {
                        int contains = CompareSearchStr(ti.MemString);
                        if (contains >= 0)
                        {
                            this.SearchMatchCount++;
                            ti.ContainsSearchResult = true;
                            // A match at offset contains marks SearchString.Length consecutive
                            // bytes, mapping each linear offset to [offset / row length, offset %
                            // row length]. Example: with 4 bytes per row, a 3-character match at
                            // offset 6 marks [1,2], [1,3] and [2,0].
                            for (int i = 0; i < this.SearchString.Length; i++)
                                ti.MemCollection[(contains + i) / ti.MemCollection.GetLength(1), (contains + i) % ti.MemCollection.GetLength(1)].IsSearchResult = true;

                            // Turns on the matching position's LED. With StopOnFirstMatch the
                            // search ends here and the remaining positions are not visited.
                            Reader.SetLEDStateSingle(antPos + 1, 1, 3);
                            if (this.StopOnFirstMatch)
                            {
                                StopSearch();
                                return;
                            }
                        }

                        this.SearchPosition++;
                        SearchOnPosition();
                    }
                    // Only the first tag found on this position is handled. When a read was just
                    // requested, this return also suspends the search.
                    return;
                }
            }
            this.SearchPosition++;
            SearchOnPosition();
        }

        /// <summary>
        /// Returns the character offset of the first occurrence of SearchString in memStr, or -1
        /// when it is absent. The case-insensitive branch compares ordinally; the other branch uses
        /// the culture-sensitive default of IndexOf(string).
        /// </summary>
        private int CompareSearchStr(String memStr)
        {
            if (!this.IsCaseSensitiveSearch)
                return memStr.IndexOf(this.SearchString, StringComparison.OrdinalIgnoreCase);
            else
                return memStr.IndexOf(this.SearchString);
        }

        /// <summary>
        /// Continues a search that was suspended for a memory read. It finds the tag by
        /// SearchTagUid and checks its now-filled MemString the same way SearchOnPosition does,
        /// then clears SearchTagUid and advances. A null MemString counts as a failed read, so the
        /// position is passed without a match. The LED number is recomputed from SearchPosition,
        /// which has not changed since the read was requested.
        /// </summary>
        public void GotMemSearchAnswer()
        {
            int antPos = TrayConfig.TrayAntPos[this.SearchPosition + 1];
            // find Id
            foreach (TagItem ti in this.TagItems)
            {
                if (ti.Tag.Uid == this.SearchTagUid)
                {
                    if (ti.MemString == null)
                        break;// Means communication error
                    int contains = CompareSearchStr(ti.MemString);
                    if (contains >= 0)
                    {
                        this.SearchMatchCount++;
                        ti.ContainsSearchResult = true;
                        for (int i = 0; i < this.SearchString.Length; i++)
                            ti.MemCollection[(contains + i) / ti.MemCollection.GetLength(1), (contains + i) % ti.MemCollection.GetLength(1)].IsSearchResult = true;

                        Reader.SetLEDStateSingle(antPos + 1, 1, 3);
                        if (this.StopOnFirstMatch)
                        {
                            this.SearchTagUid = "";
                            StopSearch();
                            return;
                        }
                    }

                    break;
                }
            }
            this.SearchTagUid = "";
            this.SearchPosition++;
            SearchOnPosition();
        }

        /// <summary>
        /// Allows a new search and starts the one-second timer that clears the position marks. Tag
        /// highlight flags and LEDs stay as they are until the next StartSearch.
        /// </summary>
        private void StopSearch()
        {
            this.CanStartSearch = true;

            removeSearchStateTimer.Start();
        }


        /// <summary>
        /// Number of tags that matched in the current search. Each tag counts once, however often
        /// the string occurs in its memory.
        /// </summary>
        public int SearchMatchCount
        {
            get { return this.searchMatchCount; }
            set { this.searchMatchCount = value; NotifyPropertyChanged("SearchMatchCount"); }
        }
        private int searchMatchCount;

        public bool CanStartSearch
        {
            get { return this.canStartSearch; }
            set { this.canStartSearch = value; NotifyPropertyChanged("CanStartSearch"); }
        }
        private bool canStartSearch;

        public String SearchString
        {
            get { return this.searchString; }
            set { this.searchString = value; NotifyPropertyChanged("SearchString"); }
        }
        private String searchString;

        /// <summary>
        /// Step of the running search, from 0 to 96; reaching 96 ends it.
        /// </summary>
        public int SearchPosition
        {
            get { return this.searchPosition; }
            set { this.searchPosition = value; NotifyPropertyChanged("SearchPosition"); }
        }
        private int searchPosition;

        /// <summary>
        /// Uid of the tag whose memory read is awaited, or empty when no read is pending.
        /// </summary>
        public String SearchTagUid
        {
            get { return this.searchTagUid; }
            set { this.searchTagUid = value; NotifyPropertyChanged("SearchTagUid"); }
        }
        private String searchTagUid = "";

        public bool StopOnFirstMatch
        {
            get { return this.stopOnFirstMatch; }
            set { this.stopOnFirstMatch = value; NotifyPropertyChanged("StopOnFirstMatch"); }
        }
        private bool stopOnFirstMatch;

        public bool IsCaseSensitiveSearch
        {
            get { return this.isCaseSensitiveSearch; }
            set { this.isCaseSensitiveSearch = value; NotifyPropertyChanged("IsCaseSensitiveSearch"); }
        }
        private bool isCaseSensitiveSearch;

        /// <summary>
        /// One mark per search index. A mark is set when its position is visited, and cleared at
        /// the next StartSearch or by the timer.
        /// </summary>
        public ObservableCollection<TrayInfo> SearchStatus = new ObservableCollection<TrayInfo>();


        private DispatcherTimer removeSearchStateTimer;
        /// <summary>
        /// If a new search is already running when the timer fires, the marks are kept and the
        /// timer only stops. Otherwise every mark is cleared and the timer stops, so it fires once
        /// per stopped search.
        /// </summary>
        private void removeSearchStateTimer_Tick(object sender, EventArgs e)
        {
            if (!this.CanStartSearch)
            {
                removeSearchStateTimer.Stop();
                return;
            }

            foreach (TrayInfo info in this.SearchStatus)
            {
                info.SearchFinished = false;
                removeSearchStateTimer.Stop();
            }
        }

        /// <summary>
        /// Sends a command only to antennas whose LEDState differs from the requested state, which
        /// avoids redundant reader calls.
        /// </summary>
        private void SetAllLED(short state)
        {
            foreach (AntennaItem ai in this.Antennas)
            {
                if (ai.LEDState != state)
                    Reader.SetLEDStateSingle(ai.Number, state);
            }
        }

        /// <summary>
        /// Copies the reader's TagInformation into the tag properties and allocates a fresh
        /// TagMemory grid of BlockCount by BlockSize items, each with value 0 and Default status.
        /// Example: 28 blocks of 4 bytes give a 28x4 grid. A block count or size of 0 leaves
        /// TagMemory null. Missing information resets every field to empty or 0.
        /// </summary>
        public void UpdateTagSystemInformations()
        {
            TagSystemInformation infos = this.Reader.TagInformation;
            if (infos != null)
            {
                this.TagUid = infos.Uid;
                this.DataStorageFormatId = infos.DataStorageFormatIdentifier;
                this.ApplicationFieldId = infos.ApplicationFieldIdentifier;
                this.BlockCount = infos.BlockCount;
                this.BlockSize = infos.BlockSize;
                this.ManufacturerData = infos.ManufacturerData;

                if (infos.BlockSize > 0 && infos.BlockCount > 0)
                {
                    this.TagMemory = new TagMemoryItem[infos.BlockCount, infos.BlockSize];
                    for (int i = 0; i < this.TagMemory.GetLength(0); i++)
                    {
                        for (int j = 0; j < this.TagMemory.GetLength(1); j++)
                        {
                            this.TagMemory[i, j] = new TagMemoryItem(0, MemoryByteStatus.Default);
                        }
                    }
                }
                else
                {
                    this.TagMemory = null;
                }
            }
            else
            {
                this.TagUid = "";
                this.DataStorageFormatId = "";
                this.ApplicationFieldId = "";
                this.BlockCount = 0;
                this.BlockSize = 0;
                this.ManufacturerData = "";
                this.TagMemory = null;
            }
        }

        public String TagUid
        {
            get { return this.tagUid; }
            set { this.tagUid = value; NotifyPropertyChanged("TagUid"); }
        }
        private String tagUid;

        public String DataStorageFormatId
        {
            get { return this.dataStorageFormatId; }
            set { this.dataStorageFormatId = value; NotifyPropertyChanged("DataStorageFormatId"); }
        }
        private string dataStorageFormatId;

        public String ApplicationFieldId
        {
            get { return this.applicationFieldId; }
            set { this.applicationFieldId = value; NotifyPropertyChanged("ApplicationFieldId"); }
        }
        private String applicationFieldId;

        public short BlockCount
        {
            get { return this.blockCount; }
            set { this.blockCount = value; NotifyPropertyChanged("BlockCount"); }
        }
        private short blockCount;

        public short BlockSize
        {
            get { return this.blockSize; }
            set { this.blockSize = value; NotifyPropertyChanged("BlockSize"); }
        }
        private short blockSize;

        public String ManufacturerData
        {
            get { return this.manufacturerData; }
            set { this.manufacturerData = value; NotifyPropertyChanged("ManufacturerData"); }
        }
        private String manufacturerData;

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set { this.isExpanded = value; NotifyPropertyChanged("IsExpanded"); }
        }
        private bool isExpanded;
        public bool ShouldBeExpanded
        {
            get { return this.shouldBeExpanded; }
            set { this.shouldBeExpanded = value; NotifyPropertyChanged("ShouldBeExpanded"); }
        }
        private bool shouldBeExpanded;

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.isEnabled = value; NotifyPropertyChanged("IsEnabled"); }
        }
        private bool isEnabled;

        public List<TagItem> TagItems
        {
            get { return this.tagItems; }
            set { this.tagItems = value; }
        }
        private List<TagItem> tagItems;

        /// <summary>
        /// Only stored and announced here; callers keep it up to date.
        /// </summary>
        public int TagCount
        {
            get { return this.tagCount; }
            set { this.tagCount = value; NotifyPropertyChanged("TagCount"); }
        }
        private int tagCount;

        public bool IsISO14443A
        {
            get { return this.isISO14443A; }
            set { this.isISO14443A = value; NotifyPropertyChanged("IsISO14443A"); }
        }
        private bool isISO14443A;

        public bool IsISO15693
        {
            get { return this.isISO15693; }
            set { this.isISO15693 = value; NotifyPropertyChanged("IsISO15693"); }
        }
        private bool isISO15693;

        public bool HfFieldStatusKnown
        {
            get { return this.hfFieldStatusKnown; }
            set { this.hfFieldStatusKnown = value; NotifyPropertyChanged("HfFieldStatusKnown"); }
        }
        private bool hfFieldStatusKnown;

        public bool HfFieldEnabled
        {
            get { return this.hfFieldEnabled; }
            set { this.hfFieldEnabled = value; NotifyPropertyChanged("HfFieldEnabled"); }
        }
        private bool hfFieldEnabled;

        public bool CanHfFieldPowerSet
        {
            get { return this.canHfFieldPowerSet; }
            set { this.canHfFieldPowerSet = value; NotifyPropertyChanged("CanHfFieldPowerSet"); }
        }
        private bool canHfFieldPowerSet;

        public bool CanPlaySound
        {
            get { return this.canPlaySound; }
            set { this.canPlaySound = value; NotifyPropertyChanged("CanPlaySound"); }
        }
        private bool canPlaySound;

        /// <summary>
        /// Maps the reader's signed status to two flags. -1 means unknown. 0 means known and off.
        /// Any other value, including other negative values, means known and on.
        /// </summary>
        public void SetHfFieldStatus()
        {
            Int16 status = Reader.HfFieldStatus;
            switch (status)
            {
                case -1:// not known
                    this.HfFieldEnabled = false;
                    this.HfFieldStatusKnown = false;
                    break;
                case 0:// disabled
                    this.HfFieldEnabled = false;
                    this.HfFieldStatusKnown = true;
                    break;
                default:// enabled
                    this.HfFieldEnabled = true;
                    this.HfFieldStatusKnown = true;
                    break;
            }
        }

        /// <summary>
        /// The setter sends a start or stop command on every assignment, even when the value is
        /// unchanged. The constructor sets the backing field directly, so no command is sent at
        /// creation.
        /// </summary>
        public bool HoldTagMode
        {
            get { return this.holdTagMode; }
            set
            {
                this.holdTagMode = value;
                if (value)
                    this.Reader.StartHoldTagMode();
                else
                    this.Reader.StopHoldTagMode();
                NotifyPropertyChanged("HoldTagMode");
            }
        }
        private bool holdTagMode;

        /// <summary>
        /// Starts or stops the reader's demo on every assignment. Like HoldTagMode, it is
        /// initialised through its field, so no reader call happens at construction.
        /// </summary>
        public bool HoldTagModeShowTags
        {
            get { return this.holdTagModeShowTags; }
            set
            {
                this.holdTagModeShowTags = value;
                if (value)
                    this.Reader.StartDemo();
                else
                    this.Reader.StopDemo();
                NotifyPropertyChanged("HoldTagModeShowTags");
            }
        }
        private bool holdTagModeShowTags;

        /// <summary>
        /// Plain list with no change notification, so the UI learns of changes only through other
        /// refreshes.
        /// </summary>
        public List<TagItem> DisplayedTagItems
        {
            get { return this.displayedTagItems; }
            set { this.displayedTagItems = value; }
        }
        private List<TagItem> displayedTagItems;

        public List<TagItem> TagItemsWithPosition
        {
            get { return this.tagItemsWithPosition; }
            set { this.tagItemsWithPosition = value; }
        }
        private List<TagItem> tagItemsWithPosition;

        /// <summary>
        /// Unlike the other tag lists, this one is not created in the constructor, so it stays null
        /// until a caller assigns it.
        /// </summary>
        public List<TagItem> TagItemsWithGridPosition
        {
            get { return this.tagItemsWithGridPosition; }
            set { this.tagItemsWithGridPosition = value; }
        }
        private List<TagItem> tagItemsWithGridPosition;


        /// <summary>
        /// UpdatingFirmware, CurrentPacketCount and PacketsToSend are only stored and announced
        /// here. Callers set them to report firmware-update progress.
        /// </summary>
        public bool UpdatingFirmware
        {
            get { return this.updatingFirmware; }
            set { this.updatingFirmware = value; NotifyPropertyChanged("UpdatingFirmware"); }
        }
        private bool updatingFirmware;

        public int CurrentPacketCount
        {
            get { return this.currentPacketCount; }
            set { this.currentPacketCount = value; NotifyPropertyChanged("CurrentPacketCount"); }
        }
        private int currentPacketCount;

        public int PacketsToSend
        {
            get { return this.packetsToSend; }
            set { this.packetsToSend = value; NotifyPropertyChanged("PacketsToSend"); }
        }
        private int packetsToSend;


        public SolidColorBrush BackgroundBrush
        {
            get { return this.backgroundBrush; }
            set { this.backgroundBrush = value; NotifyPropertyChanged("BackgroundBrush"); }
        }
        private SolidColorBrush backgroundBrush;

        public SolidColorBrush ForegroundBrush
        {
            get { return this.foregroundBrush; }
            set { this.foregroundBrush = value; NotifyPropertyChanged("ForegroundBrush"); }
        }
        private SolidColorBrush foregroundBrush;

    }

    /// <summary>
    /// Bindable mark for one search position.
    /// </summary>
    public class TrayInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public TrayInfo(bool search)
        {
            SearchFinished = search;
        }

        /// <summary>
        /// PropertyChanged is raised on every assignment, even when the value is unchanged.
        /// </summary>
        public bool SearchFinished
        {
            get { return this.searchFinished; }
            set
            {
                this.searchFinished = value;
                NotifyPropertyChanged("SearchFinished");
            }
        }
        private bool searchFinished;
    }
}
