/*
 * Holds the tags that share one position on a grid image, together with that position, a focusable
 * flag and the grid configuration in use. Every property setter stores its value and then raises
 * PropertyChanged with the property's name, so bound views follow any replaced value. Items added
 * to or removed from Tags are reported by the ObservableCollection itself, not by this class. The
 * two positions can only be set through the constructor.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ReaderManagement;

namespace TagToImage
{
    /// <summary>
    /// Represents group of tags that are on a same position of a grid-image.
    /// </summary>
    public class GridTagGroup : INotifyPropertyChanged
    {
        #region Private fields

        /// <summary>
        /// This holds the subscribers of PropertyChanged, which the custom add and remove accessors
        /// below maintain.
        /// </summary>
        private PropertyChangedEventHandler _internalPropertyChanged;

        private double horizontalPosition;
        private double verticalPosition;

        private ObservableCollection<TagItem> tags;

        private bool isFocusable;

        private GridConfig gridConfiguration;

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

        private void NotifyPropertyChanged(string info)
        {
            // When there are no subscribers the handler is null and no event is raised.
            this._internalPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion

        #region Public Properties

        public double HorizontalPosition
        {
            get { return horizontalPosition; }
            // Because the setter is private, the position stays fixed for the life of the group
            // once the constructor has set it.
            private set
            {
                horizontalPosition = value;
                NotifyPropertyChanged("HorizontalPosition");
            }
        }

        public double VerticalPosition
        {
            get { return verticalPosition; }
            private set
            {
                verticalPosition = value;
                NotifyPropertyChanged("VerticalPosition");
            }
        }

        public ObservableCollection<TagItem> Tags
        {
            get { return tags; }
            // Assigning a new collection raises only a "Tags" change; the old collection object is
            // simply dropped by this class.
            set
            {
                tags = value;
                NotifyPropertyChanged("Tags");
            }
        }

        public bool IsFocusable
        {
            get { return isFocusable; }
            set
            {
                isFocusable = value;
                NotifyPropertyChanged("IsFocusable");
            }
        }

        public GridConfig GridConfiguration
        {
            get { return gridConfiguration; }
            set
            {
                gridConfiguration = value;
                NotifyPropertyChanged("GridConfiguration");
            }
        }

        #endregion

        /// <summary>
        /// The vertical position comes first in the parameter list, which is the reverse of the
        /// order the properties are declared in.
        /// </summary>
        public GridTagGroup(double verticalPosition, double horizontalPosition, GridConfig gridConfiguration)
        {
            VerticalPosition = verticalPosition;
            HorizontalPosition = horizontalPosition;
            // A new group starts out not focusable and with an empty tag list; callers switch
            // these on or fill them afterwards.
            IsFocusable = false;
            Tags = new ObservableCollection<TagItem>();
            GridConfiguration = gridConfiguration;
        }
    }
}
