/*
 * Holds the bindable state of one antenna group in a grid: its row and column, the AntennaItems it
 * contains, a focusable flag, a GridConfig and a reader-name-change flag. Every setter stores its
 * value and raises PropertyChanged with the property name so bound views refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TagToImage
{
    public class GridAntennaGroup : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Row and column are set once by the constructor; their setters are private, so a group
        /// cannot move afterwards.
        /// </summary>
        private int horizontalPosition;
        private int verticalPosition;
        private ObservableCollection<AntennaItem> antennas;
        private bool isFocusable;
        /// <summary>
        /// The GridConfig is passed in rather than created, so groups built from the same instance
        /// share it.
        /// </summary>
        private GridConfig gridConfiguration;
        /// <summary>
        /// Starts true; only the public setter changes it.
        /// </summary>
        private bool readerNameChange = true;

        public GridAntennaGroup(int verticalPosition, int horizontalPosition, GridConfig gridConfiguration)
        {
            this.VerticalPosition = verticalPosition;
            this.HorizontalPosition = horizontalPosition;
            // A new group starts with an empty antenna list and is not focusable.
            this.Antennas = new ObservableCollection<AntennaItem>();
            this.IsFocusable = false;
            this.GridConfiguration = gridConfiguration;
        }

        public int HorizontalPosition
        {
            get { return this.horizontalPosition; }
            private set
            {
                this.horizontalPosition = value;
                this.NotifyPropertyChanged("HorizontalPosition");
            }
        }

        public int VerticalPosition
        {
            get { return this.verticalPosition; }
            private set
            {
                this.verticalPosition = value;
                this.NotifyPropertyChanged("VerticalPosition");
            }
        }

        public ObservableCollection<AntennaItem> Antennas
        {
            get { return this.antennas; }
            set
            {
                this.antennas = value;
                this.NotifyPropertyChanged("Antennas");
            }
        }

        public bool IsFocusable
        {
            get { return this.isFocusable; }
            set
            {
                this.isFocusable = value;
                this.NotifyPropertyChanged("IsFocusable");
            }
        }

        public GridConfig GridConfiguration
        {
            get { return this.gridConfiguration; }
            set
            {
                this.gridConfiguration = value;
                this.NotifyPropertyChanged("GridConfiguration");
            }
        }

        public bool ReaderNameChange
        {
            get { return this.readerNameChange; }
            set
            {
                this.readerNameChange = value;
                this.NotifyPropertyChanged("ReaderNameChange");
            }
        }
    }
}
