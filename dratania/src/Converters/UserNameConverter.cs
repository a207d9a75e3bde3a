/*
 * Shortens a bound name for display: text longer than six characters is cut to its first five and
 * given "...", so "abcdefg" becomes "abcde..." while "abcdef" passes through unchanged.
 */
using System;
using System.Windows.Data;

namespace dratania.Converters
{

    public class UserNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _userName = (value).ToString();
            if (_userName.Length >6)
            {
                _userName = _userName.Remove(5);
                _userName += "...";
            }
            return _userName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }

}
