/*
 * Converts a loosely typed field value, which may be a plain CLR value or a Newtonsoft JToken,
 * into the CLR type named by a ModelConstants.PropertyDataType. AsType is the only public entry
 * point and picks one private helper per data type. Both date types share one path that first
 * reduces the input to a long, which LongToDateTime then reads as seconds or milliseconds since
 * the Unix epoch.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Models
{
    public static class DataTypeConverter
    {
        /// <summary>
        /// Date asks for a UTC result and DateTime for local time. Number, and every data type
        /// without a case (Default, List, Unset), gets the value back untouched. A Reference field
        /// whose name ends in "_velririx" yields a JObject or null; any other Reference field
        /// yields a string.
        /// </summary>
        public static object AsType(string fieldName, object value, ModelConstants.PropertyDataType type)
        {
            switch (type)
            {
                case ModelConstants.PropertyDataType.String:
                    return AsString(value);
                case ModelConstants.PropertyDataType.Boolean:
                    return AsBoolean(value);
                case ModelConstants.PropertyDataType.Date:
                    return AsDateTime(value, true);
                case ModelConstants.PropertyDataType.DateTime:
                    return AsDateTime(value, false);
                case ModelConstants.PropertyDataType.Long:
                    return AsLong(value);
                case ModelConstants.PropertyDataType.Double:
                    return AsDouble(value);
                case ModelConstants.PropertyDataType.Number:
                    return AsNumber(value);
                case ModelConstants.PropertyDataType.Reference:
                    return fieldName.EndsWith("_velririx") ? AsJson(value) : AsString(value); //our json should resolve in value field
                                                                                         // the other IDs should be Id field so keep them as string
                default:
                    return value; // trust that type is correct
            }
        }

        /// <summary>
        /// Only a bool, a Boolean JToken, a string or an int is converted; anything else gives
        /// false, including null and a JToken holding the text "true". A string goes through
        /// bool.Parse, so "True" works but "1" or "yes" throws FormatException. An int counts as
        /// true only when it equals 1, so 2 gives false.
        /// </summary>
        private static bool AsBoolean(object value)
        {
            switch (value)
            {
                case bool b:
                    return b;
                case JToken obj when obj.Type == JTokenType.Boolean:
                    return ((JToken)obj).ToObject<bool>();
                case string str:
                    return bool.Parse(str.ToString());
                case int intValue:
                    return intValue == 1;
                default:
                    return false;
            }
        }

        private static string AsString(object value)
        {
            // A JSON null token is treated like a real null, so callers get null rather than the
            // token's text form.
            return value == null || (value is JToken token && token.Type == JTokenType.Null) ? null : value.ToString();
        }

        private static object AsNumber(object value)
        {
            return value;
        }

        private static DateTime? AsDateTime(object value, bool inUtc)
        {
            if (value == null || (value is JToken && ((JToken)value).Type == JTokenType.Null))
            {
                return null;
            }
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            // A JToken is narrowed to a string or long first. A token of any other type, such as a
            // Float or an already parsed Date, leaves this null and the method returns null.
            // Non-token values pass on as they are, and only a string, long or int survives the
            // switch below.
            object longOrStingObj = null;
            if (value is JToken token)
            {
                if (token.Type == JTokenType.String)
                {
                    longOrStingObj = token.ToObject<string>(); // long values are represented as string.
                }
                else if (token.Type == JTokenType.Integer)
                {
                    longOrStingObj = token.ToObject<long>(); // small values are represented as long.
                }
            }
            else
            {
                longOrStingObj = value;
            }

            long? longValue = null;
            switch (longOrStingObj)
            {
                case string str:
                    // Text that is not a whole number, such as an ISO date string, fails TryParse
                    // and yields null rather than throwing.
                    if (long.TryParse(str, out long longValueFromString))
                    {
                        longValue = longValueFromString;
                    }
                    break;
                case long lngValue:
                    longValue = lngValue;
                    break;
                case int intValue:
                    longValue = (long)intValue;
                    break;
            }

            return longValue != null ? LongToDateTime((long)longValue, inUtc) : (DateTime?)null;
        }

        private static DateTime LongToDateTime(long longValue, bool inUtc)
        {
            // Values up to 9999999999 are read as seconds, so 1600000000 becomes 1600000000000 ms;
            // anything larger, such as 1600000000000, is already milliseconds. Negative values
            // also take the seconds branch.
            if (longValue <= 9999999999) //(s)econds since epoch, good until year 2286
            {
                if (!inUtc)
                    return DateTimeOffset.FromUnixTimeMilliseconds(longValue * 1000).LocalDateTime;
                else
                    return DateTimeOffset.FromUnixTimeMilliseconds(longValue * 1000).UtcDateTime;
            }
            else //ms since epoch, everything else
            {
                if (!inUtc)
                    return DateTimeOffset.FromUnixTimeMilliseconds(longValue).LocalDateTime;
                else
                    return DateTimeOffset.FromUnixTimeMilliseconds(longValue).UtcDateTime;
            }
        }

        private static long AsLong(object value)
        {
            // Convert.ToInt64 returns 0 for null and throws on text that is not a whole number or
            // on values out of range.
            return Convert.ToInt64(value);
        }

        private static double AsDouble(object value)
        {
            return Convert.ToDouble(value);
        }

        private static JObject AsJson(object value)
        {
            return value is JObject jsonObject ? jsonObject : null;
        }
    }
}
