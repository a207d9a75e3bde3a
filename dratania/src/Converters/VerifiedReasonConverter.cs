/*
 * Builds display text for a verification reason by prefixing it with the localized verified title
 * and ": "; a null value leaves just the title and separator.
 */
using System;
using System.Windows.Data;

namespace dratania.Converters
{
    public class VerifiedReasonConverter : IValueConverter
    {
        #region TwoWay

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string reas = LanguageResource.verified_title + ": " + value;
            return reas;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        #endregion
    }
}
