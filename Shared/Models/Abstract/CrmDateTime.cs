/*
 * UTC timestamp convertible to and from Unix seconds, keeping the time of day.
 */
using System;

namespace Shared.Models.Abstract
{
  public class CrmDateTime
  {
    private DateTime? _dt;

    public CrmDateTime(long? ticks)
    {
      if (!ticks.HasValue)
      {
        return;
      }

      // Input is Unix seconds, so 90000 becomes 01:00 on 1 Jan 1970 UTC.
      _dt = DateTimeOffset.FromUnixTimeSeconds(ticks.Value).UtcDateTime;
    }

    public CrmDateTime(DateTime dateTime)
    {
      // Non-UTC values go through ToUniversalTime, which treats Unspecified as local time.
      _dt = dateTime.Kind == DateTimeKind.Utc ? dateTime : dateTime.ToUniversalTime();
    }

    /// <summary>
    /// Returns whole Unix seconds, so any fraction of a second is dropped; null when built from a
    /// null value.
    /// </summary>
    public long? Ticks()
    {
      DateTimeOffset? dto = _dt;

      return dto?.ToUnixTimeSeconds();
    }

    public DateTime? ToDateTime()
    {
      return _dt;
    }
  }
}
