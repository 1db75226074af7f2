/*
 * Lets the user send a text to an RfidReader through Reflect and shows the outcome. The send
 * button resets a status LED to grey, clears the previous answer and passes the text with two
 * speed codes chosen by radio buttons. The reader's reflectSuccessful and reflectFailed events
 * then colour the LED green or red and fill in the answer, retry count or error text. The handlers
 * are attached in the constructor and detached when the window closes.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using ReaderManagement;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for ReflectWindow.xaml
    /// </summary>
    public partial class ReflectWindow : Window
    {
        RfidReader reader;

        public ReflectWindow(RfidReader reader)
        {
            InitializeComponent();
            this.reader = reader;
            this.reader.reflectSuccessful += new ReflectEventHandler(reader_reflectSuccessful);
            this.reader.reflectFailed += new ReflectEventHandler(reader_reflectFailed);
            // Detaching on Closed stops the reader from calling the handlers of a closed window
            // and from keeping it referenced.
            this.Closed += (s, e) =>
            {
                this.reader.reflectSuccessful -= reader_reflectSuccessful;
                this.reader.reflectFailed -= reader_reflectFailed;
            };
        }

        void reader_reflectSuccessful(object sender, ReflectEventArgs e)
        {
            // Updates are skipped unless the window is loaded, so answers that arrive before the
            // controls are shown change nothing.
            if (IsLoaded)
            {
                StatusLED.Fill = System.Windows.Media.Brushes.LightGreen;
                StatusLED.Stroke = System.Windows.Media.Brushes.Green;
                ErrorMessageBox.Visibility = System.Windows.Visibility.Hidden;
                ReceivedTextBox.Content = e.Answer;
                RetriesTextBlock.Content = e.Retries.ToString();
            }
        }

        void reader_reflectFailed(object sender, ReflectEventArgs e)
        {
            if (IsLoaded)
            {
                StatusLED.Fill = System.Windows.Media.Brushes.LightPink;
                StatusLED.Stroke = System.Windows.Media.Brushes.Red;
                ReceivedTextBox.Content = "";
                RetriesTextBlock.Content = "";
                // An empty answer hides the error box; any other text is shown as the error
                // message.
                if (e.Answer != "")
                {
                    ErrorMessageBox.Text = e.Answer;
                    ErrorMessageBox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    ErrorMessageBox.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void SendMessageButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsLoaded)
            {
                StatusLED.Fill = System.Windows.Media.Brushes.LightGray;
                StatusLED.Stroke = System.Windows.Media.Brushes.DarkGray;
                ReceivedTextBox.Content = "";
                RetriesTextBlock.Content = "";
                ErrorMessageBox.Visibility = System.Windows.Visibility.Hidden;
                // The LED stays grey until one of the reflect events arrives.
                reader.Reflect(ToSendTextBox.Text, GetPCDtoPICCSpeed(), GetPICCtoPCDSpeed());
            }
        }

        /// <summary>
        /// Returns the code of the first checked option, 0 to 4. If none is checked, it falls back
        /// to 0, the same code as the first option.
        /// </summary>
        private short GetPCDtoPICCSpeed()
        {
            if (PCDtoPICC0.IsChecked == true)
            {
                return 0;
            }
            else if (PCDtoPICC1.IsChecked == true)
            {
                return 1;
            }
            else if (PCDtoPICC2.IsChecked == true)
            {
                return 2;
            }
            else if (PCDtoPICC3.IsChecked == true)
            {
                return 3;
            }
            else if (PCDtoPICC4.IsChecked == true)
            {
                return 4;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Follows the same pattern with codes 0, 1, 2, 4, 17, 33 and 49, which are passed to
        /// Reflect as they are; no checked option gives 0.
        /// </summary>
        private short GetPICCtoPCDSpeed()
        {
            if (PICCtoPCD0.IsChecked == true)
            {
                return 0;
            }
            else if (PICCtoPCD1.IsChecked == true)
            {
                return 1;
            }
            else if (PICCtoPCD2.IsChecked == true)
            {
                return 2;
            }
            else if (PICCtoPCD4.IsChecked == true)
            {
                return 4;
            }
            else if (PICCtoPCD17.IsChecked == true)
            {
                return 17;
            }
            else if (PICCtoPCD33.IsChecked == true)
            {
                return 33;
            }
            else if (PICCtoPCD49.IsChecked == true)
            {
                return 49;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Closing also runs the Closed handler, which detaches the reader events.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


    }
}
