/*
 * Holds the layout of a tag tray for binding: a 12 by 8 grid, margins, spacings, an image with its
 * size and an LED border thickness. Most setters round doubles to two decimals, store the value,
 * copy it into Settings.Default and raise PropertyChanged. Image width and height are linked:
 * while KeepAspectRatio is on, setting one recomputes the other from the ratio captured when the
 * flag was turned on or when SetImageSizeTo ran. The constructor builds TrayMapping, which inverts
 * the static TrayAntPos table so that an antenna position can be looked up as a grid index.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using TagToImage.Properties;

namespace TagToImage
{
    /// <summary>
    /// This class represents a configuration of a tray of tags.
    /// </summary>
    public class TrayConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Defines the width of a tray
        /// </summary>
        private int width;

        /// <summary>
        /// Both image sizes start at 1, so the first ratio that KeepAspectRatio computes is 1
        /// rather than a division by zero.
        /// </summary>
        private double imageHeight = 1;

        private double imageWidth = 1;

        public int Width
        {
            get
            {
                return width;
            }
            private set
            {
                // Zero or negative values are clamped to 1, so the tray always has at least one
                // column.
                width = value <= 0 ? 1 : value;
                NotifyPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Defines the height of a tray
        /// </summary>
        private int height;

        public int Height
        {
            get
            {
                return height;
            }
            private set
            {
                // Same clamp, so the tray always has at least one row.
                height = value <= 0 ? 1 : value;
                NotifyPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Defines the margin to the bottom border of a tray
        /// </summary>
        private double verticalMargin;

        public double VerticalMargin
        {
            get
            {
                return verticalMargin;
            }
            set
            {
                // Rounding happens before storing and persisting, so the field, the setting and
                // the bound UI hold the same value; for example, 3.14159 becomes 3.14.
                value = Math.Round(value, 2);
                verticalMargin = value;
                Settings.Default.TrayVerticalMargin = value;
                NotifyPropertyChanged("VerticalMargin");
            }
        }

        /// <summary>
        /// Defines the margin to the left border of a tray
        /// </summary>
        private double horizontalMargin;

        public double HorizontalMargin
        {
            get
            {
                return horizontalMargin;
            }
            set
            {
                value = Math.Round(value, 2);
                horizontalMargin = value;
                Settings.Default.TrayHorizontalMargin = value;
                NotifyPropertyChanged("HorizontalMargin");
            }
        }

        /// <summary>
        /// Defines the spacing between two rows of tags
        /// </summary>
        private double verticalSpacing;

        public double VerticalSpacing
        {
            get
            {
                return verticalSpacing;
            }
            set
            {
                value = Math.Round(value, 2);
                verticalSpacing = value;
                Settings.Default.TrayVerticalSpacing = value;
                NotifyPropertyChanged("VerticalSpacing");
            }
        }


        /// <summary>
        /// Defines the spacing between two columns of tags
        /// </summary>
        private double horizontalSpacing;

        public double HorizontalSpacing
        {
            get
            {
                return horizontalSpacing;
            }
            set
            {
                value = Math.Round(value, 2);
                horizontalSpacing = value;
                Settings.Default.TrayHorizontalSpacing = value;
                NotifyPropertyChanged("HorizontalSpacing");
            }
        }

	    private string imageUri; 

        public string ImageUri
        {
            get
            {
                return imageUri;
            }
            set
            {
                // The URI is stored and persisted as given, with no check that it names a readable
                // image.
                imageUri = value;
                Settings.Default.TrayImage = value;
                NotifyPropertyChanged("ImageUri");
            }
        }

        private double imageVerticalMargin;

        public double ImageVerticalMargin
        {
            get
            {
                return imageVerticalMargin;
            }
            set
            {
                // Rounded to two decimals, like the tray margins, before it is stored and
                // persisted.
                value = Math.Round(value, 2);
                imageVerticalMargin = value;
                Settings.Default.TrayImageVerticalMargin = value;
                NotifyPropertyChanged("ImageVerticalMargin");
            }
        }

        private double imageHorizontalMargin;

        public double ImageHorizontalMargin
        {
            get
            {
                return imageHorizontalMargin;
            }
            set
            {
                value = Math.Round(value, 2);
                imageHorizontalMargin = value;
                Settings.Default.TrayImageHorizontalMargin = value;
                NotifyPropertyChanged("ImageHorizontalMargin");
            }
        }



        /// <summary>
        /// currentRatio is height divided by width. It is fixed when KeepAspectRatio is turned on
        /// and held at 1 while it is off.
        /// </summary>
        private bool keepAspectRatio;
        private double currentRatio = 1;

        public double ImageHeight
        {
            get
            {
                return imageHeight;
            }
            set
            {
                // Zero or negative heights become 1 before rounding.
                if (value <= 0)
                {
                    value = 1;
                }

                value = Math.Round(value, 2);
                if (KeepAspectRatio)
                {
                    imageHeight = value;
                    // Width follows from height divided by the ratio. For example, with ratio 2
                    // (200 high, 100 wide), setting the height to 300 gives a width of 150.
                    imageWidth = Math.Round(imageHeight * (1 / currentRatio), 2);
                    Settings.Default.TrayImageWidth = imageWidth;
                    NotifyPropertyChanged("ImageWidth");
                }
                else
                {
                    imageHeight = value;
                }
                // The rounded input is persisted here; in the linked case the other side was
                // already persisted above.
                Settings.Default.TrayImageHeight = value;
                NotifyPropertyChanged("ImageHeight");
            }
        }

        public double ImageWidth
        {
            get
            {
                return imageWidth;
            }
            set
            {
                if (value <= 0)
                {
                    value = 1;
                }

                value = Math.Round(value, 2);
                if (KeepAspectRatio)
                {
                    imageWidth = value;
                    // Height follows from width times the ratio. With ratio 2, setting the width
                    // to 50 gives a height of 100.
                    imageHeight = Math.Round(imageWidth * currentRatio, 2);
                    Settings.Default.TrayImageHeight = imageHeight;
                    NotifyPropertyChanged("ImageHeight");
                }
                else
                {
                    imageWidth = value;
                }
                Settings.Default.TrayImageWidth = value;
                NotifyPropertyChanged("ImageWidth");
            }
        }

        public bool KeepAspectRatio
        {
            get
            {
                return keepAspectRatio;
            }
            set
            {
                keepAspectRatio = value;
                if (keepAspectRatio)
                {
                    // The ratio is taken from the sizes at this moment, so later edits made while
                    // the flag stays on keep this proportion.
                    currentRatio = imageHeight / imageWidth;
                }
                else
                {
                    currentRatio = 1;
                }
                NotifyPropertyChanged("KeepAspectRatio");
            }
        }

        /// <summary>
        /// Sets both sizes together without the clamp and rounding of the individual setters. It
        /// refreshes the ratio when the aspect lock is on, so later edits keep the new proportion.
        /// </summary>
        public void SetImageSizeTo(double width, double height)
        {
            imageWidth = width;
            Settings.Default.TrayImageWidth = imageWidth;
            imageHeight = height;
            Settings.Default.TrayImageHeight = imageHeight;
            if (keepAspectRatio)
            {
                currentRatio = imageHeight / imageWidth;
            }
            NotifyPropertyChanged("ImageWidth");
            NotifyPropertyChanged("ImageHeight");
        }


        /// <summary>
        /// Eight rows of twelve entries follow a leading 0, matching the 12 by 8 grid;
        /// ComputeTrayMapping uses each entry plus 1 as an index into TrayMapping.
        /// </summary>
        public static int[] TrayAntPos = {
                                                  0,
                                                  47,44,39,36,31,28,23,20,15,12,7,4,                            
                                                  46,45,38,37,30,29,22,21,14,13,6,5,
                                                  43,40,35,32,27,24,19,16,11,8,3,0, 
                                                  42,41,34,33,26,25,18,17,10,9,2,1, 
		                                          49,50,57,58,65,66,73,74,81,82,89,90,
                                                  48,51,56,59,64,67,72,75,80,83,88,91, 
                                                  53,54,61,62,69,70,77,78,85,86,93,94, 
                                                  52,55,60,63,68,71,76,79,84,87,92,95,
                                                  
        };


        /// <summary>
        /// Maps the ant position (index) to a tag position (value).
        /// The position of the tags of a tray is represented with a zero based counting.
        /// But the position of the tags in form of their TagAntPositions (or AntennaIds) does not start with zero but with 
        /// a different number depending on the chosen tray. So each ant position is mapped 
        /// to a zero based counting position. 
        /// </summary>
        public int[] TrayMapping = new int[97];


        private void ComputeTrayMapping()
        {
            // The loop below never writes slot 0, because every target index is an entry plus 1,
            // so it is set here explicitly.
            TrayMapping[0] = 0;
            for (int i = 0; i < TrayAntPos.Length; i++)
            {
                // Inverts the table: an entry v at index i stores i - 1 in slot v + 1. For
                // example, i = 1 holds 47, so TrayMapping[48] = 0. The leading 0 at i = 0 writes
                // -1 into slot 1, and the 0 at i = 36 then overwrites it with 35, since later
                // writes win. The largest entry, 95, lands in slot 96, the last of 97.
                TrayMapping[TrayAntPos[i]+1] = i-1;
            }

        }

        // Defines the ledBorderThickness, so that system font shine through LED (when used as an overlay)
        private double ledBorderThickness = 2;

        public double LEDBorderThickness
        {
            get
            {
                return ledBorderThickness;
            }
            set
            {
                // Negative input is raised to 0 after rounding; for example, -0.5 becomes 0 and
                // 1.234 becomes 1.23.
                value = Math.Max(0, Math.Round(value, 2));
                ledBorderThickness = value;
                Settings.Default.TrayLEDBorderThickness = value;
                NotifyPropertyChanged("LEDBorderThickness");
            }
        }

        public TrayConfig()
        {
            // The private setters fix the grid at 12 columns by 8 rows. Margins, spacings and
            // image values are not read back from Settings here; they keep their field defaults
            // until they are assigned.
            Width = 12;
            Height = 8;
            ComputeTrayMapping();
        }
    }
}
