/*
 * Shows firmware update progress for one reader. The progress bar and the label bind to the
 * ReaderItem, and the window closes itself when the reader reports either success or failure. The
 * converter formats two integer values into the label text.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for FWUpdateProgressWindow.xaml
    /// </summary>
    public partial class FWUpdateProgressWindow : Window
    {
        public FWUpdateProgressWindow(ReaderItem reader)
        {
            // With a null reader the constructor returns before InitializeComponent, so the window
            // gets neither content nor event subscriptions.
            if (reader == null)
                return;
           
            InitializeComponent();
            this.Title = reader.Reader.PortName + " : firmware update";
            MyProgressBar.DataContext = reader;
            ProgressLabel.DataContext = reader;
            reader.Reader.updateFailed += new EventHandler(reader_updateFailed);
            reader.Reader.updateSuccessful += new EventHandler(reader_updateSuccessful);
            // Unsubscribing when the window closes stops the reader's events from holding on to a
            // closed window.
            this.Closed += (s, e) =>
            {
                reader.Reader.updateFailed -= reader_updateFailed;
                reader.Reader.updateSuccessful -= reader_updateSuccessful;
            };
        }

        void reader_updateSuccessful(object sender, EventArgs e)
        {
            this.Close();
        }

        void reader_updateFailed(object sender, EventArgs e)
        {
            this.Close();
        }
    }

    

    public class FWUpdateProgressLabelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both values must be boxed ints. For example, 3 and 10 give "3/10"; any missing or
            // non-integer value gives "0/0".
            if (values[0] is int && values[1] is int)
            {
                return ((int)values[0]).ToString() + "/" + ((int)values[1]).ToString();
            }
            else
            {
                return "0/0";
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Works one way only; turning the label text back into values is not supported.
            throw new NotSupportedException();
        }
    }
}
