/*
 * Shortens text for a display binding: a string whose StringHelper.stringLength is over 20 comes
 * back as its first 15 characters plus "...", and shorter strings come back unchanged. ConvertBack
 * always returns an empty string.
 */
using System;
using System.Windows.Data;
using dratania.Models;

namespace dratania.Converters
{
    public class DraftContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string originalText = value as string;
            if (StringHelper.stringLength(originalText) > 20)
            {
                return originalText.Substring(0, 15) + "...";
            }
            return originalText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
