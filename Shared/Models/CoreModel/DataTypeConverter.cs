/*
 * Converts loosely typed incoming values (plain CLR values, strings, System.Json primitives and
 * Newtonsoft JObjects) into the CLR type that a PropertyDataType calls for. AsType is the only
 * entry point besides SecondsSinceEpoch; it picks one private converter per type. Most converters
 * return null rather than throw when input cannot be read, but AsDate throws once every parse
 * attempt has failed. The shared BooleanTrue and BooleanFalse token lists decide how words like
 * "yes" or "0" become booleans and numbers.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Support;
using System.Json;
using Shared.Utils;
using System.Collections.Generic;
using static Shared.Models.ModelConstants;

namespace Shared.Models.CoreModel
{
    public static class DataTypeConverter
    {
        /// <summary>
        /// Tokens are lowercase: AsBoolean lowercases its input before looking it up, while
        /// AsNumber compares the string as given.
        /// </summary>
        private static readonly ImmutableList<string> BooleanTrue =
            (new List<string> {"1", "true", "yes"}).ToImmutableList();

        private static readonly ImmutableList<string> BooleanFalse =
            (new List<string> {"0", "false", "no"}).ToImmutableList();

        /// <summary>
        /// fieldName matters only for Reference values; any type not listed falls to the default
        /// branch and the value comes back unchanged.
        /// </summary>
        public static object AsType(string fieldName, object value, PropertyDataType type)
        {
            switch (type)
            {
                case PropertyDataType.String:
                    return AsString(value);
                case PropertyDataType.Boolean:
                    return AsBoolean(value);
                case PropertyDataType.Date:
                case PropertyDataType.DateTime:

                    // A date may arrive wrapped in an object, so the first property's value is
                    // used instead, e.g. {"v":1500000000} becomes "1500000000" before AsDate sees
                    // it.
                    if (value is string valueString)
                    {
                        if (valueString.StartsWith("{") && valueString.EndsWith("}"))
                        {
                            value = (JObject.Parse(value.ToString()).PropertyValues().First()).ToString();
                        }
                    }
                    else if (value is JObject valueJObject)
                    {
                        value = (valueJObject.PropertyValues().First()).ToString();
                    }

                    // The Date type asks AsDate for UTC, and DateTime asks for local time; this
                    // only matters for numeric epoch input.
                    return type == PropertyDataType.DateTime ? AsDate(value, false) : AsDate(value, true);
                case PropertyDataType.Long:
                    return AsLong(value);
                case PropertyDataType.Double:
                    return AsDouble(value);
                case PropertyDataType.Number:
                    return AsNumber(value);
                case PropertyDataType.Reference:
                    // Only fields with this suffix may carry an object; any other Reference field,
                    // and any suffixed string that matches no branch below, falls through to
                    // AsString.
                    if (fieldName.EndsWith("_velririx"))
                    {
                        if (value is JObject)
                        {
                            return value;
                        }

                        var stringValue = value as string;
                        if (stringValue == null || string.IsNullOrWhiteSpace(stringValue))
                            return null;
                        if (stringValue.StartsWith("{\""))
                            return AsJson(value);
                        // Turns a brace string without quotes into JSON: "{a: 1, b: 2}" loses its
                        // spaces, then every key and value is quoted, giving {"a":"1","b":"2"}, so
                        // all values end up as strings.
                        if (stringValue.StartsWith("{") && stringValue.EndsWith("}") && !stringValue.Contains("\""))
                        {
                            stringValue = stringValue.Replace(" ", string.Empty)
                                .Replace(":", "\":\"")
                                .Replace(",", "\",\"")
                                .Replace("{", "{\"")
                                .Replace("}", "\"}");
                            return AsJson(stringValue);
                        }
                    }

                    return AsString(value);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Returns null for anything it cannot read: an int, a non-boolean JSON primitive, or a
        /// word outside both lists such as "maybe".
        /// </summary>
        private static bool? AsBoolean(object value)
        {
            if (value == null) return null;
            if (value is bool) return (bool) value;
            if (value is JsonPrimitive jsonPrimitive)
            {
                return jsonPrimitive.JsonType == JsonType.Boolean ? (bool) jsonPrimitive : (bool?) null;
            }

            if (value is string s)
            {
                var lowercaseValue = s.ToLowerInvariant();
                // Lowercased first, so "YES" and "True" both give true.
                if (BooleanTrue.Contains(lowercaseValue))
                    return true;
                return BooleanFalse.Contains(lowercaseValue) ? false : (bool?) null;
            }

            if (value is long) return (long) value != 0;
            if (value is double) return Math.Abs((double) value) > 0;

            return null;
        }

        private static string AsString(object value)
        {
            // Null and values whose text is empty both come back as null rather than "".
            if (string.IsNullOrEmpty(value?.ToString())) return null;
            if (value is JsonPrimitive jsonPrimitive) return (string) jsonPrimitive;
            if (value is float) return $"{(float) value}";
            if (value is double) return $"{(double) value}";
            return value.ToString();
        }

        /// <summary>
        /// Narrowing casts: a double 3.9 becomes 3, and a long outside int range does not keep its
        /// value.
        /// </summary>
        private static int? AsNumber(object value)
        {
            if (value == null) return null;
            if (value is long) return (int) (long) value;
            if (value is int) return (int) value;
            if (value is short) return (short) value;
            if (value is double) return (int) (double) value;
            if (value is float) return (int) (float) value;
            if (value is JsonPrimitive && ((JsonPrimitive) value).JsonType == JsonType.Number)
                return (int) (JsonPrimitive) value;
            if (value is string stringValue)
            {
                if (String.IsNullOrEmpty(stringValue)) return null;
                // Case-sensitive here: "true" gives 1, but "True" goes on to int.Parse, fails and
                // gives null.
                if (BooleanTrue.Contains(stringValue)) return 1;
                if (BooleanFalse.Contains(stringValue)) return 0;
                try
                {
                    return int.Parse(stringValue);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return value is bool ? ((bool) value ? 1 : 0) : (int?) null;
        }

        /// <summary>
        /// Tries, in order: a DateTime as is, a numeric string as an epoch, ISO 8601, then a
        /// month-day-year form; if none fits, it throws.
        /// </summary>
        private static DateTime? AsDate(object value, bool inUtc)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString()))
                return null;
            
            if (value is DateTime) return (DateTime) value;
            
            // A JSON string's ToString keeps its surrounding quotes, which are stripped; a JSON
            // number is turned into its string form so the string branch below handles it.
            if (value is JsonPrimitive jsonPrimitive)
            {
                if (jsonPrimitive.JsonType == JsonType.String)
                    // remove quotes
                    value = jsonPrimitive.ToString().Replace("\"", "");
                else if (jsonPrimitive.JsonType == JsonType.Number)
                    value = (string) jsonPrimitive;
            }

            long? valueNumber = null;

            if (value is string valueString)
            {
                // remove quotes
                if (valueString.Contains("\""))
                {
                    valueString = valueString.Replace("\"", "");
                }

                // Fractions are cut off by the cast: "1500000000.7" is read as 1500000000 seconds.
                if (Double.TryParse(valueString, out var doubleValue))
                {
                    return NumberToDate((long) doubleValue, inUtc);
                }
                
                if (long.TryParse(valueString, out var number))
                {
                    return NumberToDate(number, inUtc);
                }

                try
                {
                    return DateUtils.ParseISO8601(valueString);
                }
                catch (Exception)
                {
                    try
                    {
                        return DateUtils.ParseMonthDayYearTimeWithSeconds(valueString);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            valueNumber = long.Parse(valueString);
                            return NumberToDate(valueNumber, inUtc);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            else if (value is long valueLong)
            {
                return NumberToDate(valueLong, inUtc);
            }

            if (valueNumber.HasValue)
            {
                return NumberToDate(valueNumber, inUtc);
            }

            throw new InvalidOperationException($"Cannot convert {value.GetType()} {value} to DateIme!");
        }
        
        /// <summary>
        /// Values up to 9999999999 are taken as seconds and scaled to milliseconds; larger ones are
        /// already milliseconds. So 1500000000 is read as seconds, while 1500000000000 is read as
        /// milliseconds, and both give the same instant.
        /// </summary>
        private static DateTime? NumberToDate(long? value, bool inUtc)
        {
            if (!value.HasValue) return null;
            if (value <= 9999999999)
            {
                value *= 1000;
                return inUtc ? DateTimeOffset.FromUnixTimeMilliseconds(value.Value).UtcDateTime : DateTimeOffset.FromUnixTimeMilliseconds(value.Value).LocalDateTime;
            }

            return inUtc ? DateTimeOffset.FromUnixTimeMilliseconds(value.Value).UtcDateTime : DateTimeOffset.FromUnixTimeMilliseconds(value.Value).LocalDateTime;
        }

        /// <summary>
        /// Anything other than a long goes through its text form, so a boxed int or "42" works,
        /// while null or "4.2" gives null.
        /// </summary>
        private static long? AsLong(object value)
        {
            if (value is long) return (long) value;

            if (long.TryParse(value?.ToString(), out var result))
                return result;

            return null;
        }

        /// <summary>
        /// Parses the text with the current culture's number format, so the decimal separator
        /// depends on the machine's settings.
        /// </summary>
        private static double? AsDouble(object value)
        {
            if (value is double) return (double) value;

            if (double.TryParse(value?.ToString(), out var result))
                return result;

            return null;
        }

        private static JObject AsJson(object value)
        {
            if (value == null || ModelProperty.IsEmpty(value?.ToString())) return null;
            if (value is string && !string.IsNullOrWhiteSpace(value.ToString()))
            {
                // older versions saved new lines, so clear it out
                value = value.ToString().Replace("\r", string.Empty)
                    .Replace("\n", string.Empty);
            }
   
            try
            {
                // Any JSON that parses but is not an object, such as an array or a number, gives
                // null, as does text that fails to parse.
                var jObject = JToken.Parse(value?.ToString());
                return jObject.Type == JTokenType.Object ? jObject.Value<JObject>() : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Counts whole milliseconds from the Unix epoch, ignoring the date's Kind, then divides by
        /// 1000, truncating toward zero: 1.999 seconds after the epoch gives 1.
        /// </summary>
        public static long SecondsSinceEpoch(DateTime date)
        {
            return ((long)(date - new DateTime(1970, 1, 1)).TotalMilliseconds) / 1000;
        }
    }
}
