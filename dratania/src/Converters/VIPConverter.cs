/*
 * Converts a bool into a Visibility, so true shows the bound element and false collapses it and
 * frees its layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace dratania.Converters
{
    public class VIPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or is not a bool, so this
            // converter is only usable on bool properties.
            bool isVip = (bool)value;
            return isVip ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        public VIPConverter()
        {

        }
    }
}
