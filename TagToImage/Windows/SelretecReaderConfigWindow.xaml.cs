/*
 * Config window for a SelretecReaderItem that reads and writes the RF power and output-channel
 * registers and keeps a capped, timestamped log of the reader's replies. Button clicks send
 * requests to the reader. The answers come back through reader events that this window subscribes
 * to while open, and those handlers update the combo boxes and the log. A power level v from 2 to
 * 12 maps to PowerCB index v − 2, and an output-channel count from 0 to 8 maps to the same
 * OutputChannelsCB index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using ReaderManagement;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for SelretecReaderConfigWindow.xaml
    /// </summary>
    public partial class SelretecReaderConfigWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Maximum number of lines kept in LogTextBox; both AddMessageToLog overloads trim the
        /// oldest lines down to this.
        /// </summary>
        int MAXLOGLINECOUNT = 50;

        SelretecReaderItem readerItem;

        public SelretecReaderConfigWindow(SelretecReaderItem readerItem)
        {
            InitializeComponent();
            this.ReaderItem = readerItem;
            // Shows the power already known from register 3 only when it lies in the 2 to 12
            // range; for example, RFPower 7 selects index 5. Otherwise PowerCB is left unchanged.
            if (this.ReaderItem.CFG03Known && this.ReaderItem.RFPower >= 2 && this.ReaderItem.RFPower <= 12)
            {
                this.PowerCB.SelectedIndex = this.ReaderItem.RFPower - 2;
            }
            // These reader events are removed again in SelretecReaderConfigWindow_Closed, so the
            // reader stops calling into a closed window.
            this.ReaderItem.Reader.setConfigRegisterAnswer += new CFGRegEventHandler(Reader_setConfigRegisterAnswer);
            this.ReaderItem.Reader.getConfigRegisterAnswer += new CFGRegEventHandler(Reader_getConfigRegisterAnswer);

            this.ReaderItem.Reader.resetRFControllerOK += new EventHandler(Reader_resetRFControllerOK);
            this.ReaderItem.Reader.resetRFControllerError += new EventHandler(Reader_resetRFControllerError);

            this.Closed += new EventHandler(SelretecReaderConfigWindow_Closed);
        }

        void Reader_resetRFControllerOK(object sender, EventArgs e)
        {
            AddMessageToLog("RF controller reset OK");
        }

        void Reader_resetRFControllerError(object sender, EventArgs e)
        {
            AddMessageToLog("RF controller reset ERROR");
        }

        void SelretecReaderConfigWindow_Closed(object sender, EventArgs e)
        {
            // Removing with new delegate instances works because delegates compare equal when they
            // wrap the same method on the same object.
            this.ReaderItem.Reader.setConfigRegisterAnswer -= new CFGRegEventHandler(Reader_setConfigRegisterAnswer);
            this.ReaderItem.Reader.getConfigRegisterAnswer -= new CFGRegEventHandler(Reader_getConfigRegisterAnswer);
            this.ReaderItem.Reader.resetRFControllerOK -= new EventHandler(Reader_resetRFControllerOK);
            this.ReaderItem.Reader.resetRFControllerError -= new EventHandler(Reader_resetRFControllerError);
        }

        /// <summary>
        /// Answers for registers 3 and 15 are decoded only when Content holds exactly 14 bytes.
        /// Otherwise, and for every other register, a plain "Read OK" is logged. Out-of-range
        /// values are still logged but leave the combo box as it is.
        /// </summary>
        void Reader_getConfigRegisterAnswer(object sender, CFGRegEventArgs e)
        {
            if (e.Success)
            {
                switch (e.RegNbr)
                {
                    case 3:
                        if ((e.Content == null) || (e.Content.Length != 14))
                        {
                            AddMessageToLog(e.RegNbr.ToString(), "Read OK");
                        }
                        else
                        {
                            // Byte 2 of register 3 holds the power level; for example, 12 selects
                            // index 10.
                            if ((e.Content[2] >= 2) && (e.Content[2] <= 12))
                            {
                                this.PowerCB.SelectedIndex = e.Content[2] - 2;
                            }
                            AddMessageToLog(e.RegNbr.ToString(), "Read OK : [Power=" + e.Content[2].ToString() + "]");
                        }
                        break;
                    case 15:
                        if ((e.Content == null) || (e.Content.Length != 14))
                        {
                            AddMessageToLog(e.RegNbr.ToString(), "Read OK");
                        }
                        else
                        {
                            // Byte 1 of register 15 holds the output-channel count, which is used
                            // directly as the index.
                            if ((e.Content[1] >= 0) && (e.Content[1] <= 8))
                            {
                                this.OutputChannelsCB.SelectedIndex = e.Content[1];
                            }
                            AddMessageToLog(e.RegNbr.ToString(), "Read OK : [Output Channels=" + e.Content[1].ToString() + "]");
                        }
                        break;

                    default:
                        AddMessageToLog(e.RegNbr.ToString(), "Read OK");
                        break;
                }
            }
            else
            {
                AddMessageToLog(e.RegNbr.ToString(), "Read ERROR");
            }
        }

        void Reader_setConfigRegisterAnswer(object sender, CFGRegEventArgs e)
        {
            if (e.Success)
            {
                AddMessageToLog(e.RegNbr.ToString(), "Write OK");
            }
            else
            {
                AddMessageToLog(e.RegNbr.ToString(), "Write ERROR");
            }
        }

        /// <summary>
        /// Appends one line stamped with the current culture's long time pattern, then scrolls to
        /// it. It then drops lines from the front until LineCount is at most MAXLOGLINECOUNT; for
        /// example, adding a 51st line removes the oldest one.
        /// </summary>
        public void AddMessageToLog(string message)
        {
            if (LogTextBox.Text.Length != 0)
            {
                LogTextBox.Text += "\n";
            }
            LogTextBox.Text += "[" + string.Format("{0:T}", DateTime.Now) + "] " + message;
            LogTextBox.ScrollToEnd();
            while (LogTextBox.LineCount > MAXLOGLINECOUNT)
            {
                LogTextBox.Text = LogTextBox.Text.Substring(LogTextBox.Text.IndexOf("\n") + 1);
            }
        }

        public void AddMessageToLog(string registerNbr, string message)
        {
            if (LogTextBox.Text.Length != 0)
            {
                LogTextBox.Text += "\n";
            }
            // Register numbers below 10 get a leading zero, so "3" logs as CFG03 and "15" as
            // CFG15. registerNbr must parse as an integer, or Convert.ToInt32 throws.
            LogTextBox.Text += "[" + string.Format("{0:T}", DateTime.Now) + "] CFG" + (Convert.ToInt32(registerNbr) < 10 ? "0" : "") + registerNbr + " > " + message;
            LogTextBox.ScrollToEnd();
            while (LogTextBox.LineCount > MAXLOGLINECOUNT)
            {
                LogTextBox.Text = LogTextBox.Text.Substring(LogTextBox.Text.IndexOf("\n") + 1);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public SelretecReaderItem ReaderItem
        {
            get { return readerItem; }
            set { readerItem = value; NotifyPropertyChanged("ReaderItem"); }
        }

        private void ReadPowerBt_Click(object sender, RoutedEventArgs e)
        {
            // Only sends the request; the result arrives in Reader_getConfigRegisterAnswer, which
            // then sets PowerCB.
            ReaderItem.Reader.ReadConfigRegister(0x03);
        }

        private void WritePowerBt_Click(object sender, RoutedEventArgs e)
        {
            if (this.PowerCB.SelectedItem != null)
            {
                // The level sent is the selected item's Tag parsed as an integer, not the combo
                // index. Nothing is sent when no item is selected.
                ReaderItem.Reader.SetPowerLevel(Convert.ToInt32((this.PowerCB.SelectedItem as ComboBoxItem).Tag.ToString()));
            }
        }

        private void ReadOutputChannelsBt_Click(object sender, RoutedEventArgs e)
        {
            // As with power, the answer arrives in Reader_getConfigRegisterAnswer, which sets
            // OutputChannelsCB.
            ReaderItem.Reader.ReadConfigRegister(0x0F);
        }

        private void WriteOutputChannelsBt_Click(object sender, RoutedEventArgs e)
        {
            if (this.OutputChannelsCB.SelectedItem != null)
            {
                // The channel count sent is the selected item's Tag parsed as an integer, not the
                // combo index.
                ReaderItem.Reader.SetOutputChannels(Convert.ToInt32((this.OutputChannelsCB.SelectedItem as ComboBoxItem).Tag.ToString()));
            }
        }
    }
}
