/*
 * A binding converter that yields no data: Convert always returns null and ConvertBack always
 * returns an empty string, whatever the input.
 */
using System;
using System.Windows.Data;

namespace dratania.Converters
{
    public class TimeLineItemThemeConverter : IValueConverter
    {
        #region TwoWay

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        #endregion
    }
}
