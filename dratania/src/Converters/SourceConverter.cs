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
            string source = value.ToString();
            // Example: "<a href='x'>Web</a>" gives "Web"; a text with no tag is kept as it is.
            int start = source.IndexOf('>') + 1;
            int end = source.LastIndexOf('<');
            if (end >= start)
                source = source.Substring(start, end - start);

            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        #endregion
    }
}
