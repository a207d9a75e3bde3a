/*
 * Turns a count given as a string into a visibility, so an element shows only when the count is
 * above zero. Converting back always returns an empty string.
 */
using System;
using System.Windows.Data;

namespace dratania.Converters
{
    public class NotifyCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string count = value as string;
            // The value must be a string holding an integer: "3" gives Visible, while "0" or "-1"
            // gives Collapsed. A value that is not a string becomes null here, and Int32.Parse
            // then throws.
            if (Int32.Parse(count) > 0)
            {
                return System.Windows.Visibility.Visible;
            }
            else {
                return System.Windows.Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
