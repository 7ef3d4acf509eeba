using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Views
{
    /// <summary>
    /// Converts a date in the local timeline to a localized friendly-date format
    /// <para>ie today, yesterday, tomorrow, or the date</para>
    /// <para>depends on 3 arguments: the date, the display column, and the processing type</para>
    /// </summary>
    public class FriendlyDateConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a date to a friendly-date string
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 3)
                throw new ArgumentException("FriendlyDateConverter must have 3 arguments");

            // reminder: this method is invoked mulitple times, bewaare of Resource string usage due to possible re-entrancy issues, tl;dr it slow

            var isEventColumn = false;
            var turnOffRelativeDatesColumns = new[]
            {
                "StartDateTime", "VelririxStartDateTime", "EndDateTime", "VelririxEndDateTime"
            };


            if (values[0] is DateTime)
            {
                var localTime = (DateTime) values[0];
                if (values[1] is string && values[2] is string)
                {
                    var displayColumn = (string) values[1];
                    var processingType = (string) values[2];
                    if (isEventColumn && string.Equals(processingType, "Event") && turnOffRelativeDatesColumns.Contains(displayColumn))
                    {
                        return localTime.ToString("dd-MMM-yyyy");
                    }

                    var currentDate= localTime.Date;
                    var todayDate = DateTime.Now.Date;
                    if (currentDate == todayDate.AddDays(-1))
                        return Application.Current.Resources["Yesterday"];
                    if (currentDate == todayDate)
                        return Application.Current.Resources["Today"];
                    if (currentDate == todayDate.AddDays(1))
                        return Application.Current.Resources["Tomorrow"];
                    return localTime.ToString("dd-MMM-yyyy");
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
