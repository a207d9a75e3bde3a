using System;
using System.Windows.Data;

namespace dratania.Converters
{
    /// <summary>
    /// Extracts the app name from a source anchor tag, using the same rule as
    /// RawStatus.GetSourceUI.
    /// </summary>
    public class SourceConverter : IValueConverter
    {
        #region IValueConverter 成员
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //解析来源
            string url = value.ToString();
            // Example: "<a href='x'>Web</a>" gives "Web"; a text with no tag is kept as it is.
            int start = url.IndexOf('>') + 1;
            int end = url.LastIndexOf('<');
            if (end >= start)
                url = url.Substring(start, end - start);

            return url;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        #endregion
    }
}
