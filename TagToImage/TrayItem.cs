/*
 * Represents one slot of a tray at a fixed row and column. The slot can link to a tag and,
 * separately, to an antenna, and can carry optional comparison results in TrayInf. Links change
 * only through SetTag, RemoveTag, SetAntenna and RemoveAntenna, because the link properties have
 * private setters. Each change raises PropertyChanged so bound views refresh. SetTag also gives
 * the tag a back-reference through its TrayPosition, which RemoveTag clears, while the antenna
 * link is one-way. Position folds the row and column into a single number.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace TagToImage
{
    public class TrayItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept in step with Tag by SetTag and RemoveTag. RemoveTag tests this flag, not Tag for
        /// null, to decide whether there is anything to unlink.
        /// </summary>
        private bool hasLinkedTag;
        public bool HasLinkedTag {
            get
            {
                return hasLinkedTag;
            }
            private set
            {
                this.hasLinkedTag = value;
                NotifyPropertyChanged("HasLinkedTag");
            }
        }

        private TagItem tag;
        public TagItem Tag
        {
            get
            {
                return tag;
            }
            private set
            {
                this.tag = value;
                NotifyPropertyChanged("Tag");
            }
        }

        private bool hasLinkedAntenna;
        public bool HasLinkedAntenna
        {
            get
            {
                return hasLinkedAntenna;
            }
            private set
            {
                hasLinkedAntenna = value;
                NotifyPropertyChanged("HasLinkedAntenna");
            }
        }

        private AntennaItem antenna;
        public AntennaItem Antenna
        {
            get
            {
                return antenna;
            }
            private set
            {
                this.antenna = value;
                NotifyPropertyChanged("Antenna");
            }
        }

        private TrayConfig trayConfiguration;

        public TrayConfig TrayConfiguration
        {
            get
            {
                return trayConfiguration;
            }

            set
            {
                trayConfiguration = value;
                NotifyPropertyChanged("TrayConfiguration");
            }
        }

        private double horizontalPosition;

        public double HorizontalPosition
        {
            get
            {
                return horizontalPosition;
            }

            private set
            {
                horizontalPosition = value;
                NotifyPropertyChanged("HorizontalPosition");
            }
        }
        private double verticalPosition;

        public double VerticalPosition
        {
            get
            {
                return verticalPosition;
            }

            private set
            {
                verticalPosition = value;
                NotifyPropertyChanged("VerticalPosition");
            }
        }

        /// <summary>
        /// Row-major index that assumes 12 columns per row. For example, vertical 2 and horizontal
        /// 3 give 3 + 2 * 12 = 27.
        /// </summary>
        public double Position
        {
            get
            {
                return HorizontalPosition + VerticalPosition * 12;
            }
        }

        /// <summary>
        /// Note the argument order: the row comes before the column. HasLinkedAntenna keeps its
        /// default of false.
        /// </summary>
        public TrayItem(int verticalPosition, int horizontalPosition, TrayConfig trayConfiguration)
        {
            this.TrayConfiguration = trayConfiguration;
            this.VerticalPosition = verticalPosition;
            this.HorizontalPosition = horizontalPosition;
            HasLinkedTag = false;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one listener is attached.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Removes the comparison results from this tray
        /// and notifies all property listeners
        /// </summary>
        public void RemoveSearchStatus()
        {
            // Assigning through the property already raises the TrayInf notification for
            // listeners.
            TrayInf = null;
            NotifyPropertyChanged("TrayInf");
        }

        private TrayInfo trayInf;

        public TrayInfo TrayInf
        {
            get
            {
                return trayInf;
            }

            set
            {
                trayInf = value;
                NotifyPropertyChanged("TrayInf");
            }
        }

        public void RemoveTag()
        {
            // Calling this on a slot without a tag does nothing.
            if (!HasLinkedTag) return;
            HasLinkedTag = false;
            // The tag's back-reference is cleared while Tag still points at it, before the link is
            // dropped.
            Tag.TrayPosition = null;
            Tag = null;
            NotifyPropertyChanged("Tag");
        }

        /// <summary>
        /// The tag must not be null, since its TrayPosition is written right away.
        /// </summary>
        public void SetTag(TagItem tag)
        {
            Tag = tag;
            Tag.TrayPosition = this;
            NotifyPropertyChanged("Tag");
            // The flag is set last, so a listener reacting to HasLinkedTag already sees the new
            // Tag.
            HasLinkedTag = true;
        }

        public void RemoveAntenna()
        {
            // Does nothing when no antenna is linked.
            if (!HasLinkedAntenna) return;
            HasLinkedAntenna = false;
            Antenna = null;
            NotifyPropertyChanged("Antenna");
        }

        /// <summary>
        /// Unlike SetTag, nothing is written back onto the antenna.
        /// </summary>
        public void SetAntenna(AntennaItem antenna)
        {
            Antenna = antenna;
            NotifyPropertyChanged("Antenna");
            HasLinkedAntenna = true;
        }
    }
}
