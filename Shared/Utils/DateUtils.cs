/*
 * Converts between DateTime values and Unix timestamps in seconds or milliseconds, and parses two
 * text date forms. A null timestamp or date passes through the nullable conversions as null.
 * Outgoing dates are turned to UTC first, and incoming timestamps come back as UTC DateTimes.
 */
using System;
using System.Globalization;

namespace Shared.Utils
{
    /// <summary>
    /// Conversions between dates and the Unix timestamps of the server records and the content database.
    /// </summary>
    public static class DateUtils
    {
        public static long? DateTimeToUnixTimeMilliseconds(DateTime? date)
        {
            // ToUniversalTime reads an Unspecified kind as local time, so such a date is shifted
            // by the local offset before conversion.
            return date == null ? (long?)null : new DateTimeOffset(date.Value.ToUniversalTime()).ToUnixTimeMilliseconds();
        }

        public static long? DateTimeToUnixTimeSeconds(DateTime? date)
        {
            return date == null ? (long?)null : new DateTimeOffset(date.Value.ToUniversalTime()).ToUnixTimeSeconds();
        }

        public static DateTime? UnixTimeMillisecondsToDateTime(long? milliseconds)
        {
            return milliseconds == null ? (DateTime?)null : DateTimeOffset.FromUnixTimeMilliseconds(milliseconds.Value).UtcDateTime;
        }

        public static DateTime? UnixTimeSecondsToDateTime(long? seconds)
        {
            return seconds == null ? (DateTime?)null : DateTimeOffset.FromUnixTimeSeconds(seconds.Value).UtcDateTime;
        }

        public static DateTime LocalDateTimeFromUtcDateTime(DateTime utcDateTime)
        {
            // The Kind is forced to Utc first, so an Unspecified value is read as UTC rather than
            // local.
            return DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc).ToLocalTime();
        }

        public static DateTime TrimMilliseconds(DateTime date)
        {
            // Drops the sub-second ticks and keeps the Kind, so 12:00:05.789 becomes 12:00:05.000.
            return new DateTime(date.Ticks - date.Ticks % TimeSpan.TicksPerSecond, date.Kind);
        }

        /// <summary>Parses an ISO 8601 date, such as 2021-03-04T05:06:07Z; throws FormatException otherwise.</summary>
        public static DateTime ParseISO8601(string value)
        {
            // With RoundtripKind, a Z suffix gives Utc kind, an offset gives Local, and no zone
            // gives Unspecified.
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>Parses a date such as 03/04/2021 05:06:07 PM; throws FormatException otherwise.</summary>
        public static DateTime ParseMonthDayYearTimeWithSeconds(string value)
        {
            // The 12-hour forms need AM or PM and the 24-hour forms have none. For example,
            // 3/4/2021 17:06:07 matches M/d/yyyy H:mm:ss.
            return DateTime.ParseExact(value, new[] { "MM/dd/yyyy hh:mm:ss tt", "M/d/yyyy h:mm:ss tt", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy H:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
