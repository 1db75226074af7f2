/*
 * Wraps one RfidTag for WPF binding. It copies the tag's UID, type and seen times into notifying
 * properties, and mirrors the tag memory both as a grid of TagMemoryItem and as a flat string. A
 * TagItem belongs either to a ReaderItem with its RfidReader or to a SelretecReaderItem, depending
 * on which constructor built it. Assigning Tag or calling SetMemory rebuilds MemCollection and
 * MemString from the tag's byte array, so after either call both describe that memory. The
 * remaining state covers placement: free-view coordinates with HasPosition, an optional grid
 * group, and an optional tray with an LED position.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using ReaderManagement;

namespace TagToImage
{
    /// <summary>
    /// Represent a transponder
    /// </summary>
    public class TagItem :  INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="reader"></param>
        /// <param name="imageURI"></param>
        /// <param name="readerTVI"></param>
        public TagItem(RfidTag tag, RfidReader reader, string imageURI, ReaderItem readerTVI)
        {
            // Reader-based constructor: ReaderTVItem and Reader are set and SelretecReaderTVItem stays
            // null. The other constructor does the reverse. tag must not be null.
            this.ReaderTVItem = readerTVI;
            this.Reader = reader;
            this.SelretecReaderTVItem = null;
            // Assigning through the Tag setter already copies Type and LastUpdate and builds
            // MemCollection and MemString from tag.TagMemory. It also fills the private tag field
            // that the Config line below reads, so this line must stay before that one.
            this.Tag = tag;
            this.UniqueIdentifier = tag.Uid;
            this.Type = tag.Type;
            this.FirstSeen = tag.FirstSeen;
            this.LastUpdate = tag.LastUpdate;
            // Each new TagItem gets its own TagConfig for this UID rather than sharing one.
            this.Config = new TagConfig(this.tag.Uid, "", false);
            // NaN coordinates with HasPosition left false mean the tag is not placed on the free
            // view.
            PositionLeft = double.NaN;
            PositionTop = double.NaN;
            this.IsDisplayed = false;
            this.IsFocusable = true;
            // No tray, and LED position 0, until the tag is put on a tray.
            this.TrayPosition = null;
            this.LedTrayPosition = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="imageURI"></param>
        /// <param name="readerItem"></param>
        public TagItem(RfidTag tag, string imageURI, SelretecReaderItem readerItem)
        {
            // Same set-up as the constructor above, but tied to a SelretecReaderItem. Reader and
            // ReaderTVItem stay null.
            this.ReaderTVItem = null;
            this.Reader = null;
            this.SelretecReaderTVItem = readerItem;
            // The same ordering rule applies as in the other constructor: Tag must be set before
            // the Config line reads this.tag.Uid.
            this.Tag = tag;
            this.UniqueIdentifier = tag.Uid;
            this.Type = tag.Type;
            this.FirstSeen = tag.FirstSeen;
            this.LastUpdate = tag.LastUpdate;
            this.Config = new TagConfig(this.tag.Uid, "", false);
            PositionLeft = double.NaN;
            PositionTop = double.NaN;
            this.IsDisplayed = false;
            this.IsFocusable = true;
            this.TrayPosition = null;
            this.LedTrayPosition = 0;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Tag Memory Management
        /// <summary>
        /// Replaces the memory on the wrapped RfidTag itself and rebuilds both derived views.
        /// Unlike assigning Tag, it leaves Type and LastUpdate as they were. The rebuild raises
        /// MemCollection and MemString, and the final Tag notification makes bindings on Tag's
        /// members re-read.
        /// </summary>
        public void SetMemory(byte[,] memory)
        {
            this.Tag.TagMemory = memory;
            this.UpdateMemoryCollection(memory);
            NotifyPropertyChanged("Tag");
        }

        private TagMemoryItem[,] memCollection;
        /// <summary>
        /// Indexed [block, byte], with the same dimensions as the tag's memory array. Null when the
        /// tag has no memory.
        /// </summary>
        public TagMemoryItem[,] MemCollection
        {
            get { return this.memCollection; }
            set
            { 
                this.memCollection = value;
                NotifyPropertyChanged("MemCollection");
            }
        }

        #region "Memory preparsing if mem to string is needed massively"
        private string memString;
        public string MemString
        {
            get { return this.memString; }
            set
            {
                this.memString = value;
                NotifyPropertyChanged("MemString");
            }
        }

        /// <summary>
        /// Computes the memString var every time it is requested (only if mem changes)
        /// </summary>
        public void UpdateMemString()
        {
            // Works from MemCollection, not the raw bytes, so it reflects any items replaced in
            // that array since the last rebuild. foreach walks a two-dimensional array row by row,
            // so block 0 comes first, which matches the order UpdateMemoryCollection uses.
            if (this.MemCollection == null)
            {
                this.MemString = null;
            }
            else
            {
                this.MemString = "";
                foreach (TagMemoryItem tmi in this.MemCollection)
                {
                    // Values below 32 become char 0, so the string keeps exactly one char per
                    // byte; for example, elements 0x48, 0x0D, 0x69 give "H\0i". Each append goes
                    // through the MemString setter, so one change is raised per byte.
                    if (tmi.Element < 32) this.MemString += Convert.ToChar(0).ToString(); else this.MemString += Convert.ToChar(tmi.Element).ToString();
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds both views in one pass. A null array sets both to null. Otherwise the collection
        /// gets the same dimensions as memory and the string gets one char per byte in block order;
        /// for example, 2 blocks of 4 bytes give 8 items and an 8-char string. A zero-sized array
        /// gives an empty collection and an empty string, not null.
        /// </summary>
        private void UpdateMemoryCollection(byte[,] memory)
        {
            if (memory == null)
            {
                this.MemCollection = null;
                this.MemString = null;
            }
            else
            {
                // The new array is assigned before it is filled, so the MemCollection change is
                // raised before any item is set.
                this.MemCollection = new TagMemoryItem[memory.GetLength(0), memory.GetLength(1)];
                this.MemString = "";
                for (int blockAddress = 0; blockAddress < memory.GetLength(0); blockAddress++)
                {
                    for (int byteAddress = 0; byteAddress < memory.GetLength(1); byteAddress++)
                    {
                        // Every rebuild creates fresh items, so each byte's status restarts as
                        // Default.
                        this.MemCollection[blockAddress, byteAddress] = new TagMemoryItem(memory[blockAddress, byteAddress], MemoryByteStatus.Default);
                        // Uses the same below-32 mapping as UpdateMemString, so both paths give
                        // the same string for the same bytes.
                        if (memory[blockAddress, byteAddress] < 32) this.MemString += Convert.ToChar(0).ToString(); else this.MemString += Convert.ToChar(memory[blockAddress, byteAddress]).ToString();
                    }
                }
            }
        }
        #endregion     

        #region Search Management
        private bool containsSearchResult;
        public bool ContainsSearchResult
        {
            get { return this.containsSearchResult; }
            set
            {
                this.containsSearchResult = value;
                NotifyPropertyChanged("ContainsSearchResult");
            }
        }
        #endregion

        #region Tag Configuration
        /// <summary>
        /// The configuration used to display this tag.
        /// </summary>
        private TagConfig config;
        /// <summary>
        /// The configuration used to display this tag.
        /// </summary>
        public TagConfig Config
        {
            get { return config; }
            set { config = value; NotifyPropertyChanged("Config"); }
        }
        #endregion

        #region Canvas Display Properties
        private bool isDisplayed;
        public bool IsDisplayed
        {
            get { return isDisplayed; }
            set
            {
                this.isDisplayed = value;
                NotifyPropertyChanged("IsDisplayed");
            }
        }
        #endregion

        #region FreeView POSITION/PLACEMENT management
        private bool hasPosition;
        public void RemoveFromFreeView()
        {
            this.HasPosition = false;
            this.PositionLeft = Double.NaN;
            this.PositionTop = Double.NaN;
        }
        public bool HasPosition
        {
            get { return this.hasPosition; }
            set
            {
                this.hasPosition = value;
                NotifyPropertyChanged("HasPosition");
            }
        }
        /// <summary>
        /// Places the tag on the free view. The coordinates change before HasPosition, just as in
        /// AntennaItem.ChangePos; TagItem has no (double, double) overload.
        /// </summary>
        public void ChangePos(Point newPos)
        {
            this.PositionLeft = newPos.X;
            this.PositionTop = newPos.Y;
            this.HasPosition = true;
        }
        private double positionLeft;
        public double PositionLeft
        {
            get { return this.positionLeft; }
            set
            {
                this.positionLeft = value;
                NotifyPropertyChanged("PositionLeft");
            }
        }
        private double positionTop;
        public double PositionTop
        {
            get { return this.positionTop; }
            set
            {
                this.positionTop = value;
                NotifyPropertyChanged("PositionTop");
            }
        }
        private bool isFocusable;
        public bool IsFocusable
        {
            get { return this.isFocusable; }
            set
            {
                this.isFocusable = value;
                NotifyPropertyChanged("IsFocusable");
            }
        }
        private GridTagGroup tagGroup;
        /// <summary>
        /// This is the only property in the class whose setter raises no PropertyChanged, so
        /// bindings to TagGroup do not refresh when it changes.
        /// </summary>
        public GridTagGroup TagGroup
        {
            get { return this.tagGroup; }
            set { this.tagGroup = value; }
        }
        #endregion

        #region BOX/TRAY positioning management
        // this tag layout item might be placed on an box item. The position from the grid
        // then behaves like that from the antenna
        private TrayItem trayPosition;
        /// <summary>
        /// Null while the tag sits on no tray.
        /// </summary>
        public TrayItem TrayPosition
        {
            get { return this.trayPosition; }
            set
            {
                this.trayPosition = value;
                NotifyPropertyChanged("TrayPosition");
            }
        }
        private int ledTrayPosition;

        /// <summary>
        /// Stays 0 from the constructors until a tray placement sets it.
        /// </summary>
        public int LedTrayPosition
        {
            get { return ledTrayPosition; }
            set
            {
                ledTrayPosition = value;
                NotifyPropertyChanged("LedTrayPosition");
            }

        }
        #endregion

        #region Owner references
        /// <summary>
        /// These owner links have public setters, so they can change after construction. Code
        /// reading them must handle null for the owner kind the tag was not built with.
        /// </summary>
        public ReaderItem ReaderTVItem
        {
            get;
            set;
        }
        public RfidReader Reader
        {
            get;
            set;
        }
        public SelretecReaderItem SelretecReaderTVItem
        {
            get;
            set;
        }
        #endregion

        #region TAG Characteristics
        private RfidTag tag;        
        /// <summary>
        /// The tag itself - every update at a given seen (e.g. LastRSSi) generates a information update of the tag itself - an update of the lastSeen time. A second update notify the memory content - this impacts the GUI
        /// </summary>
        public RfidTag Tag
        {
            get { return tag; }
            // value must not be null, because its Type is read first. The setter copies Type and
            // LastUpdate but not UniqueIdentifier or FirstSeen, so a replaced tag object keeps the
            // UID and first-seen time from construction. Changes are raised for Type, LastUpdate,
            // MemCollection and MemString before Tag.
            set
            {
                this.Type = value.Type;
                this.tag = value;
                this.LastUpdate = value.LastUpdate;                
                UpdateMemoryCollection(value.TagMemory);
                NotifyPropertyChanged("Tag");
            }
        }

        private string uniqueIdentifier;
        /// <summary>
        /// The UID of a tag
        /// </summary>
        public string UniqueIdentifier
        {
            get { return uniqueIdentifier; }
            // Set only by the constructors, as is FirstSeen; the Tag setter changes neither.
            private set 
            { 
                this.uniqueIdentifier = value;
                NotifyPropertyChanged("UniqueIdentifier");
            }
        }

        private string type;
        /// <summary>
        /// The TYPE of a tag
        /// </summary>
        public string Type
        {
            get { return type; }
            private set
            {
                this.type = value;
                NotifyPropertyChanged("Type");
            }
        }

        private DateTime firstSeen;
        /// <summary>
        /// Information when the transponder was found the first time
        /// </summary>
        public DateTime FirstSeen
        {
            get { return firstSeen; }
            private set
            {
                this.firstSeen = value;
                NotifyPropertyChanged("FirstSeen");
            }
        }

        private DateTime lastUpdate;
        /// <summary>
        /// Information when the transponder was found the last time
        /// </summary>
        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            // Set by the constructors and again on every Tag assignment.
            private set
            {
                this.lastUpdate = value;
                NotifyPropertyChanged("LastUpdate");
            }
        }
        #endregion
    }
}
