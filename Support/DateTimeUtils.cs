using System;
using System.Globalization;

namespace Support
{
  /// <summary>
  /// Unix timestamps (seconds) of the assistant's chat and their friendly display.
  /// </summary>
  public static class DateTimeUtils
  {
    public static long UnixTimestamp(DateTime utcDateTime)
    {
      // The kind is forced to Utc without conversion, so the argument must already hold UTC time.
      return new DateTimeOffset(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc)).ToUnixTimeSeconds();
    }

    public static DateTime UnixTimestampToDateTime(long timestamp)
    {
      // The result is in local time, so UnixTimestamp must not be handed its result without first
      // converting it back to UTC.
      return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
    }

    /// <summary>The time alone for today, the day and time otherwise.</summary>
    public static string FriendlyDateTimeFormat(DateTime dateTime)
    {
      var shortTime = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
      // The same local date as today shows only the short time. Another day in the same year adds
      // the month and day, and another year adds the year as well.
      var format = dateTime.Date == DateTime.Today ? "t" : dateTime.Year == DateTime.Today.Year ? "MMM d, " + shortTime : "MMM d yyyy, " + shortTime;
      return dateTime.ToString(format, CultureInfo.CurrentCulture);
    }
  }
}
