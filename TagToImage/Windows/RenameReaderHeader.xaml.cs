/*
 * Dialog that renames a ReaderItem. It opens with the current Header selected for overtyping, and
 * on Apply writes the trimmed text back only if it passes a length check and a character
 * whitelist.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for RenameReaderHeader.xaml
    /// </summary>
    public partial class RenameReaderHeader : Window
    {
        ReaderItem rtvi;

        public RenameReaderHeader(ReaderItem rtvi)
        {
            InitializeComponent();
            this.rtvi = rtvi;
            this.Loaded += new RoutedEventHandler(RenameReaderHeader_Loaded);
        }

        void RenameReaderHeader_Loaded(object sender, RoutedEventArgs e)
        {
            this.NewHeader.Text = this.rtvi.Header;
            this.NewHeader.Focus();
            this.NewHeader.SelectAll();
        }

        /// <summary>
        /// Empty text, or text over 50 chars after trimming, does nothing: no message appears and
        /// the window stays open. The regex accepts letters, digits, some accented letters, space
        /// and the listed punctuation, so for example a tab is refused.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            string newHeader = NewHeader.Text.Trim();
            if ((newHeader.Length > 0) && (newHeader.Length <= 50))
            {
                string regexString = "^[a-zA-Z0-9üöäÜÖÄßéáèàêâîÈÀÉÁÊÂÎ\"°´`^!§$%&/()\\\\=?{[\\]}+*~'\\#<>|;,:._@€ -]{1,50}$";
                Regex parser = new Regex(regexString);
                Match match = parser.Match(newHeader);
                // Header changes only on a match; a failed match keeps the dialog open for another
                // try.
                if (match.Success)
                {
                    rtvi.Header = newHeader;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("The specified name contains invalid characters.", "Input validation error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
