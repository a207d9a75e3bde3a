/*
 * Picks the middle bubble style from application resources by comparing the bound uid with the
 * current account's decoded uid: Direct_bg1_2 on a match, Direct_bg_2 otherwise.
 */
namespace dratania.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using dratania.Models;

    public class DirectMidBubbleStyleConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value becomes null here.
            string uid = value as string;
            if (uid == Account.Decode(App.Accounts.CurrentUser.Uid))
                return Application.Current.Resources["Direct_bg1_2"] as Style;
            return Application.Current.Resources["Direct_bg_2"] as Style;

        }
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // ConvertBack returns an empty string rather than a uid.
            return "";
        }
    }
}
