/*
 * Inverts a bound Visibility: Visible yields Collapsed and any other value yields Visible, letting
 * one element show only while its partner is hidden.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace dratania.Converters
{
    public class VisibilityMutexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((Visibility)value == Visibility.Visible)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
