/*
 * Formats a creation timestamp relative to now. Within the same hour and under 30 minutes it shows
 * minutes ago; on the same day it shows today's time; older dates get a short year-month-day form.
 * ConvertBack returns an empty string.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace dratania.Converters
{
    public class CreateAtConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws here. A string not in the exact pattern makes ParseExact throw
            // FormatException.
            string _value =  value.ToString();

            DateTime now = DateTime.Now;
            //Fri Jul 22 23:02:26 +0800 2011
             DateTime createdAt = DateTime.ParseExact(_value, "ddd MMM dd HH:mm:ss zzz yyyy",
                     CultureInfo.InvariantCulture);

             // For example, created at 23:02 and now 23:15 gives 13, shown as "13分钟前". The same
             // day in an earlier hour falls to the next branch, such as "今天9:05".
             if (now.Date == createdAt.Date && now.Hour == createdAt.Hour && now.Minute - createdAt.Minute < 30)
             {
                 int min = now.Minute - createdAt.Minute;
                 // A creation time in the same minute, or one ahead of the clock, shows as one
                 // minute.
                 if (min <= 0)
                 {
                     _value = "1分钟前";
                 }
                 else
                 {
                    _value = min.ToString() + "分钟前";
                 }

             }
             else if (now.Date == createdAt.Date)
             {
                 _value = "今天" + createdAt.Hour.ToString() + ":" + string.Format("{0:D2}", createdAt.Minute);
             }
             else
             {

                 // Older posts show a two-digit year with unpadded month and day, e.g. 2011-07-05
                 // becomes "11-7-5".
                 _value = createdAt.Year.ToString().Substring(2, 2) + "-" + createdAt.Month.ToString() + "-" + createdAt.Day.ToString();
             }
           
            return _value;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
