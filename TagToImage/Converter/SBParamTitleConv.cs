using System;
using System.Windows.Data;

namespace TagToImage.Converter
{
    /// <summary>
    /// This converter converts the sandbox label titles from the given unit and a
    /// single character to a string
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class SBParamTitleConv : IValueConverter
    {
        /// <summary>
        /// The parameter comes first: parameter "W" with value "12" gives "W: 12". Both must be
        /// non-null, or ToString throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter.ToString() + ": " + value.ToString();
        }

        /// <summary>
        /// Returns the value unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }      
    }
}
