/*
 * Holds the grid layout settings (cell counts across and down, plus margins and spacing) as a
 * bindable object that raises PropertyChanged on every assignment. Width and Height are clamped
 * into the range 1 to MAXGRIDDIM, while the four double values are stored exactly as given, with
 * no range check.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TagToImage
{
    public class GridConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Upper bound used by the Width and Height setters when clamping.
        /// </summary>
        public const int MAXGRIDDIM = 50;
        public const int MAXANTPOSXY = 10000;
        private int width;
        private int height;
        private double verticalMargin;
        private double horizontalMargin;
        private double verticalSpacing;
        private double horizontalSpacing;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The defaults go through the property setters, so they are clamped and notified like any
        /// later change. A new grid is 3 by 3, with margins of 50 and spacing of 200.
        /// </summary>
        public GridConfig()
        {
            Width = 3;
            Height = 3;
            HorizontalMargin = 50.0;
            VerticalMargin = 50.0;
            HorizontalSpacing = 200.0;
            VerticalSpacing = 200.0;
        }

        /// <summary>
        /// Fires only when a handler is attached. The name passed must match a property name for
        /// bindings to refresh.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                // Values at or below zero become 1, and values above MAXGRIDDIM become MAXGRIDDIM.
                // So 0 gives 1, 75 gives 50, and 12 stays 12.
                width = ((value <= 0) ? 1 : ((value > MAXGRIDDIM) ? MAXGRIDDIM : value));
                NotifyPropertyChanged("Width");
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                // Same clamping as Width: -3 gives 1, and 51 gives 50.
                height = ((value <= 0) ? 1 : ((value > MAXGRIDDIM) ? MAXGRIDDIM : value));
                NotifyPropertyChanged("Height");
            }
        }

        public double VerticalMargin
        {
            get
            {
                return verticalMargin;
            }
            set
            {
                // Any double is accepted here, including negative values.
                verticalMargin = value;
                NotifyPropertyChanged("VerticalMargin");
            }
        }

        public double HorizontalMargin
        {
            get
            {
                return horizontalMargin;
            }
            set
            {
                horizontalMargin = value;
                NotifyPropertyChanged("HorizontalMargin");
            }
        }

        public double VerticalSpacing
        {
            get
            {
                return verticalSpacing;
            }
            set
            {
                verticalSpacing = value;
                NotifyPropertyChanged("VerticalSpacing");
            }
        }

        public double HorizontalSpacing
        {
            get
            {
                return horizontalSpacing;
            }
            set
            {
                horizontalSpacing = value;
                NotifyPropertyChanged("HorizontalSpacing");
            }
        }

    }
}
