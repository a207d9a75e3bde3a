/*
 * Picks the top bubble style from application resources by comparing the bound uid with the
 * current account's decoded uid: Direct_bg1_3 on a match, Direct_bg_1 otherwise.
 */
namespace dratania.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using dratania.Models;

    public class DirectTopBubbleStyleConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string uid = value as string;
            // This is the same comparison as the other bubble converters, so all bubbles of one
            // message agree on the sender side.
            if (uid == Account.Decode(App.Accounts.CurrentUser.Uid))
                return Application.Current.Resources["Direct_bg1_3"] as Style;
            return Application.Current.Resources["Direct_bg_1"] as Style;

        }
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
