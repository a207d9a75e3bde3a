/*
 * Maps an integer verification type to one of four Style resources in the application's resources:
 * -1 and any unlisted value get "V_1", 0 gets "V0", 1 through 7 share "V17", and 220 gets "V220".
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace dratania.Converters
{
    public class VerifiedTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed Int32; a null, long or string value throws instead
            // of falling to the default style.
            Int32 verifiedType = (Int32)value;
            switch (verifiedType)
            {
                case -1:
                    return Application.Current.Resources["V_1"] as Style;
                case 0:
                    return Application.Current.Resources["V0"] as Style;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    return Application.Current.Resources["V17"] as Style;
                case 220:
                    return Application.Current.Resources["V220"] as Style;
                default:
                    return Application.Current.Resources["V_1"] as Style;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
