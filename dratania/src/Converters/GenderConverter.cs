/*
 * Converts a stored gender code into display text for binding. "m" and "f" each map to their own
 * label, and every other value maps to a third label. Converting back always returns an empty
 * string, so the mapping works in one direction only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Globalization;
using Microsoft.Phone.Controls;

namespace dratania.Converters
{
    public class GenderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string gender= value.ToString();
            switch (gender)
            {
                case "m":
                    gender = "男";
                    break;
                case "f":
                    gender = "女";
                    break;
                // Matching is exact and case-sensitive, so codes such as "M" or "F" also land
                // here.
                default:
                    gender = "保密";
                    break;
            }
            return gender;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
