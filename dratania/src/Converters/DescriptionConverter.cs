/*
 * Prefixes the bound value with the localized info title and a colon, for one-way display;
 * ConvertBack returns an empty string.
 */
using System;
using System.Windows.Data;

namespace dratania.Converters
{
    public class DescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string newvalue = LanguageResource.info_title + ": " + value;
            return newvalue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
