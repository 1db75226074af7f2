/*
 * Holds the display state of one reader antenna for WPF data binding: selection, free-view
 * position, grid position and group, colours and an LED state. Each of these is a property that
 * raises PropertyChanged when set. An antenna starts selected, not displayed and unplaced, with
 * NaN coordinates on both the free view and the grid, and takes its colours from the owning
 * ReaderItem. It listens to that ReaderItem's PropertyChanged, so renaming the reader flags the
 * antenna's grid group. ChangePos and RemoveFromFreeView keep HasPosition in step with the
 * free-view coordinates.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using ReaderManagement;

namespace TagToImage
{
    public class AntennaItem : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. Every setter below calls it on each
        /// assignment, even when the value is unchanged, so the string must match the property name
        /// exactly for bindings to refresh.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="antNbr"></param>
        /// <param name="readerTVI"></param>
        public AntennaItem(int antNbr, ReaderItem readerTVI)
        {
            this.IsSelected = true;
            this.Number = antNbr;
            this.ReaderTVItem = readerTVI;
            this.HasPosition = false;
            this.IsDisplayed = false;
            // NaN means "no position". RemoveFromFreeView restores the same NaN pair, and
            // HasPosition stays false until ChangePos sets real coordinates.
            this.PositionLeft = Double.NaN;
            this.PositionTop = Double.NaN;
            this.IsFocusable = false;
            // Both brushes are the reader's own brush objects, not copies, so the antenna starts
            // in the reader's colours. ForegroundBrush is assigned through its field, so no
            // ForegroundBrush change is raised for it here.
            this.BackgroundBrush = readerTVI.BackgroundBrush;
            this.foregroundBrush = readerTVI.ForegroundBrush;
            this.GridPositionLeft = Double.NaN;
            this.GridPositionTop = Double.NaN;
            this.AntennaGroup = null;
            this.HasPositionOnGrid = false;
            this.IsDisplayedOnGrid = false;
            this.LEDState = -1;
            // readerTVI must not be null: its brushes are read above and its PropertyChanged is
            // subscribed here. The handler reads AntennaGroup on every change the reader raises.
            this.ReaderTVItem.PropertyChanged += new PropertyChangedEventHandler(ReaderTVItem_PropertyChanged);
        }

        /// <summary>
        /// Reacts only when the reader's Header property changes, which is a rename. It then sets
        /// ReaderNameChange on the antenna's grid group, and does nothing while the antenna belongs
        /// to no group.
        /// </summary>
        void ReaderTVItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Header")
            {
                if (this.AntennaGroup != null)
                {
                    this.AntennaGroup.ReaderNameChange = true;                     
                }
            }            
        }
        #endregion

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        private bool isDisplayed;
        public bool IsDisplayed
        {
            get { return isDisplayed; }
            set
            {
                isDisplayed = value;
                NotifyPropertyChanged("IsDisplayed");
            }
        }

        /// <summary>
        /// The antenna number
        /// </summary>
        private int number;
        public int Number
        {
            get { return number; }
            set
            {
                number = value;
                NotifyPropertyChanged("Number");
            }
        }

        private bool hasPosition;
        /// <summary>
        /// Moves the antenna on the free view and marks it placed. PositionLeft, PositionTop and
        /// HasPosition each raise their own change in that order, so a listener on the coordinates
        /// may still see the old HasPosition value.
        /// </summary>
        public void ChangePos(Point newPos)
        {
            this.PositionLeft = newPos.X;
            this.PositionTop = newPos.Y;
            this.HasPosition = true;
        }


        /// <summary>
        /// Change the position of the antenna
        /// </summary>
        /// <param name="positionLeft"></param>
        /// <param name="positionTop"></param>
        public void ChangePos(double positionLeft, double positionTop)
        {
            this.PositionLeft = positionLeft;
            this.PositionTop = positionTop;
            this.HasPosition = true;
        }

        /// <summary>
        /// Undoes ChangePos. It clears HasPosition first, then resets both coordinates to NaN,
        /// which is the same unplaced state the constructor sets.
        /// </summary>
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

        private SolidColorBrush backgroundBrush;
        public SolidColorBrush BackgroundBrush
        {
            get { return backgroundBrush; }
            set 
            {
                this.backgroundBrush = value;
                NotifyPropertyChanged("BackgroundBrush");
            }
        }

        private SolidColorBrush foregroundBrush;
        public SolidColorBrush ForegroundBrush
        {
            get { return foregroundBrush; }
            set
            {
                this.foregroundBrush = value;
                NotifyPropertyChanged("ForegroundBrush");
            }
            
        } 

        #region TREE relation to the TVI's
        /// <summary>
        /// Owning reader. This is an auto-property, so replacing it raises no change and leaves the
        /// constructor's Header subscription on the first reader.
        /// </summary>
        public ReaderItem ReaderTVItem
        {
            get;
            set;
        }
        #endregion
        #region ANTENNA GRID POSITIONING
        private bool hasPositionOnGrid;
        public bool HasPositionOnGrid
        {
            get { return this.hasPositionOnGrid; }
            set
            {
                this.hasPositionOnGrid = value;
                NotifyPropertyChanged("HasPositionOnGrid");
            }
        }
        private double gridPositionLeft;
        public double GridPositionLeft
        {
            get { return this.gridPositionLeft; }
            set
            {
                this.gridPositionLeft = value;
                NotifyPropertyChanged("GridPositionLeft");
            }
        }
        private double gridPositionTop;
        public double GridPositionTop
        {
            get { return this.gridPositionTop; }
            set
            {
                this.gridPositionTop = value;
                NotifyPropertyChanged("GridPositionTop");
            }
        }
        private GridAntennaGroup antennaGroup;
        /// <summary>
        /// Null while the antenna is in no grid group. The Header handler checks for null before
        /// flagging a rename.
        /// </summary>
        public GridAntennaGroup AntennaGroup
        {
            get { return this.antennaGroup; }
            set { this.antennaGroup = value; NotifyPropertyChanged("AntennaGroup"); }
        }
        private bool isDisplayedOnGrid;
        public bool IsDisplayedOnGrid
        {
            get { return isDisplayedOnGrid; }
            set
            {
                this.isDisplayedOnGrid = value;
                NotifyPropertyChanged("IsDisplayedOnGrid");
            }
        }
        private short ledState;

        /// <summary>
        /// Starts at -1 from the constructor and raises LEDState on every set.
        /// </summary>
        public short LEDState
        {
            get { return ledState; }
            set { ledState = value; NotifyPropertyChanged("LEDState"); }
        }
        #endregion
    }
}
