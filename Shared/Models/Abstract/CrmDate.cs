/*
 * Date-only value stored as UTC midnight, convertible to and from Unix seconds.
 */
using System;

namespace Shared.Models.Abstract
{
  public class CrmDate
  {
    private DateTime? _dt;

    public CrmDate(long? ticks)
    {
      if (!ticks.HasValue)
      {
        return;
      }

      // Input is Unix seconds, not DateTime ticks, and the time is dropped: 90000 (01:00 on 1 Jan
      // 1970 UTC) is stored as midnight, so Ticks() then returns 0.
      _dt = DateTimeOffset.FromUnixTimeSeconds(ticks.Value).UtcDateTime.Date;
    }

    public CrmDate(DateTime dateTime)
    {
      // Local and Unspecified values go through ToUniversalTime first, which treats Unspecified as
      // local time, and only then are cut to the UTC date.
      _dt = dateTime.Kind == DateTimeKind.Utc ? dateTime.Date : dateTime.ToUniversalTime().Date;
    }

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
