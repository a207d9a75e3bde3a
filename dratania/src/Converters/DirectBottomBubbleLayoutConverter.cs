/*
 * Aligns a message bubble by comparing the bound uid string with the decoded uid of the current
 * account: a match goes right, anything else goes left.
 */
namespace dratania.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using dratania.Models;

    public class DirectBottomBubbleLayoutConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a string becomes null before the comparison.
            string uid = value as string;
            if (uid == Account.Decode(App.Accounts.CurrentUser.Uid))
                return HorizontalAlignment.Right;
            return HorizontalAlignment.Left;

        }
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // ConvertBack never restores an alignment; it returns an empty string.
            return "";
        }
    }
}
