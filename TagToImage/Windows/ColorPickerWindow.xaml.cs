/*
 * Lets the user edit a ReaderItem's background and foreground RGB colors with two sets of sliders.
 * When the window loads, the sliders are seeded from the item's current brushes. Each slider
 * change repaints a preview Border. Only Apply writes the slider values back into the item's
 * brushes, and Cancel closes the window without writing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for ColorPickerWindow.xaml
    /// </summary>
    public partial class ColorPickerWindow : Window
    {
        /// <summary>
        /// The item whose BackgroundBrush and ForegroundBrush are read on load and changed on
        /// Apply.
        /// </summary>
        private ReaderItem rtvi;

        public ColorPickerWindow(ReaderItem rtvi)
        {
            InitializeComponent();

            this.rtvi = rtvi;

            this.Loaded += new RoutedEventHandler(ColorPickerWindow_Loaded);
        }

        private void ColorPickerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Set the background slider values to match the ant background color
            AntBackgroundRedSlider.Value = rtvi.BackgroundBrush.Color.R;
            AntBackgroundGreenSlider.Value = rtvi.BackgroundBrush.Color.G;
            AntBackgroundBlueSlider.Value = rtvi.BackgroundBrush.Color.B;
            // A slider raises ValueChanged only when its value actually changes, so the preview is
            // painted here explicitly for channels that already matched the slider's value.
            UpdatePreviewColor(AntBackgroundPreviewColor, (byte)AntBackgroundRedSlider.Value, (byte)AntBackgroundGreenSlider.Value, (byte)AntBackgroundBlueSlider.Value);

            // Set the foreground slider values to match the ant foreground color
            AntForegroundRedSlider.Value = rtvi.ForegroundBrush.Color.R;
            AntForegroundGreenSlider.Value = rtvi.ForegroundBrush.Color.G;
            AntForegroundBlueSlider.Value = rtvi.ForegroundBrush.Color.B;
            UpdatePreviewColor(AntForegroundPreviewColor, (byte)AntForegroundRedSlider.Value, (byte)AntForegroundGreenSlider.Value, (byte)AntForegroundBlueSlider.Value);
        }

        private void AntBackgroundSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdatePreviewColor(AntBackgroundPreviewColor, (byte)AntBackgroundRedSlider.Value, (byte)AntBackgroundGreenSlider.Value, (byte)AntBackgroundBlueSlider.Value);
        }

        private void AntForegroundSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdatePreviewColor(AntForegroundPreviewColor, (byte)AntForegroundRedSlider.Value, (byte)AntForegroundGreenSlider.Value, (byte)AntForegroundBlueSlider.Value);
        }

        /// <summary>
        /// Slider values are doubles, and callers cast them to byte, which drops the fraction:
        /// 200.7 becomes 200.
        /// </summary>
        private void UpdatePreviewColor(Border border, byte red, byte green, byte blue)
        {
            border.Background = new SolidColorBrush(Color.FromRgb(red, green, blue));
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Sets the Color of the existing brush objects instead of assigning new brushes, so
            // every element sharing these brush instances sees the new colors; the window stays
            // open afterwards.
            rtvi.BackgroundBrush.Color = Color.FromRgb((byte)AntBackgroundRedSlider.Value, (byte)AntBackgroundGreenSlider.Value, (byte)AntBackgroundBlueSlider.Value);
            rtvi.ForegroundBrush.Color = Color.FromRgb((byte)AntForegroundRedSlider.Value, (byte)AntForegroundGreenSlider.Value, (byte)AntForegroundBlueSlider.Value);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Changes from earlier Apply clicks stay in place; only slider changes that were not
            // yet applied are discarded.
            this.Close();
        }
    }
}
