/*
 * Maps a bound bool to the follow button label: false shows "关注" and true shows "取消关注". A null or
 * non-bool value throws on the cast.
 */
using System;
using System.Windows.Data;

namespace dratania.Converters
{
    public class FriendsOnePeople : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool _value = (bool)value;
            if (!_value)
            {
                return "关注";
            }
            else
            {
                return "取消关注";
            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
