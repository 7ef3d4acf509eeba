/*
 * Converts field values between their stored text form and typed values: Parse reads text
 * according to a data type name, and ObjectToString writes values back, with strings quoted and
 * dates as Unix seconds. Helpers cover quoting, decimal scale and prefix or suffix removal.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

namespace Shared.Models.Abstract
{
  public static class DataUtils
  {
    /// <summary>
    /// Markers looked for in lower-cased text to decide whether a field holds HTML.
    /// </summary>
    public static readonly string[] HtmlTags = new[] { "</", "/>", "<br", "<col", "<img", "<hr", "<input", "<link", "<param" };

    /// <summary>
    /// Dividing by one written with 28 decimal places drops trailing zeros from the scale, so
    /// 1.500m becomes 1.5m with the same value.
    /// </summary>
    public static decimal Normalize(this decimal value)
    {
      return value / 1.0000000000000000000000000000m;
    }

    public static string EnQuote(this string s)
    {
      return '"' + s + '"';
    }

    /// <summary>
    /// Removes exactly one pair of surrounding quotes when both ends have one, so ""a"" becomes
    /// "a"; otherwise every leading or trailing quote is trimmed, so "abc becomes abc and a lone
    /// quote becomes empty.
    /// </summary>
    public static string DeQuote(string s)
    {
      return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"'
        ? s.Substring(1, s.Length - 2)
        : s.Trim('"');
    }

    /// <summary>
    /// Null or empty text gives null for every data type; unknown types are parsed as a JSON token.
    /// </summary>
    public static object Parse(string s, string dataType)
    {
      if (string.IsNullOrEmpty(s))
      {
        return null;
      }

      switch (dataType)
      {
        case "string":
        case "picklist":
        case "multipicklist":
        case "url":
        case "phone":
        case "email":
        case "textarea":
        case "html":
          {
            // Text types are de-quoted only when quoted at both ends, so a value with one stray
            // quote comes back unchanged.
            if (!s.StartsWith("\"") || !s.EndsWith("\""))
            {
              return s;
            }

            return DeQuote(s);
          }

        case "date":
          {
            // Digits before any '.' are taken as Unix seconds, so "1700000000.5" uses 1700000000
            // and is cut to its UTC date; other text goes through culture-sensitive
            // DateTime.TryParse and is converted to UTC without being cut to midnight.
            if (!long.TryParse(s.Split('.')[0], out long ticksDate))
            {
              if (DateTime.TryParse(s, out DateTime date))
              {
                return date.ToUniversalTime();
              }

              return null;
            }

            return new CrmDate(ticksDate).ToDateTime();
          }

        case "datetime":
          {
            if (!long.TryParse(s.Split('.')[0], out long ticksDatetime))
            {
              if (DateTime.TryParse(s, out DateTime datetime))
              {
                return datetime.ToUniversalTime();
              }

              return null;
            }

            return new CrmDateTime(ticksDatetime).ToDateTime();
          }

        case "currency":
          // Quoted amounts are de-quoted before parsing, and trailing zeros are dropped;
          // unparseable text gives null.
          return decimal.TryParse(s.StartsWith("\"") && s.EndsWith("\"") ? DeQuote(s) : s, out decimal c)
            ? c.Normalize()
            : (decimal?)null;

        case "boolean":
          // Integer text is true only for 1, so "0" and "2" are both false; otherwise true or
          // false in any case is accepted, and anything else gives null.
          return int.TryParse(s, out int i)
            ? i == 1
            : bool.TryParse(s, out bool r)
              ? r
              : (bool?)null;

        case "reference":
          // The text must be a JSON object; parsing throws otherwise.
          return JObject.Parse(s).ToObject<AmoReference>();

        case "int":
          // Yields a long, not an int.
          return long.TryParse(s, out long n)
            ? n
            : (long?)null;

        case "percent":
        case "double":
          return double.TryParse(s.StartsWith("\"") && s.EndsWith("\"") ? DeQuote(s) : s, out double l)
            ? l
            : (double?)null;

        default:
          return JToken.Parse(s);
      }
    }

    /// <summary>
    /// Reverse of Parse: strings are quoted and an empty string gives null, booleans become 1 or 0,
    /// CrmDate, CrmDateTime and DateTime become Unix seconds, references become JSON, and anything
    /// else uses ToString. So abc is stored with quotes around it, and Parse with type string
    /// returns abc again.
    /// </summary>
    public static string ObjectToString(object value, string dataType)
    {
      if (value == null)
      {
        return null;
      }

      if (value is string str)
      {
        return string.IsNullOrEmpty(str)
          ? null
          : EnQuote(str);
      }

      if (value is bool tf)
      {
        return (tf ? 1 : 0).ToString();
      }

      if (value is CrmDate d)
      {
        return d.Ticks()?.ToString();
      }

      if (value is CrmDateTime dt)
      {
        return dt.Ticks()?.ToString();
      }

      // A DateTime keeps its time of day here, even when it is meant for a date field.
      if (value is DateTime dateTime)
      {
        return new CrmDateTime(dateTime).Ticks()?.ToString();
      }

      if (value is AmoReference)
      {
        return JObject.FromObject(value).ToString();
      }

      return value.ToString();
    }

    /// <summary>
    /// Strips one leading occurrence only; a null or empty prefix returns the text unchanged.
    /// </summary>
    public static string RemovePrefix(this string text, string prefix)
    {
      if (string.IsNullOrEmpty(prefix))
      {
        return text;
      }

      return text.StartsWith(prefix)
        ? text.Substring(prefix.Length)
        : text;
    }

    /// <summary>
    /// Strips one trailing occurrence, so "Name__c" with "__c" gives "Name"; a null or empty suffix
    /// returns the text unchanged.
    /// </summary>
    public static string RemoveSuffix(this string text, string suffix)
    {
      if (string.IsNullOrEmpty(suffix))
      {
        return text;
      }

      return text.EndsWith(suffix)
        ? text.Substring(0, text.Length - suffix.Length)
        : text;
    }
  }
}
