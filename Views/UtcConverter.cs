using System;
using System.Globalization;
using System.Windows.Data;

namespace Views
{
    /// <summary>
    /// Converts UTC to a local date
    /// <para> or local to a UTC date</para>
    /// </summary>
    public class UtcConverter : IValueConverter
    {
        /// <summary>
        /// Converts UTC data to local
        /// </summary>
        /// <param name="value">The value (utc).</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                // No time zone shift happens here: the year, month and day are kept, the time is
                // dropped and the Kind is set to Local. So 23:30 UTC on a given day becomes 00:00
                // local on that same day.
                var dt = (DateTime) value;
                // NOTE: do not convert local to utc, since that could cause day boundary issues, use DayConverter instead
                return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Local);
            }
            return null;
        }

        /// <summary>
        /// Converts local data to UTC
        /// </summary>
        /// <param name="value">The value (local).</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                // The reverse stamps Utc on midnight of the same day. A round trip therefore keeps
                // the day and always loses the time of day.
                var dt = (DateTime)value;
                // NOTE: do not convert local to utc, since that could cause day boundary issues, use DayConverter instead
                return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Utc);
            }
            return null;
        }
    }
}
