using System;
using System.Windows.Data;

namespace TagToImage.Converter
{
    /// <summary>
    /// Places a grid or tray cell on the display canvas: values are the cell index, the margin and
    /// the spacing, and the result is margin + index * spacing. Index 2 with margin 10 and spacing
    /// 50 gives 110.
    /// </summary>
    public class PositionConv : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                return System.Convert.ToDouble(values[1]) + System.Convert.ToDouble(values[0]) * System.Convert.ToDouble(values[2]);
            }
            catch (Exception)
            {
                // An unset value (no configuration bound yet) places the item at the origin.
                return 0.0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
