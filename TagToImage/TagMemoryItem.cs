using System.ComponentModel;
using ReaderManagement;

namespace TagToImage
{
    /// <summary>
    /// Contains information about a single byte.
    /// Bytes have an Element number and a Status.
    /// </summary>
    public class TagMemoryItem : INotifyPropertyChanged {
        #region Private fields

        #region PropertyChanged event

        private PropertyChangedEventHandler _internalPropertyChanged; 

        #endregion

        private byte element;
        
        private MemoryByteStatus status;

        private bool isSearchResult;

        #endregion

        #region Constructor

        public TagMemoryItem(byte element, MemoryByteStatus status)
        {
            // Element must be set before Status. The Element setter resets Status to Default, so
            // the reverse order would lose the status that was passed in.
            Element = element;
            Status = status;
        }

        #endregion

        #region Public events

        // State-update events

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _internalPropertyChanged += value; }
            remove { _internalPropertyChanged -= value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Every setter raises a notification even when the value has not changed.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (this._internalPropertyChanged != null)
            {
                this._internalPropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Public Properties

        public byte Element
        {
            get { return element; }
            set
            {
                element = value;
                // A new byte value makes the old status stale. Callers that know the real status
                // must set it after Element.
                Status = MemoryByteStatus.Default;
                NotifyPropertyChanged("Element");
            }
        }

        public MemoryByteStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                NotifyPropertyChanged("Status");
            }
        }

        public bool IsSearchResult
        {
            get { return isSearchResult; }
            set
            {
                isSearchResult = value;
                NotifyPropertyChanged("IsSearchResult");
            }
        }

        #endregion
    }
}
