/*
 * Holds what the app keeps for one tag: its UID, the image shown for it, and whether that pairing
 * is saved. Each setter raises PropertyChanged with the property's name on every assignment, even
 * when the value is the same, so bound views refresh. CompareTo orders tags by UID.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace TagToImage
{
    public class TagConfig : INotifyPropertyChanged, IComparable
    {
        private string imageUri;
        public string ImageUri
        {
            get
            {
                return imageUri;
            }
            set
            {
                imageUri = value;
                NotifyPropertyChanged("ImageUri");
            }
        }

        private string uid;
        public string Uid
        {
            get
            {
                return uid;
            }
            set
            {
                uid = value;
                NotifyPropertyChanged("Uid");
            }
        }

        private bool isSaved;
        public bool IsSaved
        {
            get
            {
                return isSaved;
            }
            set
            {
                isSaved = value;
                NotifyPropertyChanged("IsSaved");
            }
        }
        public TagConfig(string uid, String imageUri, bool isSaved)
        {
            this.Uid = uid;
            // A null image path is stored as the empty string, so a new tag with no image holds
            // "", just as Reset leaves it.
            this.ImageUri = imageUri ?? "";
            this.IsSaved = isSaved;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Removes all unsaved information about the Tag
        /// </summary>
        public void Reset()
        {
            // The UID is kept; only the saved flag and the image are cleared, and each raises its
            // own PropertyChanged.
            IsSaved = false;
            ImageUri = "";
        }

        public int CompareTo(object obj)
        {
            // Anything that is not a TagConfig, null included, throws ArgumentException, so
            // sorting a list that holds other objects throws.
            TagConfig tagConf = obj as TagConfig;
            if (tagConf == null)
            {
                throw new ArgumentException();
            }
            else
            {
                // Uses string.CompareTo, a culture-sensitive comparison of the two UIDs.
                return Uid.CompareTo(tagConf.Uid);
            }
        }
    }
}
