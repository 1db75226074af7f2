/*
 * Lets a user read, edit and write the configuration registers 0x00–0x06 and 0x0A–0x0F of an RFID
 * reader. Each register is shown as a row with a two-digit hex text box and a panel of eight
 * checkboxes, one per bit. Read buttons clear a row and ask the reader for the register, and the
 * value comes back later through the reader's readConfigRegisterSuccessful event, whose handler
 * fills the matching row. Typing in a text box redraws its checkboxes, and ticking checkboxes
 * rebuilds the hex text, so both views of a row stay in step. Write buttons parse the hex text and
 * send it to the reader, with register 0x00 going through a separate WriteConfigRegisterPW call
 * that refuses 0x00 and 0x40.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ReaderManagement;

namespace TagToImage.Windows
{
    public partial class ConfigRegisterWindow : Window
    {
        /// <summary>
        /// Taken from the ReaderItem passed to the constructor. Every read and write in this window
        /// goes through it, and its success event is the only path by which read values reach the
        /// UI.
        /// </summary>
        private RfidReader reader;
        public ConfigRegisterWindow(ReaderItem readerItem)
        {
            InitializeComponent();
            reader = readerItem.Reader;
            reader.readConfigRegisterSuccessful += reader_readConfigRegisterSuccessful;
            // The handler is removed when the window closes. Otherwise the reader's event would
            // still hold a delegate to this window, keeping it reachable and calling the handler
            // to update controls of a closed window.
            this.Closed += (s, e) => reader.readConfigRegisterSuccessful -= reader_readConfigRegisterSuccessful;
        }

        /// <summary>
        /// Routes a read result to its row by register number. Only the thirteen registers that
        /// have rows here are matched, and any other number, such as 0x07–0x09, falls to the
        /// default branch and is ignored. Each case formats the byte as two uppercase hex digits,
        /// so 0x0A becomes "0A" and 0xFF becomes "FF", and then sets the row's checkboxes from the
        /// same byte.
        /// </summary>
        private void reader_readConfigRegisterSuccessful(object sender, ReadRegisterEventArgs e)
        {
            switch (e.Register)
            {
                case 0x00:
                    Register00TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register00ChkBoxPanel, e.Content);
                    break;
                case 0x01:
                    Register01TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register01ChkBoxPanel, e.Content);
                    break;
                case 0x02:
                    Register02TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register02ChkBoxPanel, e.Content);
                    break;
                case 0x03:
                    Register03TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register03ChkBoxPanel, e.Content);
                    break;
                case 0x04:
                    Register04TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register04ChkBoxPanel, e.Content);
                    break;
                case 0x05:
                    Register05TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register05ChkBoxPanel, e.Content);
                    break;
                case 0x06:
                    Register06TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register06ChkBoxPanel, e.Content);
                    break;
                case 0x0A:
                    Register0ATextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0AChkBoxPanel, e.Content);
                    break;
                case 0x0B:
                    Register0BTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0BChkBoxPanel, e.Content);
                    break;
                case 0x0C:
                    Register0CTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0CChkBoxPanel, e.Content);
                    break;
                case 0x0D:
                    Register0DTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0DChkBoxPanel, e.Content);
                    break;
                case 0x0E:
                    Register0ETextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0EChkBoxPanel, e.Content);
                    break;
                case 0x0F:
                    Register0FTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0FChkBoxPanel, e.Content);
                    break;
 
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirrors a byte onto the eight checkboxes of a row, most significant bit first: child 0
        /// shows bit 7 (0x80) and child 7 shows bit 0 (0x01). For 0xA5 (1010 0101), children 0, 2,
        /// 5 and 7 are ticked and the rest are cleared. The panel must hold at least eight
        /// children, and the first eight must be CheckBoxes. Otherwise the cast yields null or the
        /// index is out of range, and the call throws.
        /// </summary>
        private void UpdateBitDisplay(StackPanel chkBxPanel, byte value)
        {
            (chkBxPanel.Children[0] as CheckBox).IsChecked = ((value & 0x80) == 0x80);
            (chkBxPanel.Children[1] as CheckBox).IsChecked = ((value & 0x40) == 0x40);
            (chkBxPanel.Children[2] as CheckBox).IsChecked = ((value & 0x20) == 0x20);
            (chkBxPanel.Children[3] as CheckBox).IsChecked = ((value & 0x10) == 0x10);
            (chkBxPanel.Children[4] as CheckBox).IsChecked = ((value & 0x08) == 0x08);
            (chkBxPanel.Children[5] as CheckBox).IsChecked = ((value & 0x04) == 0x04);
            (chkBxPanel.Children[6] as CheckBox).IsChecked = ((value & 0x02) == 0x02);
            (chkBxPanel.Children[7] as CheckBox).IsChecked = ((value & 0x01) == 0x01);
        }

        /// <summary>
        /// Blanks the row before asking for register 0x00, so it stays empty until the success
        /// event fills it again. A read that never reports success leaves the row blank instead of
        /// showing the earlier value. The other single-register read handlers below follow the same
        /// clear-then-read order.
        /// </summary>
        private void ReadRegister00(object sender, RoutedEventArgs e)
        {
            clear(Register00TextBox, Register00ChkBoxPanel);
            // ReadConfigRegister gives nothing back here. The result, if any, arrives through
            // reader_readConfigRegisterSuccessful.
            reader.ReadConfigRegister(0x00);
        }

        private void ReadRegister01(object sender, RoutedEventArgs e)
        {
            clear(Register01TextBox, Register01ChkBoxPanel);
            reader.ReadConfigRegister(0x01);
        }

        private void ReadRegister02(object sender, RoutedEventArgs e)
        {
            clear(Register02TextBox, Register02ChkBoxPanel);
            reader.ReadConfigRegister(0x02);
        }

        private void ReadRegister03(object sender, RoutedEventArgs e)
        {
            clear(Register03TextBox, Register03ChkBoxPanel);
            reader.ReadConfigRegister(0x03);
        }

        private void ReadRegister04(object sender, RoutedEventArgs e)
        {
            clear(Register04TextBox, Register04ChkBoxPanel);
            reader.ReadConfigRegister(0x04);
        }

        private void ReadRegister05(object sender, RoutedEventArgs e)
        {
            clear(Register05TextBox, Register05ChkBoxPanel);
            reader.ReadConfigRegister(0x05);
        }

        private void ReadRegister06(object sender, RoutedEventArgs e)
        {
            clear(Register06TextBox, Register06ChkBoxPanel);
            reader.ReadConfigRegister(0x06);
        }

        private void ReadRegister0A(object sender, RoutedEventArgs e)
        {
            clear(Register0ATextBox, Register0AChkBoxPanel);
            reader.ReadConfigRegister(0x0A);
        }

        private void ReadRegister0B(object sender, RoutedEventArgs e)
        {
            clear(Register0BTextBox, Register0BChkBoxPanel);
            reader.ReadConfigRegister(0x0B);
        }

        private void ReadRegister0C(object sender, RoutedEventArgs e)
        {
            clear(Register0CTextBox, Register0CChkBoxPanel);
            reader.ReadConfigRegister(0x0C);
        }

        private void ReadRegister0D(object sender, RoutedEventArgs e)
        {
            clear(Register0DTextBox, Register0DChkBoxPanel);
            reader.ReadConfigRegister(0x0D);
        }

        private void ReadRegister0E(object sender, RoutedEventArgs e)
        {
            clear(Register0ETextBox, Register0EChkBoxPanel);
            reader.ReadConfigRegister(0x0E);
        }

        private void ReadRegister0F(object sender, RoutedEventArgs e)
        {
            clear(Register0FTextBox, Register0FChkBoxPanel);
            reader.ReadConfigRegister(0x0F);
        }

        /// <summary>
        /// Sends the row's text to a register. The text is uppercased, so lowercase digits are
        /// accepted, and it must be one or two hex digits: "a" becomes 0x0A and "7F" becomes 0x7F.
        /// Text that fails the pattern, including empty text or three digits such as "1F3", leaves
        /// value at 0, so 0x00 is written rather than the write being skipped. The pattern check
        /// comes first, so Convert.ToByte is only reached with text it can parse in base 16.
        /// </summary>
        private void WriteRegister(TextBox textBox, byte register)
        {
            byte value = 0;
            string hexValue = textBox.Text.ToUpper();
            Regex regex = new Regex("^[0-9ABCDEF]{1,2}$");
            Match match = regex.Match(hexValue);
            if (match.Success)
            {
                value = Convert.ToByte(hexValue, 16);
            }

            reader.WriteConfigRegister(register, value);
        }

        /// <summary>
        /// Parses the text the same way as WriteRegister, but sends the result through
        /// WriteConfigRegisterPW. Values 0x00 and 0x40 are refused with a message box instead of
        /// being sent. Because invalid or empty text parses to 0, it also ends in the message box,
        /// and nothing is written.
        /// </summary>
        private void WriteRegisterPW(TextBox textBox, byte register)
        {
            byte value = 0;
            string hexValue = textBox.Text.ToUpper();
            Regex regex = new Regex("^[0-9ABCDEF]{1,2}$");
            Match match = regex.Match(hexValue);
            if (match.Success)
            {
                value = Convert.ToByte(hexValue, 16);
            }

            // The check runs on the parsed value, so "0", "00" and "40" are all refused, while "4"
            // (0x04) is sent.
            if ((value == 0) || (value == 0x40))
            {
                // if user wants to write byte 0 with either 0x00 or 0x40, we need to ask
                // him to first read byte 0
                MessageBox.Show(
                    "You first have to read the content of Byte 0 before you can set it",
                    "Unable to write to byte 0",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
            else
            {
                reader.WriteConfigRegisterPW(register, value);
            }
        }
        
        /// <summary>
        /// Register 0x00 is the only row written through WriteRegisterPW. Every other row uses
        /// WriteRegister.
        /// </summary>
        private void WriteRegister00(object sender, RoutedEventArgs e)
        {
            WriteRegisterPW(Register00TextBox, 0x00);
        }

        private void WriteRegister01(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register01TextBox, 0x01);
        }

        private void WriteRegister02(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register02TextBox, 0x02);
        }

        private void WriteRegister03(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register03TextBox, 0x03);
        }

        private void WriteRegister04(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register04TextBox, 0x04);
        }

        private void WriteRegister05(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register05TextBox, 0x05);
        }

        private void WriteRegister06(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register06TextBox, 0x06);
        }

        private void WriteRegister0A(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0ATextBox, 0x0A);
        }

        private void WriteRegister0B(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0BTextBox, 0x0B);
        }

        private void WriteRegister0C(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0CTextBox, 0x0C);
        }

        private void WriteRegister0D(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0DTextBox, 0x0D);
        }

        private void WriteRegister0E(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0ETextBox, 0x0E);
        }

        private void WriteRegister0F(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0FTextBox, 0x0F);
        }

        /// <summary>
        /// One write is sent per row, in ascending register order. Each row is parsed on its own,
        /// so a row whose text fails the hex pattern is sent as 0x00. Register 0x00 goes through
        /// WriteRegisterPW, like its own write button.
        /// </summary>
        private void WriteAll(object sender, RoutedEventArgs e)
        {
            // MessageBox.Show is modal. If this row is refused, the remaining writes wait until
            // the box is dismissed and then still run.
            WriteRegisterPW(Register00TextBox, 0x00);
            WriteRegister(Register01TextBox, 0x01);
            WriteRegister(Register02TextBox, 0x02);
            WriteRegister(Register03TextBox, 0x03);
            WriteRegister(Register04TextBox, 0x04);
            WriteRegister(Register05TextBox, 0x05);
            WriteRegister(Register06TextBox, 0x06);
            WriteRegister(Register0ATextBox, 0x0A);
            WriteRegister(Register0BTextBox, 0x0B);
            WriteRegister(Register0CTextBox, 0x0C);
            WriteRegister(Register0DTextBox, 0x0D);
            WriteRegister(Register0ETextBox, 0x0E);
            WriteRegister(Register0FTextBox, 0x0F);
        }

        /// <summary>
        /// Rebuilds a row's hex text from its checkboxes, weighting child 0 as 0x80 down to child 7
        /// as 0x01, which is the inverse of UpdateBitDisplay. A box whose IsChecked is null counts
        /// as unticked, because only true adds its weight. With children 1 and 7 ticked the sum is
        /// 0x40 + 0x01 = 0x41, shown as "41". With none ticked the text becomes "00", never empty.
        /// Eight distinct bits sum to at most 0xFF, so two hex digits always suffice.
        /// </summary>
        private void UpdateRegisterTextBox(TextBox textBox, StackPanel chkBxPanel)
        {
            int value = ((chkBxPanel.Children[0] as CheckBox).IsChecked == true ? 0x80 : 0x00)
                  + ((chkBxPanel.Children[1] as CheckBox).IsChecked == true ? 0x40 : 0x00)
                  + ((chkBxPanel.Children[2] as CheckBox).IsChecked == true ? 0x20 : 0x00)
                  + ((chkBxPanel.Children[3] as CheckBox).IsChecked == true ? 0x10 : 0x00)
                  + ((chkBxPanel.Children[4] as CheckBox).IsChecked == true ? 0x08 : 0x00)
                  + ((chkBxPanel.Children[5] as CheckBox).IsChecked == true ? 0x04 : 0x00)
                  + ((chkBxPanel.Children[6] as CheckBox).IsChecked == true ? 0x02 : 0x00)
                  + ((chkBxPanel.Children[7] as CheckBox).IsChecked == true ? 0x01 : 0x00);

            textBox.Text = string.Format("{0:x2}", value).ToUpper();
        }

        /// <summary>
        /// Each of these per-row handlers only picks the text box and checkbox panel for its
        /// register and passes them to UpdateRegisterTextBox.
        /// </summary>
        private void UpdateRegister00TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register00TextBox, Register00ChkBoxPanel);
        }

        private void UpdateRegister01TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register01TextBox, Register01ChkBoxPanel);
        }

        private void UpdateRegister02TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register02TextBox, Register02ChkBoxPanel);
        }

        private void UpdateRegister03TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register03TextBox, Register03ChkBoxPanel);
        }

        private void UpdateRegister04TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register04TextBox, Register04ChkBoxPanel);
        }

        private void UpdateRegister05TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register05TextBox, Register05ChkBoxPanel);
        }

        private void UpdateRegister06TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register06TextBox, Register06ChkBoxPanel);
        }

        private void UpdateRegister0ATextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0ATextBox, Register0AChkBoxPanel);
        }

        private void UpdateRegister0BTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0BTextBox, Register0BChkBoxPanel);
        }

        private void UpdateRegister0CTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0CTextBox, Register0CChkBoxPanel);
        }

        private void UpdateRegister0DTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0DTextBox, Register0DChkBoxPanel);
        }

        private void UpdateRegister0ETextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0ETextBox, Register0EChkBoxPanel);
        }

        private void UpdateRegister0FTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0FTextBox, Register0FChkBoxPanel);
        }

        /// <summary>
        /// Requests all thirteen registers shown in this window in one call, in ascending order.
        /// Unlike the single-register buttons, this does not clear the rows first. Each row keeps
        /// its previous content until a success event for its register arrives.
        /// </summary>
        private void ReadAll_Click(object sender, RoutedEventArgs e)
        {
            reader.ReadConfigRegister(new byte[] { 
                0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x0A, 
                0x0B, 0x0C, 0x0D, 0x0E, 0x0F });
        }

        /// <summary>
        /// Resets only the UI row: the text becomes empty and all eight boxes are unticked. Nothing
        /// is sent to the reader.
        /// </summary>
        private void clear(TextBox textBox, StackPanel panel)
        {
            textBox.Text = "";
            UpdateBitDisplay(panel, 0x00);
        }

        /// <summary>
        /// Clears the row for register 0x00 without reading it. The other single-row clear handlers
        /// below do the same for their own rows.
        /// </summary>
        private void ClearRegister00(object sender, RoutedEventArgs e)
        {
            clear(Register00TextBox, Register00ChkBoxPanel);
        }

        private void ClearRegister01(object sender, RoutedEventArgs e)
        {
            clear(Register01TextBox, Register01ChkBoxPanel);
        }

        private void ClearRegister02(object sender, RoutedEventArgs e)
        {
            clear(Register02TextBox, Register02ChkBoxPanel);
        }

        private void ClearRegister03(object sender, RoutedEventArgs e)
        {
            clear(Register03TextBox, Register03ChkBoxPanel);
        }

        private void ClearRegister04(object sender, RoutedEventArgs e)
        {
            clear(Register04TextBox, Register04ChkBoxPanel);
        }

        private void ClearRegister05(object sender, RoutedEventArgs e)
        {
            clear(Register05TextBox, Register05ChkBoxPanel);
        }

        private void ClearRegister06(object sender, RoutedEventArgs e)
        {
            clear(Register06TextBox, Register06ChkBoxPanel);
        }

        private void ClearRegister0A(object sender, RoutedEventArgs e)
        {
            clear(Register0ATextBox, Register0AChkBoxPanel);
        }

        private void ClearRegister0B(object sender, RoutedEventArgs e)
        {
            clear(Register0BTextBox, Register0BChkBoxPanel);
        }

        private void ClearRegister0C(object sender, RoutedEventArgs e)
        {
            clear(Register0CTextBox, Register0CChkBoxPanel);
        }

        private void ClearRegister0D(object sender, RoutedEventArgs e)
        {
            clear(Register0DTextBox, Register0DChkBoxPanel);
        }

        private void ClearRegister0E(object sender, RoutedEventArgs e)
        {
            clear(Register0ETextBox, Register0EChkBoxPanel);
        }

        private void ClearRegister0F(object sender, RoutedEventArgs e)
        {
            clear(Register0FTextBox, Register0FChkBoxPanel);
        }

        /// <summary>
        /// Clears every row locally, in the same register order as the reads and writes. The
        /// reader's registers are left unchanged.
        /// </summary>
        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            clear(Register00TextBox, Register00ChkBoxPanel);
            clear(Register01TextBox, Register01ChkBoxPanel);
            clear(Register02TextBox, Register02ChkBoxPanel);
            clear(Register03TextBox, Register03ChkBoxPanel);
            clear(Register04TextBox, Register04ChkBoxPanel);
            clear(Register05TextBox, Register05ChkBoxPanel);
            clear(Register06TextBox, Register06ChkBoxPanel);
            clear(Register0ATextBox, Register0AChkBoxPanel);
            clear(Register0BTextBox, Register0BChkBoxPanel);
            clear(Register0CTextBox, Register0CChkBoxPanel);
            clear(Register0DTextBox, Register0DChkBoxPanel);
            clear(Register0ETextBox, Register0EChkBoxPanel);
            clear(Register0FTextBox, Register0FChkBoxPanel);
        }

        /// <summary>
        /// Keeps a row's checkboxes in step with what is typed. Empty text and text that is not one
        /// or two hex digits both untick every box, while the text itself is left as typed. For "7"
        /// the byte is 0x07, so the last three boxes are ticked; for "G" or "100" all boxes are
        /// cleared. Lowercase input works because the text is uppercased before matching.
        /// </summary>
        private void ParseInput(TextBox textBox, StackPanel panel)
        {
            // Empty text is handled before the pattern match. It would also fail the match and
            // reach the same result.
            if(textBox.Text.Length == 0)
            {
                UpdateBitDisplay(panel, 0x00);
                return;
            }

            string value = textBox.Text.ToUpper();
            Regex reg = new Regex("^[0-9ABCDEF]{1,2}$");
            Match match = reg.Match(value);

            if (match.Success)
            {
                UpdateBitDisplay(panel, Convert.ToByte(value, 16));
            }
            else
            {
                UpdateBitDisplay(panel, 0x00);
            }
        }

        /// <summary>
        /// Each of these handlers passes the box that raised the event, together with its own row's
        /// panel. The handler must be attached to a TextBox, since a null from the cast would throw
        /// when ParseInput reads its Text.
        /// </summary>
        private void Register00TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register00ChkBoxPanel);
        }

        private void Register01TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register01ChkBoxPanel);
        }

        private void Register02TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register02ChkBoxPanel);
        }

        private void Register03TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register03ChkBoxPanel);
        }

        private void Register04TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register04ChkBoxPanel);
        }

        private void Register05TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register05ChkBoxPanel);
        }

        private void Register06TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register06ChkBoxPanel);
        }

        private void Register0ATextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0AChkBoxPanel);
        }

        private void Register0BTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0BChkBoxPanel);
        }

        private void Register0CTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0CChkBoxPanel);
        }

        private void Register0DTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0DChkBoxPanel);
        }

        private void Register0ETextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0EChkBoxPanel);
        }

        private void Register0FTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0FChkBoxPanel);
        }
    }
}
