/*
 * Appends the followers suffix to the bound value's text. A null value throws on ToString, and
 * ConvertBack returns an empty string.
 */
using System;
using System.Windows.Data;

namespace dratania.Converters
{
    public class FollowerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _value =  value.ToString();
            _value += "粉丝";
            return _value;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
