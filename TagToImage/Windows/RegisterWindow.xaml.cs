/*
 * Shows and edits 32 single-byte registers of one RfidReader, addresses 0x00 to 0x1F. Each
 * register appears twice: as a two-digit uppercase hex text box and as a panel of eight check
 * boxes, one per bit. Reads go out through reader.ReadRegister or ReadRegisterMulti, and their
 * values come back through the readRegisterSuccessful event. Writes parse a text box and pass the
 * byte to reader.WriteRegister. ParseInput maps text to check boxes, UpdateRegisterTextBox maps
 * check boxes back to text, and the per-register handlers only pick the named controls and the
 * address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using ReaderManagement;

namespace TagToImage.Windows
{
    /// <summary>
    /// Interaction logic for RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// The reader taken from the ReaderItem passed to the constructor. Every read and write
        /// request in this window goes through it, and its readRegisterSuccessful event is the only
        /// way read results reach the controls.
        /// </summary>
        RfidReader reader;

        /// <summary>
        /// Builds the controls, stores the reader and subscribes to its read-result event. It also
        /// arranges to unsubscribe when the window closes, so each window instance listens only
        /// while it is open.
        /// </summary>
        public RegisterWindow(ReaderItem readerItem)
        {
            // Must run first, because the handlers below reach the named text boxes and check box
            // panels, and those exist only after the XAML has been loaded.
            InitializeComponent();
            // save reference to reader
            reader = readerItem.Reader;
            // add event handler for read response
            reader.readRegisterSuccessful += new ReadRegisterEventHandler(reader_readRegisterSuccessful);
            // The reader's event holds a delegate that points at this window. Removing the handler
            // on Closed stops a closed window from still updating its controls on later reads, and
            // stops the reader from keeping the closed window reachable for as long as the reader
            // itself lives.
            this.Closed += (s, e) => reader.readRegisterSuccessful -= reader_readRegisterSuccessful;
        }

        /// <summary>
        /// Receives one register value from the reader and copies it into that register's hex text
        /// box and bit panel. It keys only on e.Register, so results from single reads and from
        /// ReadAll are handled the same way and may arrive in any order.
        /// </summary>
        void reader_readRegisterSuccessful(object sender, ReadRegisterEventArgs e)
        {
            // Each of the 32 addresses 0x00 to 0x1F has exactly one case. The cases are not in
            // numeric order, but order does not matter in a switch, and the letter case of a hex
            // literal such as 0x0a versus 0x0C has no effect on its value.
            switch (e.Register)
	        {
                // Register 0x00. Every case below follows the same two steps with its own pair of
                // controls.
                case 0x00:
                    // The x2 format pads to two lowercase hex digits, and ToUpper matches what the
                    // text boxes accept. For example, a content of 10 becomes "0a" and then "0A",
                    // and 255 becomes "FF".
                    Register00TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    // The check boxes are set straight from the byte. Setting the text above would
                    // also lead to the same bit pattern through ParseInput, so both views agree
                    // either way.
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
                case 0x07:
                    Register07TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register07ChkBoxPanel, e.Content);
                    break;
                case 0x08:
                    Register08TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register08ChkBoxPanel, e.Content);
                    break;
                case 0x09:
                    Register09TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register09ChkBoxPanel, e.Content);
                    break;
                case 0x0a:
                    Register0ATextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0AChkBoxPanel, e.Content);
                    break;
                case 0x0b:
                    Register0BTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register0BChkBoxPanel, e.Content);
                    break;
                // Registers 0x10 and 0x11 come before 0x0C–0x0F in this switch. The grouping here
                // matches the order WriteAll uses, not numeric order.
                case 0x10:
                    Register10TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register10ChkBoxPanel, e.Content);
                    break;
                case 0x11:
                    Register11TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register11ChkBoxPanel, e.Content);
                    break;
                case 0x14:
                    Register14TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register14ChkBoxPanel, e.Content);
                    break;
                case 0x15:
                    Register15TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register15ChkBoxPanel, e.Content);
                    break;
                case 0x16:
                    Register16TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register16ChkBoxPanel, e.Content);
                    break;
                case 0x17:
                    Register17TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register17ChkBoxPanel, e.Content);
                    break;
                case 0x18:
                    Register18TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register18ChkBoxPanel, e.Content);
                    break;
                case 0x19:
                    Register19TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register19ChkBoxPanel, e.Content);
                    break;
                // Registers 0x0C to 0x0F are handled here, after 0x19. They are matched by value,
                // so their place in the list does not affect which controls receive the data.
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
                // 0x12 and 0x13 sit between 0x0F and 0x1A. The mapping still pairs each address
                // with the controls whose names carry the same hex digits.
                case 0x12:
                    Register12TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register12ChkBoxPanel, e.Content);
                    break;
                case 0x13:
                    Register13TextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register13ChkBoxPanel, e.Content);
                    break;
                // The last group, 0x1A to 0x1F, closes the 32-register range.
                case 0x1A:
                    Register1ATextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register1AChkBoxPanel, e.Content);
                    break;
                case 0x1B:
                    Register1BTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register1BChkBoxPanel, e.Content);
                    break;
                case 0x1C:
                    Register1CTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register1CChkBoxPanel, e.Content);
                    break;
                case 0x1D:
                    Register1DTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register1DChkBoxPanel, e.Content);
                    break;
                case 0x1E:
                    Register1ETextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register1EChkBoxPanel, e.Content);
                    break;
                case 0x1F:
                    Register1FTextBox.Text = string.Format("{0:x2}", e.Content).ToUpper();
                    UpdateBitDisplay(Register1FChkBoxPanel, e.Content);
                    break;
                // Any address outside 0x00 to 0x1F changes no control and raises no error, so a
                // result for another register is ignored without a trace.
                default:
                    // unrecognized register
                    break;
        	}
        }

        /// <summary>
        /// Sets the first eight children of the panel from the byte, most significant bit first:
        /// child 0 is bit 0x80 and child 7 is bit 0x01. For example, 0xA5 (1010 0101) checks
        /// children 0, 2, 5 and 7 and unchecks 1, 3, 4 and 6. The panel must hold at least eight
        /// children and each of the first eight must be a CheckBox. Otherwise the index fails, or
        /// the as-cast gives null and the assignment throws.
        /// </summary>
        private void UpdateBitDisplay(StackPanel chkBxPanel, byte value)
        {
            // set the checkboxes to the bits of the register value
            (chkBxPanel.Children[0] as CheckBox).IsChecked = (value & 0x80) == 0x80;
            (chkBxPanel.Children[1] as CheckBox).IsChecked = (value & 0x40) == 0x40;
            (chkBxPanel.Children[2] as CheckBox).IsChecked = (value & 0x20) == 0x20;
            (chkBxPanel.Children[3] as CheckBox).IsChecked = (value & 0x10) == 0x10;
            (chkBxPanel.Children[4] as CheckBox).IsChecked = (value & 0x08) == 0x08;
            (chkBxPanel.Children[5] as CheckBox).IsChecked = (value & 0x04) == 0x04;
            (chkBxPanel.Children[6] as CheckBox).IsChecked = (value & 0x02) == 0x02;
            (chkBxPanel.Children[7] as CheckBox).IsChecked = (value & 0x01) == 0x01;
        }

        /// <summary>
        /// The read button for register 0x00. It blanks the register's text and bits first, so the
        /// old value is not shown while the request is pending. The new value appears only when the
        /// reader raises readRegisterSuccessful for this address.
        /// </summary>
        private void ReadRegister00(object sender, RoutedEventArgs e)
        {
            // The clear must come before the request. If it ran after, a reply that arrived during
            // the call would be wiped out.
            clear(Register00TextBox, Register00ChkBoxPanel);
            // This only sends the request. The value is written into the controls by
            // reader_readRegisterSuccessful, not by this method.
            reader.ReadRegister(0x00);
        }

        /// <summary>
        /// Same clear-then-request pattern as ReadRegister00, for address 0x01. If no reply
        /// arrives, the register simply stays blank.
        /// </summary>
        private void ReadRegister01(object sender, RoutedEventArgs e)
        {
            clear(Register01TextBox, Register01ChkBoxPanel);
            reader.ReadRegister(0x01);
        }

        private void ReadRegister02(object sender, RoutedEventArgs e)
        {
            clear(Register02TextBox, Register02ChkBoxPanel);
            reader.ReadRegister(0x02);
        }

        private void ReadRegister03(object sender, RoutedEventArgs e)
        {
            clear(Register03TextBox, Register03ChkBoxPanel);
            reader.ReadRegister(0x03);
        }

        private void ReadRegister04(object sender, RoutedEventArgs e)
        {
            clear(Register04TextBox, Register04ChkBoxPanel);
            reader.ReadRegister(0x04);
        }

        private void ReadRegister05(object sender, RoutedEventArgs e)
        {
            clear(Register05TextBox, Register05ChkBoxPanel);
            reader.ReadRegister(0x05);
        }

        private void ReadRegister06(object sender, RoutedEventArgs e)
        {
            clear(Register06TextBox, Register06ChkBoxPanel);
            reader.ReadRegister(0x06);
        }

        private void ReadRegister07(object sender, RoutedEventArgs e)
        {
            clear(Register07TextBox, Register07ChkBoxPanel);
            reader.ReadRegister(0x07);
        }

        private void ReadRegister08(object sender, RoutedEventArgs e)
        {
            clear(Register08TextBox, Register08ChkBoxPanel);
            reader.ReadRegister(0x08);
        }

        private void ReadRegister09(object sender, RoutedEventArgs e)
        {
            clear(Register09TextBox, Register09ChkBoxPanel);
            reader.ReadRegister(0x09);
        }

        /// <summary>
        /// Register 0x0A, decimal 10. The literal here is written in lowercase, which is the same
        /// value the switch case 0x0a and WriteRegister0A use.
        /// </summary>
        private void ReadRegister0A(object sender, RoutedEventArgs e)
        {
            clear(Register0ATextBox, Register0AChkBoxPanel);
            reader.ReadRegister(0x0a);
        }

        private void ReadRegister0B(object sender, RoutedEventArgs e)
        {
            clear(Register0BTextBox, Register0BChkBoxPanel);
            reader.ReadRegister(0x0b);
        }

        /// <summary>
        /// Reading 0x10 leaves the other registers' controls untouched. Only this register's text
        /// box and panel are cleared before the request.
        /// </summary>
        private void ReadRegister10(object sender, RoutedEventArgs e)
        {
            clear(Register10TextBox, Register10ChkBoxPanel);
            reader.ReadRegister(0x10);
        }

        private void ReadRegister11(object sender, RoutedEventArgs e)
        {
            clear(Register11TextBox, Register11ChkBoxPanel);
            reader.ReadRegister(0x11);
        }

        private void ReadRegister14(object sender, RoutedEventArgs e)
        {
            clear(Register14TextBox, Register14ChkBoxPanel);
            reader.ReadRegister(0x14);
        }

        private void ReadRegister15(object sender, RoutedEventArgs e)
        {
            clear(Register15TextBox, Register15ChkBoxPanel);
            reader.ReadRegister(0x15);
        }

        private void ReadRegister16(object sender, RoutedEventArgs e)
        {
            clear(Register16TextBox, Register16ChkBoxPanel);
            reader.ReadRegister(0x16);
        }

        private void ReadRegister17(object sender, RoutedEventArgs e)
        {
            clear(Register17TextBox, Register17ChkBoxPanel);
            reader.ReadRegister(0x17);
        }

        private void ReadRegister18(object sender, RoutedEventArgs e)
        {
            clear(Register18TextBox, Register18ChkBoxPanel);
            reader.ReadRegister(0x18);
        }

        private void ReadRegister19(object sender, RoutedEventArgs e)
        {
            clear(Register19TextBox, Register19ChkBoxPanel);
            reader.ReadRegister(0x19);
        }

        /// <summary>
        /// Register 0x0C, written here as 0x0c. The result is routed by the switch case 0x0C to the
        /// same controls this method cleared.
        /// </summary>
        private void ReadRegister0C(object sender, RoutedEventArgs e)
        {
            clear(Register0CTextBox, Register0CChkBoxPanel);
            reader.ReadRegister(0x0c);
        }

        /// <summary>
        /// Clears and requests register 0x0D. The reply lands in Register0DTextBox through the 0x0D
        /// case.
        /// </summary>
        private void ReadRegister0D(object sender, RoutedEventArgs e)
        {
            clear(Register0DTextBox, Register0DChkBoxPanel);
            reader.ReadRegister(0x0D);
        }

        private void ReadRegister0E(object sender, RoutedEventArgs e)
        {
            clear(Register0ETextBox, Register0EChkBoxPanel);
            reader.ReadRegister(0x0e);
        }

        private void ReadRegister0F(object sender, RoutedEventArgs e)
        {
            clear(Register0FTextBox, Register0FChkBoxPanel);
            reader.ReadRegister(0x0F);
        }

        private void ReadRegister12(object sender, RoutedEventArgs e)
        {
            clear(Register12TextBox, Register12ChkBoxPanel);
            reader.ReadRegister(0x12);
        }

        private void ReadRegister13(object sender, RoutedEventArgs e)
        {
            clear(Register13TextBox, Register13ChkBoxPanel);
            reader.ReadRegister(0x13);
        }

        /// <summary>
        /// Register 0x1A, written as 0x1a. The letter case in the literal does not matter for the
        /// address sent.
        /// </summary>
        private void ReadRegister1A(object sender, RoutedEventArgs e)
        {
            clear(Register1ATextBox, Register1AChkBoxPanel);
            reader.ReadRegister(0x1a);
        }

        private void ReadRegister1B(object sender, RoutedEventArgs e)
        {
            clear(Register1BTextBox, Register1BChkBoxPanel);
            reader.ReadRegister(0x1b);
        }

        private void ReadRegister1C(object sender, RoutedEventArgs e)
        {
            clear(Register1CTextBox, Register1CChkBoxPanel);
            reader.ReadRegister(0x1c);
        }

        private void ReadRegister1D(object sender, RoutedEventArgs e)
        {
            clear(Register1DTextBox, Register1DChkBoxPanel);
            reader.ReadRegister(0x1d);
        }

        private void ReadRegister1E(object sender, RoutedEventArgs e)
        {
            clear(Register1ETextBox, Register1EChkBoxPanel);
            reader.ReadRegister(0x1e);
        }

        /// <summary>
        /// The last single-register read, for 0x1F, the highest address the switch recognises.
        /// </summary>
        private void ReadRegister1F(object sender, RoutedEventArgs e)
        {
            clear(Register1FTextBox, Register1FChkBoxPanel);
            reader.ReadRegister(0x1f);
        }

        /// <summary>
        /// Turns the text box contents into one byte and sends it to the given register address.
        /// The text is uppercased and must be one or two hex digits. For example, "f" becomes "F"
        /// and then 0x0F, and "7e" becomes 0x7E. Any text that does not match, such as "", "G1" or
        /// "100", leaves value at 0x00, and that zero is still passed to the reader.
        /// </summary>
        private void WriteRegister(TextBox textBox, byte register)
        {
            // uppercase everything
            byte value = 0x00;
            // Uppercasing first lets the pattern list only the capital letters A–F while lowercase
            // input is still accepted. The text box itself is left as typed.
            string text = textBox.Text.ToUpper();

            // check textBox data for proper format
            Regex r = new Regex("^[0-9ABCDEF]{1,2}$");
            // The anchors require the whole string to be the one or two digits, so surrounding
            // spaces or a third digit make the match fail. Two hex digits can be at most FF, so
            // Convert.ToByte cannot overflow on a matched string.
            Match m = r.Match(text);
            // On failure this branch is skipped and value keeps its initial 0x00.
            if (m.Success) // matches 1 or 2 character hexadecimal number
            {
                // convert text to byte
                value = Convert.ToByte(text, 16);
            }
            // Runs on both paths, so pressing a write button always sends something for this
            // register, either the parsed byte or zero.
            reader.WriteRegister(register, value);
        }

        /// <summary>
        /// The write button for register 0x00. It uses whatever is currently in Register00TextBox,
        /// which may have been typed, filled by a read, or rebuilt from the check boxes.
        /// </summary>
        private void WriteRegister00(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register00TextBox, 0x00);
        }

        /// <summary>
        /// Writes the text of Register01TextBox to address 0x01. Blank or non-hex text sends 0x00.
        /// </summary>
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

        private void WriteRegister07(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register07TextBox, 0x07);
        }

        private void WriteRegister08(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register08TextBox, 0x08);
        }

        private void WriteRegister09(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register09TextBox, 0x09);
        }

        /// <summary>
        /// Register 0x0A. The address literal is lowercase here, which is the same value as 0x0A.
        /// </summary>
        private void WriteRegister0A(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0ATextBox, 0x0a);
        }

        private void WriteRegister0B(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0BTextBox, 0x0b);
        }

        /// <summary>
        /// Writes register 0x10 from its text box, with the same parse rules as every other write.
        /// </summary>
        private void WriteRegister10(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register10TextBox, 0x10);
        }

        private void WriteRegister11(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register11TextBox, 0x11);
        }

        private void WriteRegister14(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register14TextBox, 0x14);
        }

        private void WriteRegister15(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register15TextBox, 0x15);
        }

        private void WriteRegister16(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register16TextBox, 0x16);
        }

        private void WriteRegister17(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register17TextBox, 0x17);
        }

        private void WriteRegister18(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register18TextBox, 0x18);
        }

        private void WriteRegister19(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register19TextBox, 0x19);
        }

        /// <summary>
        /// Register 0x0C. The text box, not the check boxes, is the source of the value sent.
        /// </summary>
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
            WriteRegister(Register0ETextBox, 0x0e);
        }

        private void WriteRegister0F(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register0FTextBox, 0x0F);
        }

        private void WriteRegister12(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register12TextBox, 0x12);
        }

        private void WriteRegister13(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register13TextBox, 0x13);
        }

        private void WriteRegister1A(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register1ATextBox, 0x1a);
        }

        private void WriteRegister1B(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register1BTextBox, 0x1B);
        }

        private void WriteRegister1C(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register1CTextBox, 0x1C);
        }

        private void WriteRegister1D(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register1DTextBox, 0x1D);
        }

        private void WriteRegister1E(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register1ETextBox, 0x1e);
        }

        /// <summary>
        /// The last single-register write, for address 0x1F.
        /// </summary>
        private void WriteRegister1F(object sender, RoutedEventArgs e)
        {
            WriteRegister(Register1FTextBox, 0x1F);
        }

        /// <summary>
        /// Sends all 32 registers one after another, each parsed independently from its own text
        /// box. A blank or invalid box does not stop the sequence. It just sends 0x00 for that
        /// address and moves on to the next.
        /// </summary>
        private void WriteAll(object sender, RoutedEventArgs e)
        {
            // Starts with 0x00–0x0B in numeric order, then follows the same grouping as the switch
            // in reader_readRegisterSuccessful.
            WriteRegister(Register00TextBox, 0x00);
            WriteRegister(Register01TextBox, 0x01);
            WriteRegister(Register02TextBox, 0x02);
            WriteRegister(Register03TextBox, 0x03);
            WriteRegister(Register04TextBox, 0x04);
            WriteRegister(Register05TextBox, 0x05);
            WriteRegister(Register06TextBox, 0x06);
            WriteRegister(Register07TextBox, 0x07);
            WriteRegister(Register08TextBox, 0x08);
            WriteRegister(Register09TextBox, 0x09);
            // 0x0a and 0x0A are the same value, so the mix of letter cases in these literals has
            // no effect.
            WriteRegister(Register0ATextBox, 0x0a);
            WriteRegister(Register0BTextBox, 0x0b);
            // Jumps to 0x10, 0x11 and then 0x14–0x19. Registers 0x0C–0x0F and 0x12–0x13 come later
            // in the list.
            WriteRegister(Register10TextBox, 0x10);
            WriteRegister(Register11TextBox, 0x11);
            WriteRegister(Register14TextBox, 0x14);
            WriteRegister(Register15TextBox, 0x15);
            WriteRegister(Register16TextBox, 0x16);
            WriteRegister(Register17TextBox, 0x17);
            WriteRegister(Register18TextBox, 0x18);
            WriteRegister(Register19TextBox, 0x19);
            // The 0x0C–0x0F block, written after 0x19.
            WriteRegister(Register0CTextBox, 0x0C);
            WriteRegister(Register0DTextBox, 0x0D);
            WriteRegister(Register0ETextBox, 0x0e);
            WriteRegister(Register0FTextBox, 0x0F);
            // 0x12 and 0x13, then 0x1A–0x1F. This completes all 32 addresses, with each one
            // written exactly once.
            WriteRegister(Register12TextBox, 0x12);
            WriteRegister(Register13TextBox, 0x13);
            WriteRegister(Register1ATextBox, 0x1a);
            WriteRegister(Register1BTextBox, 0x1B);
            WriteRegister(Register1CTextBox, 0x1C);
            WriteRegister(Register1DTextBox, 0x1D);
            WriteRegister(Register1ETextBox, 0x1e);
            // The final write. Requests go out in the order listed, and this method does not wait
            // for any reply or check whether any write succeeded.
            WriteRegister(Register1FTextBox, 0x1F);
        }

        /// <summary>
        /// Rebuilds the hex text from the eight check boxes, the reverse of UpdateBitDisplay. It
        /// uses the same child order: child 0 adds 0x80 and child 7 adds 0x01. For example, with
        /// children 1 and 6 checked the sum is 0x40 + 0x02 = 0x42, and the text becomes "42".
        /// </summary>
        private void UpdateRegisterTextBox(TextBox textBox, StackPanel chkBxPanel)
        {
            // IsChecked is a nullable bool. A three-state box in its indeterminate (null) state
            // counts as unchecked through the ?? false. The eight terms are separate bits, so the
            // sum equals a bitwise OR and stays in the range 0 to 255.
            int value = ((chkBxPanel.Children[0] as CheckBox).IsChecked ?? false ? 0x80 : 0x00) +
                ((chkBxPanel.Children[1] as CheckBox).IsChecked ?? false ? 0x40 : 0x00) +
                ((chkBxPanel.Children[2] as CheckBox).IsChecked ?? false ? 0x20 : 0x00) +
                ((chkBxPanel.Children[3] as CheckBox).IsChecked ?? false ? 0x10 : 0x00) +
                ((chkBxPanel.Children[4] as CheckBox).IsChecked ?? false ? 0x08 : 0x00) +
                ((chkBxPanel.Children[5] as CheckBox).IsChecked ?? false ? 0x04 : 0x00) +
                ((chkBxPanel.Children[6] as CheckBox).IsChecked ?? false ? 0x02 : 0x00) +
                ((chkBxPanel.Children[7] as CheckBox).IsChecked ?? false ? 0x01 : 0x00);
            // Because the value is at most 0xFF, x2 always gives exactly two digits, and these
            // match the one-to-two-digit pattern that WriteRegister and ParseInput accept. Setting
            // the text also leads ParseInput to the same bit pattern, so the check boxes stay as
            // they are.
            textBox.Text = string.Format("{0:x2}", value).ToUpper();
        }

        /// <summary>
        /// Check box handler for register 0x00. It turns the current bit pattern of
        /// Register00ChkBoxPanel into the text that a later write would send.
        /// </summary>
        private void UpdateRegister00TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register00TextBox, Register00ChkBoxPanel);
        }

        /// <summary>
        /// The same rebuild for register 0x01. The text box is overwritten, so any unsent typed
        /// value is replaced.
        /// </summary>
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

        private void UpdateRegister07TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register07TextBox, Register07ChkBoxPanel);
        }

        private void UpdateRegister08TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register08TextBox, Register08ChkBoxPanel);
        }

        private void UpdateRegister09TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register09TextBox, Register09ChkBoxPanel);
        }

        private void UpdateRegister0ATextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0ATextBox, Register0AChkBoxPanel);
        }

        private void UpdateRegister0BTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register0BTextBox, Register0BChkBoxPanel);
        }

        /// <summary>
        /// Rebuilds the text of register 0x10 from its own panel only. Other registers are not
        /// affected.
        /// </summary>
        private void UpdateRegister10TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register10TextBox, Register10ChkBoxPanel);
        }

        private void UpdateRegister11TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register11TextBox, Register11ChkBoxPanel);
        }

        private void UpdateRegister14TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register14TextBox, Register14ChkBoxPanel);
        }

        private void UpdateRegister15TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register15TextBox, Register15ChkBoxPanel);
        }

        private void UpdateRegister16TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register16TextBox, Register16ChkBoxPanel);
        }

        private void UpdateRegister17TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register17TextBox, Register17ChkBoxPanel);
        }

        private void UpdateRegister18TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register18TextBox, Register18ChkBoxPanel);
        }

        private void UpdateRegister19TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register19TextBox, Register19ChkBoxPanel);
        }

        /// <summary>
        /// Register 0x0C. It pairs the text box and panel with the same suffix, as every handler in
        /// this group does.
        /// </summary>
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

        private void UpdateRegister12TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register12TextBox, Register12ChkBoxPanel);
        }

        private void UpdateRegister13TextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register13TextBox, Register13ChkBoxPanel);
        }

        private void UpdateRegister1ATextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register1ATextBox, Register1AChkBoxPanel);
        }

        private void UpdateRegister1BTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register1BTextBox, Register1BChkBoxPanel);
        }

        private void UpdateRegister1CTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register1CTextBox, Register1CChkBoxPanel);
        }

        private void UpdateRegister1DTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register1DTextBox, Register1DChkBoxPanel);
        }

        private void UpdateRegister1ETextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register1ETextBox, Register1EChkBoxPanel);
        }

        /// <summary>
        /// The last of the per-register rebuild handlers, for 0x1F.
        /// </summary>
        private void UpdateRegister1FTextBox(object sender, RoutedEventArgs e)
        {
            UpdateRegisterTextBox(Register1FTextBox, Register1FChkBoxPanel);
        }


        /// <summary>
        /// Requests all 32 registers in one call. Unlike the single-register buttons, it does not
        /// clear the fields first, so old values stay visible until a reply for each address
        /// overwrites them through reader_readRegisterSuccessful.
        /// </summary>
        private void ReadAll_Click(object sender, RoutedEventArgs e)
        {
            // The array lists each address from 0x00 to 0x1F exactly once, in the same grouped
            // order as WriteAll except that 0x12–0x13 and 0x1A–0x1B come before 0x0C–0x0F. The
            // order only affects the order of requests, because replies are matched by address.
            reader.ReadRegisterMulti(new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x10, 0x11, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x12, 0x13, 0x1A, 0x1B, 0x0C, 0x0D, 0x0e, 0x0F, 0x1C, 0x1D, 0x1e, 0x1F });
        }

        /// <summary>
        /// Blanks one register's display: empty text and all eight bits unchecked. It changes only
        /// the controls and sends nothing to the reader.
        /// </summary>
        private void clear(TextBox textBox, StackPanel panel)
        {
            // Empty text is the "no value" state. ParseInput maps it to all bits clear, and
            // WriteRegister would turn it into a write of 0x00.
            textBox.Text = "";
            // Sets the bits directly so the panel is zeroed even without relying on the
            // text-change path.
            UpdateBitDisplay(panel, 0x00);
        }


        /// <summary>
        /// The clear button for register 0x00. It only resets the on-screen fields, and the
        /// register in the reader keeps its value.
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

        private void ClearRegister07(object sender, RoutedEventArgs e)
        {
            clear(Register07TextBox, Register07ChkBoxPanel);
        }

        private void ClearRegister08(object sender, RoutedEventArgs e)
        {
            clear(Register08TextBox, Register08ChkBoxPanel);
        }

        private void ClearRegister09(object sender, RoutedEventArgs e)
        {
            clear(Register09TextBox, Register09ChkBoxPanel);
        }

        private void ClearRegister0A(object sender, RoutedEventArgs e)
        {
            clear(Register0ATextBox, Register0AChkBoxPanel);
        }

        private void ClearRegister0B(object sender, RoutedEventArgs e)
        {
            clear(Register0BTextBox, Register0BChkBoxPanel);
        }


        /// <summary>
        /// Clears the fields of register 0x10 only.
        /// </summary>
        private void ClearRegister10(object sender, RoutedEventArgs e)
        {
            clear(Register10TextBox, Register10ChkBoxPanel);
        }

        private void ClearRegister11(object sender, RoutedEventArgs e)
        {
            clear(Register11TextBox, Register11ChkBoxPanel);
        }

        private void ClearRegister14(object sender, RoutedEventArgs e)
        {
            clear(Register14TextBox, Register14ChkBoxPanel);
        }

        private void ClearRegister15(object sender, RoutedEventArgs e)
        {
            clear(Register15TextBox, Register15ChkBoxPanel);
        }

        private void ClearRegister16(object sender, RoutedEventArgs e)
        {
            clear(Register16TextBox, Register16ChkBoxPanel);
        }

        private void ClearRegister17(object sender, RoutedEventArgs e)
        {
            clear(Register17TextBox, Register17ChkBoxPanel);
        }

        private void ClearRegister18(object sender, RoutedEventArgs e)
        {
            clear(Register18TextBox, Register18ChkBoxPanel);
        }

        private void ClearRegister19(object sender, RoutedEventArgs e)
        {
            clear(Register19TextBox, Register19ChkBoxPanel);
        }


        /// <summary>
        /// Clears register 0x0C's text box and bit panel.
        /// </summary>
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

        private void ClearRegister12(object sender, RoutedEventArgs e)
        {
            clear(Register12TextBox, Register12ChkBoxPanel);
        }

        private void ClearRegister13(object sender, RoutedEventArgs e)
        {
            clear(Register13TextBox, Register13ChkBoxPanel);
        }


        private void ClearRegister1A(object sender, RoutedEventArgs e)
        {
            clear(Register1ATextBox, Register1AChkBoxPanel);
        }

        private void ClearRegister1B(object sender, RoutedEventArgs e)
        {
            clear(Register1BTextBox, Register1BChkBoxPanel);
        }

        private void ClearRegister1C(object sender, RoutedEventArgs e)
        {
            clear(Register1CTextBox, Register1CChkBoxPanel);
        }

        private void ClearRegister1D(object sender, RoutedEventArgs e)
        {
            clear(Register1DTextBox, Register1DChkBoxPanel);
        }

        private void ClearRegister1E(object sender, RoutedEventArgs e)
        {
            clear(Register1ETextBox, Register1EChkBoxPanel);
        }

        /// <summary>
        /// The last single-register clear, for 0x1F.
        /// </summary>
        private void ClearRegister1F(object sender, RoutedEventArgs e)
        {
            clear(Register1FTextBox, Register1FChkBoxPanel);
        }

        /// <summary>
        /// Resets all 32 registers' fields in the same grouped order as WriteAll. No request is
        /// sent, so a later WriteAll right after this would send 0x00 to every register.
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
            clear(Register07TextBox, Register07ChkBoxPanel);
            clear(Register08TextBox, Register08ChkBoxPanel);
            clear(Register09TextBox, Register09ChkBoxPanel);
            clear(Register0ATextBox, Register0AChkBoxPanel);
            clear(Register0BTextBox, Register0BChkBoxPanel);
            clear(Register10TextBox, Register10ChkBoxPanel);
            clear(Register11TextBox, Register11ChkBoxPanel);
            clear(Register14TextBox, Register14ChkBoxPanel);
            clear(Register15TextBox, Register15ChkBoxPanel);
            clear(Register16TextBox, Register16ChkBoxPanel);
            clear(Register17TextBox, Register17ChkBoxPanel);
            clear(Register18TextBox, Register18ChkBoxPanel);
            clear(Register19TextBox, Register19ChkBoxPanel);
            clear(Register0CTextBox, Register0CChkBoxPanel);
            clear(Register0DTextBox, Register0DChkBoxPanel);
            clear(Register0ETextBox, Register0EChkBoxPanel);
            clear(Register0FTextBox, Register0FChkBoxPanel);
            clear(Register12TextBox, Register12ChkBoxPanel);
            clear(Register13TextBox, Register13ChkBoxPanel);
            clear(Register1ATextBox, Register1AChkBoxPanel);
            clear(Register1BTextBox, Register1BChkBoxPanel);
            clear(Register1CTextBox, Register1CChkBoxPanel);
            clear(Register1DTextBox, Register1DChkBoxPanel);
            clear(Register1ETextBox, Register1EChkBoxPanel);
            clear(Register1FTextBox, Register1FChkBoxPanel);
        }

        /// <summary>
        /// Keeps the check boxes in step with the text as it is edited. Empty text and text that is
        /// not one or two hex digits both give all bits clear. Valid text sets the bits from its
        /// value: "3c" becomes "3C", which is 0x3C or 0011 1100, and checks children 2 to 5. The
        /// text box is never changed here, so lowercase or invalid input stays as typed.
        /// </summary>
        private void ParseInput(TextBox textBox, StackPanel panel)
        {
            // uppercase textbox contents
            if (textBox.Text.Length == 0)
            {
                // Set checkboxes to 00
                UpdateBitDisplay(panel, 0x00);
                // The early return skips the pattern check, because an empty string can never
                // match it anyway.
                return;
            }
            // Uppercased only for matching and converting. The result is not written back to the
            // box.
            string text = textBox.Text.ToUpper();

            // check textBox data for proper format
            Regex r = new Regex("^[0-9ABCDEF]{1,2}$");
            // Uses the same anchored one-to-two-digit pattern as WriteRegister, so the bits shown
            // here are exactly the value a write would send.
            Match m = r.Match(text);
            // A match of at most two hex digits always fits in a byte, so the conversion below
            // cannot overflow.
            if (m.Success) // matches 1 or 2 character hexadecimal number
            {
                // convert text to byte
                UpdateBitDisplay(panel, Convert.ToByte(text, 16));
                // Returns so the fallback below does not overwrite the bits that were just set.
                return;
            }
            // Set checkboxes to 00
            UpdateBitDisplay(panel, 0x00);
        }

        /// <summary>
        /// Text-change handler for register 0x00. It relies on sender being the text box that
        /// raised the event. If it were anything else, the as-cast would give null and ParseInput
        /// would throw on textBox.Text.
        /// </summary>
        private void Register00TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The panel is named directly while the text box comes from sender, so this handler
            // belongs with Register00TextBox only.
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

        private void Register07TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register07ChkBoxPanel);
        }

        private void Register08TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register08ChkBoxPanel);
        }

        private void Register09TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register09ChkBoxPanel);
        }

        private void Register0ATextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0AChkBoxPanel);
        }

        private void Register0BTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register0BChkBoxPanel);
        }

        /// <summary>
        /// Updates register 0x10's bits on every edit, including edits made in code by a read
        /// result, a clear or a check box rebuild.
        /// </summary>
        private void Register10TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register10ChkBoxPanel);
        }

        private void Register11TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register11ChkBoxPanel);
        }

        private void Register14TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register14ChkBoxPanel);
        }

        private void Register15TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register15ChkBoxPanel);
        }

        private void Register16TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register16ChkBoxPanel);
        }

        private void Register17TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register17ChkBoxPanel);
        }

        private void Register18TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register18ChkBoxPanel);
        }

        private void Register19TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register19ChkBoxPanel);
        }

        /// <summary>
        /// Register 0x0C. Each keystroke re-parses the whole text, so a partly typed value such as
        /// "C" is shown as 0x0C until the second digit arrives.
        /// </summary>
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

        private void Register12TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register12ChkBoxPanel);
        }

        private void Register13TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register13ChkBoxPanel);
        }

        private void Register1ATextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register1AChkBoxPanel);
        }

        private void Register1BTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register1BChkBoxPanel);
        }


        private void Register1CTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register1CChkBoxPanel);
        }

        private void Register1DTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register1DChkBoxPanel);
        }

        private void Register1ETextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ParseInput(sender as TextBox, Register1EChkBoxPanel);
        }

        private void Register1FTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The last text-change handler, for register 0x1F. Like the others, it passes sender
            // through unchanged and picks the panel by name.
            ParseInput(sender as TextBox, Register1FChkBoxPanel);
        }
    }
}
