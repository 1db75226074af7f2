/*
 * Wraps one SelretecReader as a bindable item for the UI. Every setter raises PropertyChanged,
 * except those of the two tag lists, and the two mode setters also send start or stop calls to the
 * reader. The constructor subscribes to the reader's config-register get and set answers. Both
 * answers feed the same parsers for registers 3 and 15, which set a known flag and copy one byte
 * into RFPower or OutputChannels. RemoveEventListener detaches those handlers; until it runs, the
 * reader's events keep a reference to this item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ReaderManagement;

namespace TagToImage
{
    /// <summary>
    /// Binding wrapper for one SelretecReader. It mirrors the hold-tag and demo modes and keeps values
    /// parsed from config registers 3 and 15.
    /// </summary>
    public class SelretecReaderItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a subscriber exists; the string passed must match the
        /// property name exactly for WPF bindings to refresh.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Corresponding reader
        /// </summary>
        public SelretecReader Reader { get; set; }


        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");                
            }
        }


        private bool show;
        public bool Show
        {
            get
            {
                return show;
            }
            set
            {
                show = value;
                NotifyPropertyChanged("Show");
            }
        }


        private string header;
        public string Header
        {
            get
            {
                return header;
            }
            set
            {
                header = value;
                NotifyPropertyChanged("Header");
            }
        }


        private string tooltip;
        public string Tooltip
        {
            get
            {
                return tooltip;
            }
            set
            {
                tooltip = value;
                NotifyPropertyChanged("Tooltip");
            }
        }


        /// <summary>
        /// Replacing this list, or the displayed list below, raises no PropertyChanged, and
        /// List&lt;T&gt; reports no changes to its contents, so bound views only see what the list
        /// holds when they read it.
        /// </summary>
        private List<TagItem> tagItems;
        public List<TagItem> TagItems
        {
            get
            {
                return tagItems;
            }
            set
            {
                tagItems = value;
            }
        }


        private int tagCount;
        public int TagCount
        {
            get
            {
                return tagCount;
            }
            set
            {
                tagCount = value;
                NotifyPropertyChanged("TagCount");                
            }
        }


        private List<TagItem> displayedTagItems;
        public List<TagItem> DisplayedTagItems
        {
            get
            {
                return displayedTagItems;
            }
            set
            {
                displayedTagItems = value;
            }
        }


        private bool holdTagMode;
        public bool HoldTagMode
        {
            get
            {
                return holdTagMode;
            }
            // Each assignment sends a call to the reader, even when the value is unchanged: true
            // calls StartHoldTagMode and false calls StopHoldTagMode.
            set
            {
                holdTagMode = value;
                if (value)
                {
                    Reader.StartHoldTagMode();
                }
                else
                {
                    Reader.StopHoldTagMode();
                }               
                NotifyPropertyChanged("HoldTagMode");
                // The show-tags flag is cleared through the field, not the property, so no
                // StartDemo or StopDemo call reaches the reader here; only the notification is
                // raised so the UI shows it as off.
                holdTagModeShowTags = false;
                NotifyPropertyChanged("HoldTagModeShowTags");
            }
        }


        private bool holdTagModeShowTags;
        public bool HoldTagModeShowTags
        {
            get
            {
                return holdTagModeShowTags;
            }
            // As with HoldTagMode, every assignment drives the reader whatever the previous value:
            // true starts the demo and false stops it.
            set
            {
                holdTagModeShowTags = value;
                if (value)
                {
                    Reader.StartDemo();                    
                }
                else
                {
                    Reader.StopDemo();
                }
                NotifyPropertyChanged("HoldTagModeShowTags");
            }
        }


        /// <summary>
        /// The reader must not be null, since its ReaderType is read and its events are wired here.
        /// </summary>
        public SelretecReaderItem(SelretecReader reader)
        {                                              
            Reader = reader;
            IsSelected = false;
            Show = false;
            Header = reader.ReaderType;
            Tooltip = "Reader informations not available";
            TagCount = 0;            
            TagItems = new List<TagItem>();
            DisplayedTagItems = new List<TagItem>();
            // Assigning false through the properties issues StopHoldTagMode and then StopDemo on
            // the reader, so creating an item sends both stop calls.
            HoldTagMode = false;
            HoldTagModeShowTags = false;
            Reader.getConfigRegisterAnswer += new CFGRegEventHandler(Reader_getConfigRegisterAnswer);
            Reader.setConfigRegisterAnswer += new CFGRegEventHandler(Reader_setConfigRegisterAnswer);
        }

        /// <summary>
        /// Unsubscribing with new delegate instances works because delegates compare equal when
        /// they wrap the same method on the same object. Call this once the item is no longer used,
        /// or the reader keeps invoking and holding it.
        /// </summary>
        public void RemoveEventListener()
        {
            Reader.getConfigRegisterAnswer -= new CFGRegEventHandler(Reader_getConfigRegisterAnswer);
            Reader.setConfigRegisterAnswer -= new CFGRegEventHandler(Reader_setConfigRegisterAnswer);
        }

        /// <summary>
        /// Failed answers are ignored, register 3 and 15 contents are parsed, and any other
        /// register number is dropped.
        /// </summary>
        private void Reader_setConfigRegisterAnswer(object sender, CFGRegEventArgs e)
        {
            if (!e.Success)
            {
                return;
            }
            switch (e.RegNbr)
            {
                case 3:
                    ParseCFG03Content(e.Content);
                    break;
                case 15:                    
                    ParseCFG15Content(e.Content);
                    break;
                default:
                    
                    break;                
            }
        }

        /// <summary>
        /// Same dispatch as the set-answer handler, so the shown values follow either a read or a
        /// write of registers 3 and 15.
        /// </summary>
        private void Reader_getConfigRegisterAnswer(object sender, CFGRegEventArgs e)
        {
            if (!e.Success)
            {
                return;
            }
            switch (e.RegNbr)
            {
                case 3:
                    ParseCFG03Content(e.Content);                  
                    break;
                case 15:                    
                    ParseCFG15Content(e.Content);                  
                    break;
                default:

                    break;
            }
        }

        /// <summary>
        /// The content must be exactly 14 bytes; null or any other length is ignored and leaves the
        /// earlier values intact.
        /// </summary>
        private void ParseCFG03Content(byte[] content)
        {
            if (content == null || content.Length != 14)
            {
                return;
            }
            // The guard raises the CFG03Known notification only on the first valid answer.
            if (!CFG03Known)
            {
                CFG03Known = true;
            }            
            // A byte ranges from 0 to 255, so RFPower stays in that range when set here; for
            // example, content[2] = 30 gives RFPower 30.
            RFPower = content[2];
        }


        private bool cfg03Known;
        public bool CFG03Known
        {
            get
            {
                return cfg03Known;
            }
            set
            {
                cfg03Known = value;
                NotifyPropertyChanged("CFG03Known");
            }
        }

        private int rfPower;
        public int RFPower
        {
            get
            {
                return rfPower;
            }
            set
            {
                rfPower = value;
                NotifyPropertyChanged("RFPower");
            }
        }

        /// <summary>
        /// Uses the same 14-byte check as register 3; here byte index 1 becomes OutputChannels,
        /// again from 0 to 255.
        /// </summary>
        private void ParseCFG15Content(byte[] content)
        {
            if (content == null || content.Length != 14)
            {
                return;
            }
            if (!CFG15Known)
            {
                CFG15Known = true;
            }
            OutputChannels = content[1];                        
        }

        private bool cfg15Known;
        public bool CFG15Known
        {
            get
            {
                return cfg15Known;
            }
            set
            {
                cfg15Known = value;
                NotifyPropertyChanged("CFG15Known");
            }
        }

        private int outputChannels;
        public int OutputChannels
        {
            get
            {
                return outputChannels;
            }
            set
            {
                outputChannels = value;
                NotifyPropertyChanged("OutputChannels");
            }
        }

        /// <summary>
        /// Like the other properties here, these antenna values notify on every set, even when the
        /// new value equals the old one.
        /// </summary>
        private int validTimeAnt1;
        public int ValidTimeAnt1
        {
            get
            {
                return validTimeAnt1;
            }
            set
            {
                validTimeAnt1 = value;
                NotifyPropertyChanged("ValidTimeAnt1");
            }
        }

        private int validTimeAnt2;
        public int ValidTimeAnt2
        {
            get
            {
                return validTimeAnt2;
            }
            set
            {
                validTimeAnt2 = value;
                NotifyPropertyChanged("ValidTimeAnt2");
            }
        }

        private int validTimeAnt3;
        public int ValidTimeAnt3
        {
            get
            {
                return validTimeAnt3;
            }
            set
            {
                validTimeAnt3 = value;
                NotifyPropertyChanged("ValidTimeAnt3");
            }
        }

        private int validTimeAnt4;
        public int ValidTimeAnt4
        {
            get
            {
                return validTimeAnt4;
            }
            set
            {
                validTimeAnt4 = value;
                NotifyPropertyChanged("ValidTimeAnt4");
            }
        }

        private int validTimeAnt5;
        public int ValidTimeAnt5
        {
            get
            {
                return validTimeAnt5;
            }
            set
            {
                validTimeAnt5 = value;
                NotifyPropertyChanged("ValidTimeAnt5");
            }
        }


    }
}
