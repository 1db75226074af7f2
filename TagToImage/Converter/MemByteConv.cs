using System;
using System.Windows.Data;

namespace TagToImage.Converter
{
    /// <summary>
    /// Shows one tag memory byte in the memory grid's text boxes in the chosen view and reads an
    /// edited cell back. Values are the byte, AsciiView.IsChecked and HexView.IsChecked; with
    /// neither checked the byte is decimal. As in MainWindow's labels, ASCII shows bytes below 32
    /// as character 0 and hex is written "0x0A".
    /// </summary>
    public class MemByteConv : IMultiValueConverter
    {
        // The view last shown; every cell is converted again when it changes, and edits are read
        // back in it.
        private bool asciiView;
        private bool hexView;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            asciiView = values[1] is bool && (bool)values[1];
            hexView = values[2] is bool && (bool)values[2];
            if (!(values[0] is byte))
            {
                return "";
            }
            byte element = (byte)values[0];
            if (asciiView)
            {
                return element < 32 ? System.Convert.ToChar(0).ToString() : System.Convert.ToChar(element).ToString();
            }
            if (hexView)
            {
                return "0x" + string.Format("{0:x2}", element).ToUpper();
            }
            return element.ToString();
        }

        /// <summary>
        /// Text that is no byte in the current view leaves the byte unchanged.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = value as string;
            object[] result = { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
            try
            {
                if (asciiView)
                {
                    result[0] = System.Convert.ToByte(text[0]);
                }
                else if (hexView)
                {
                    result[0] = System.Convert.ToByte(text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? text.Substring(2) : text, 16);
                }
                else
                {
                    result[0] = byte.Parse(text);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
