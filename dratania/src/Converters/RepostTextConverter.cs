using System;
using System.Windows.Data;

namespace dratania.Converters
{
    public class RepostTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or empty text yields an empty string.
            string _value = value as string;
            string str = string.Empty;
            if (_value != null && _value != string.Empty)
            {
                // Keeps only the reposter's own words before the first "//@", or the whole text when
                // it has no marker (-1). If the text starts with "//@" (index 0), the fixed
                // "转发微博" is shown instead.
                int startIndex = _value.IndexOf("//@");
                if (startIndex > 0)
                {
                    str = _value.Substring(0, startIndex);
                }
                else if (startIndex < 0)
                {
                    str = _value;
                }
                else
                {
                    str = "转发微博";
                }
            }
            return str;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
