// Stand-in for System.Json's JsonPrimitive and JsonType (the System.Json package isn't served here), with the
// members that Shared.Models.CoreModel.DataTypeConverter calls: the JSON type of a primitive value, its JSON text
// and its conversions to bool, string and int.
using System.Globalization;

namespace System.Json
{
    /// <summary>The JSON type of a value.</summary>
    public enum JsonType
    {
        String,
        Number,
        Boolean
    }

    /// <summary>A JSON string, number or boolean.</summary>
    public class JsonPrimitive
    {
        private readonly object _value;

        public JsonPrimitive(string value)
        {
            _value = value;
            JsonType = JsonType.String;
        }

        public JsonPrimitive(double value)
        {
            _value = value;
            JsonType = JsonType.Number;
        }

        public JsonPrimitive(bool value)
        {
            _value = value;
            JsonType = JsonType.Boolean;
        }

        public JsonType JsonType { get; }

        public static explicit operator bool(JsonPrimitive value) => Convert.ToBoolean(value._value, CultureInfo.InvariantCulture);

        public static explicit operator string(JsonPrimitive value) => Convert.ToString(value._value, CultureInfo.InvariantCulture);

        public static explicit operator int(JsonPrimitive value) => Convert.ToInt32(value._value, CultureInfo.InvariantCulture);

        /// <summary>The JSON text: strings quoted, booleans in lower case.</summary>
        public override string ToString()
        {
            switch (JsonType)
            {
                case JsonType.String:
                    return "\"" + ((string)_value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                case JsonType.Boolean:
                    return (bool)_value ? "true" : "false";
                default:
                    return ((double)_value).ToString("R", CultureInfo.InvariantCulture);
            }
        }
    }
}
