/*
 * A one-way WPF value converter. It renders a DateTime as a resource-supplied yesterday, today or
 * tomorrow prefix plus a 12-hour time, or as a day-month-year date with a prefix for other days.
 * Any non-DateTime input, including null, yields null.
 */
using System;
using System.Globalization;

namespace Views.Field
{
    public class FriendlyDateTimeConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;

                // The single quotes make ToString copy the resource text literally. Example: today
                // at 14:05 gives the TodayAt text followed by 02:05 and the current culture's PM
                // designator; the culture argument is not used.
                if (date.Date == DateTime.Today.AddDays(-1))
                    return date.ToString(string.Format("'{0}' hh:mm tt", System.Windows.Application.Current.Resources["YesterdayAt"]));
                if (date.Date == DateTime.Today)
                    return date.ToString(string.Format("'{0}' hh:mm tt", System.Windows.Application.Current.Resources["TodayAt"]));
                if (date.Date == DateTime.Today.AddDays(1))
                    return date.ToString(string.Format("'{0}' hh:mm tt", System.Windows.Application.Current.Resources["TomorrowAt"]));
                else
                    return date.ToString(string.Format("dd-MMM-yyyy '{0}' hh:mm tt", System.Windows.Application.Current.Resources["CustomDateAt"]));
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
