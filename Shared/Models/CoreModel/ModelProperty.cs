/*
 * Holds one named JSON value as a Newtonsoft JProperty, together with a cached JSON text of that
 * value that is used for emptiness checks, equality and change detection. Writes through
 * SetValue(object) turn a CLR value into a new JProperty in PropertyDataTypeToJObject, and they
 * replace the stored state only when the compact serialized text differs from the cache. Reads
 * through GetValue(PropertyDataType) branch on the requested type, parse the token's text into a
 * CLR value, and pass the result to DataTypeConverter.AsType. The child-table lookup and label
 * members throw NotSupportedException, and the merged id is fixed at 0. SearchIndexDetails decides
 * which string fields get indexed by checking them against an exclusion list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Models.Model;
using Shared.Utils;
using Support;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using static Shared.Models.ModelConstants;

namespace Shared.Models.CoreModel
{
    public class ModelProperty : IRecordInChildTable, IModelField
    {
        /// <summary>
        /// The live token. Every value accessor reads through it, and GetValue(PropertyDataType)
        /// rebuilds it from _jsonString when it is null.
        /// </summary>
        private JProperty _property;
        private string _key;
        private string _parentId;
        /// <summary>
        /// Cached JSON text of _property. Each setter must refresh it, because IsEmpty, Equals and
        /// the change check in SetValue(object) compare this string and do not look at the token.
        /// </summary>
        private string _jsonString;
        /// <summary>
        /// Cached texts that count as empty: JSON null, an empty object, and an empty quoted
        /// string.
        /// </summary>
        private const string JSON_NULL = "null";
        private const string JSON_EMPTY = "{}";
        private const string JSON_EMPTY_STRING = "\"\"";

        public ModelProperty(string key)
        {
            _key = key;
            _property = new JProperty(_key, null);
            // Line breaks are stripped so that the cache matches the compact form that
            // SetValue(object) builds for comparison.
            _jsonString = JsonConvert.SerializeObject(_property).Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        public ModelProperty(string key, string value)
        {
            _key = key;
            _property = new JProperty(_key, value);
            _jsonString = JsonConvert.SerializeObject(_property).Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        public T Clone<T>() where T : IRecordInChildTable
        {
            var clone = new ModelProperty(_key);
            // Copies the token with the JProperty copy constructor, so the clone can be edited
            // without touching this instance. The round trip through object is what lets the clone
            // be cast to the generic T.
            clone._property = _property == null ? null : new JProperty(_property);
            clone._jsonString = _jsonString;
            clone._parentId = _parentId;
            return (T)(object)clone;
        }

        public void CopyFrom<T>(T item) where T : IRecordInChildTable
        {
            var arrayElement = item as ModelProperty;
            // Copies only when the keys match, and assigns the other instance's token reference,
            // so afterwards both instances share one JProperty. Clone is the path that makes a
            // separate copy.
            if (arrayElement != null && GetKey().Equals(arrayElement.GetKey()))
            {
                _property = arrayElement._property;
                _jsonString = arrayElement._jsonString;
            }
        }

        public object FindInListByKey<T>(IList<T> list, string keyToFind) where T : IRecordInChildTable
        {
            throw new NotSupportedException();
        }

        public IList<string> GetAdditionalKeyValues()
        {
            return new List<string>();
        }

        public ImmutableList<string> GetEffectivePrimaryKeyValues<T>(IList<T> list, string parentRecordId) where T : IRecordInChildTable
        {
            throw new NotSupportedException();
        }

        public string GetKey()
        {
            return _key;
        }

        public void SetKey(string value)
        {
            _key = value;
        }

        public string GetLabel()
        {
            throw new NotSupportedException();
        }

        public bool IsEmpty()
        {
            // Tests the cached text first and falls back to the token. For example, a cache
            // holding "{}" reports empty even when the token holds an empty object.
            return (string.IsNullOrWhiteSpace(_jsonString) || JSON_EMPTY_STRING.Equals(_jsonString) || JSON_NULL.Equals(_jsonString) || JSON_EMPTY.Equals(_jsonString) || _property.IsNullOrEmpty());
        }

        public static bool IsEmpty(string value)
        {
            // Tests raw text. For example, "\"\"", "null", "{}" and "   " are empty, while "0" and
            // "false" are not.
            return (string.IsNullOrWhiteSpace(value) || JSON_EMPTY_STRING.Equals(value) || JSON_NULL.Equals(value) || JSON_EMPTY.Equals(value) || string.IsNullOrEmpty(value));
        }

        //Used for Arrays and Objects
        public string GetParentRecordId()
        {
            return _parentId;
        }

        public void SetParentRecordId(string value)
        {
            _parentId = value;
        }

        //Used for arrays and Objects
        public int GetMergedId()
        {
            // Merged ids are not tracked for a single property, so this always reports 0 and
            // SetMergedId discards its argument.
            return 0;
        }

        public void SetMergedId(int mergedId)
        {
        }

        public string GetValue()
        {
            // Returns the token's plain text, so a string value comes back without surrounding
            // quotes. It returns null when there is no property or no value.
            return _property?.Value?.ToString();
        }

        public void SetValue(string value)
        {
            SetValueAsString(value);
        }

        public string GetValueAsJson()
        {
            return _property.Value.ToString();
        }

        public void SetValueAsString(string value)
        {
            // The cache is refreshed from ToString so that IsEmpty and Equals see the new value.
            _property.Value = value;
            _jsonString = _property.ToString();
        }

        public void SetValueWithJson(string value)
        {
            // JObject.Parse accepts only a JSON object, so arrays or scalars passed here throw a
            // JsonReaderException before any state changes.
            _property.Value = JObject.Parse(value);
            _jsonString = _property.ToString();
        }

        public object GetValue(PropertyDataType type)
        {
            // A missing or JSON-null cache returns null straight away, without calling AsType.
            if (_jsonString == null || _jsonString == JSON_NULL)
                return null;
            if (_property == null)
                _property = new JProperty(_key, JObject.Parse(_jsonString).Values().First());
            object value = null;

            if ((_property != null) && (_property.HasValues))
            {
                if (type == PropertyDataType.String)
                {
                    var val = _property.Value.ToString();
                    // Need to do this here or JToken.Parse will fail;  Also remove encode values literal (\)
                    if (!val.StartsWith("{") || !val.EndsWith("}"))
                    {
                        // Strips a surrounding pair of quotes, along with every other quote and
                        // backslash. For example, the text "a\"b" becomes ab, while braced object
                        // text is left unchanged.
                        if (val.Length > 1 && val.StartsWith("\"") && val.EndsWith("\""))
                        {
                            val = val.Replace("\"", "").Replace("\\", "");
                        }
                    }

                    value = val;
                }
                else if (type == PropertyDataType.Boolean)
                {
                    var val = _property.Value.ToString();
                    // When the text is an object, the first property's value is read as bool?. A
                    // parse or conversion failure leaves the result null rather than throwing.
                    if (val != null && val.StartsWith("{") && val.EndsWith("}"))
                    {
                        try
                        {
                            var jObject = JObject.Parse(val);
                            var jsonProperty = jObject.PropertyValues();
                            bool? realVal = jsonProperty.First().Value<bool?>();
                            if (realVal != null) value = realVal.Value;
                        }
                        catch (Exception)
                        {
                            value = null;
                        }
                    }
                    else if (val != null)
                    {
                        // A JSON boolean's text is "True" or "False", so those are matched
                        // directly, together with the numeric and empty forms. Anything else goes
                        // to bool.Parse, which throws FormatException for text such as "yes".
                        switch (val)
                        {
                            case "":
                            case "False":
                            case "0":
                                value = false;
                                break;
                            case "True":
                            case "1":
                                value = true;
                                break;
                            default:
                                value = bool.Parse(val);
                                break;
                        }
                    }
                }
                else if (type == PropertyDataType.Double && !IsEmpty(_property.Value.ToString()))
                {
                    value = double.Parse(_property.Value.ToString().Replace("\"", ""));
                }
                else if (type == PropertyDataType.Long && !IsEmpty(_property.Value.ToString()))
                {
                    value = long.Parse(_property.Value.ToString().Replace("\"", ""));
                }
                else if (type == PropertyDataType.Number)
                {
                    // Chooses the numeric type by the presence of a decimal point. For example,
                    // "3.5" gives the double 3.5 and "42" gives the long 42.
                    if (_property.Value.ToString().Contains("."))
                    {
                        value = double.Parse(_property.Value.ToString().Replace("\"", ""));
                    }
                    else
                    {
                        value = long.Parse(_property.Value.ToString().Replace("\"", ""));
                    }
                }
                else if (_property.Type == JTokenType.Array)
                {
                    var jArray = JArray.FromObject(_property.Value);
                    if (jArray.Count == 0)
                        return null;
                    var returnList = new List<object>();
                    foreach (var item in jArray)
                    {
                        returnList.Add(JsonConvert.DeserializeObject(item.ToString()));
                    }
                    value = returnList;
                }
                else if (type == PropertyDataType.Date || type == PropertyDataType.DateTime)
                {
                    if (!IsEmpty(_property.Value.ToString()))
                    {
                        // Formatting.None gives compact text. Numeric text is truncated to a long,
                        // so "1700.9" becomes 1700, and any other text is returned as a string.
                        var str = _property.Value.ToString(Formatting.None).Replace("\"", "");
                        if (double.TryParse(str, out var dateNumVal))
                            value = (long)dateNumVal;
                        else
                            value = str;
                    }
                }
                else if (type == PropertyDataType.Reference)
                {
                    // new change for the engine to save a json object
                    var jValue = _property.Value;
                    if (jValue != null && !IsEmpty(jValue.ToString()))
                    {
                        // A scalar token must wrap either a JObject or a string holding object
                        // JSON, and any other scalar throws. A non-scalar token, such as an
                        // object, is parsed from its own text.
                        if (_property.Value is JValue jObjectValue)
                        {
                            if (jObjectValue.Value is JObject)
                            {
                                value = jObjectValue.Value;
                            }
                            else if (jObjectValue.Value is string valString)
                            {
                                value = JObject.Parse(valString);
                            }
                            else
                            {
                                throw new InvalidOperationException("Unknown type - JObject of type reference");
                            }
                        }
                        else
                        {
                            value = JObject.Parse(jValue.ToString());
                        }
                    }
                }
                else if (type == PropertyDataType.Unset)
                {
                    // we don't know what the field type is
                    var jvalue = _property.Value;
                    if (jvalue != null)
                    {
                        // The JSON token type drives the result when no field type is known.
                        // Floats are narrowed to float, and other token types are returned as the
                        // token itself.
                        if (jvalue.Type == JTokenType.Integer)
                        {
                            value = jvalue.Value<long>();
                        }
                        else if (jvalue.Type == JTokenType.Float)
                        {
                            value = jvalue.Value<float>();
                        }
                        else if (jvalue.Type == JTokenType.Boolean)
                        {
                            value = jvalue.Value<bool>();
                        }
                        else
                        {
                            value = _property.Value;
                        }
                    }
                    else
                    {
                        value = _property.Value;
                    }
                }
            }

            // Every path that reaches here, including one where value stayed null, goes through
            // AsType with the key and the requested type.
            return DataTypeConverter.AsType(_key, value, type);
        }

        public bool SetValue(object newValue)
        {
            var updateValue = PropertyDataTypeToJObject(newValue);
            // Save value as string for future comparisons
            var updateValueString = JsonConvert.SerializeObject(updateValue).Replace("\r", string.Empty).Replace("\n", string.Empty);

            if (updateValueString.Equals(_jsonString))
            {
                //no update
                return false;
            }

            // A null conversion means the value's type is not handled. A null input, by contrast,
            // becomes an explicit JSON null property and is stored.
            if (updateValue == null)
                return false;

            // The token and the cache are replaced together so that they stay in step, and the
            // true result tells callers that something changed.
            _property = updateValue;
            _jsonString = updateValueString;
            return true;
        }

        /// <summary>
        /// Maps CLR values to a JProperty under the current key. Both branches below check the same
        /// types in the same order, and any type not matched returns null.
        /// </summary>
        private JProperty PropertyDataTypeToJObject(object value)
        {
            if (value == null)
            {
                return new JProperty(_key, JValue.CreateNull());
            }

            // Nullable.GetUnderlyingType is non-null only for Nullable<T> types.
            if (IsNullable(value.GetType()))
            {
                if (value is bool b)
                    return new JProperty(_key, b);
                if (value is long l)
                    return new JProperty(_key, l);
                if (value is int i)
                    return new JProperty(_key, i);
                if (value is short s)
                    return new JProperty(_key, s);
                if (value is byte by)
                    return new JProperty(_key, by);
                if (value is double d)
                    return new JProperty(_key, d);
                if (value is decimal m)
                    return new JProperty(_key, m);
                if (value is float f)
                    return new JProperty(_key, f);
                if (value is DateTime dt)
                    return new JProperty(_key, dt);

                if (value is string stringValue)
                {
                    // Unless the key ends with "_velririx", strings lose their line breaks,
                    // backslashes and quotes. For example, say "hi" is stored as say hi.
                    if (!_key.EndsWith("_velririx"))
                    {
                        // some values are passed as object and they already contain json objects/arrays as string, so don't break them
                        stringValue = stringValue.Replace("\r", string.Empty).Replace("\n", string.Empty)
                            .Replace("\\", string.Empty).Replace("\"", string.Empty);
                    }
                    return new JProperty(_key, stringValue);
                }

                if (value is List<int>) return new JProperty(_key, JArray.FromObject(value));
                if (value is List<string>) return new JProperty(_key, JArray.FromObject(value));
                // Each element goes through JObject.FromObject, which throws ArgumentException for
                // an element that does not serialize to a JSON object, such as a plain number.
                if (value is List<object> jsonObjectList)
                {
                    var jarray = new List<JObject>();
                    foreach (var jsonObject in jsonObjectList)
                    {
                        jarray.Add(JObject.FromObject(jsonObject));
                    }

                    return new JProperty(_key, jarray);
                }

                if (value is JObject jObject)
                    return new JProperty(_key, jObject);
            }
            else
            {
                if (value is bool b)
                    return new JProperty(_key, b);
                if (value is long l)
                    return new JProperty(_key, l);
                if (value is int i)
                    return new JProperty(_key, i);
                if (value is short s)
                    return new JProperty(_key, s);
                if (value is byte by)
                    return new JProperty(_key, by);
                if (value is double d)
                    return new JProperty(_key, d);
                if (value is decimal m)
                    return new JProperty(_key, m);
                if (value is float f)
                    return new JProperty(_key, f);
                if (value is DateTime dt)
                    return new JProperty(_key, dt);

                if (value is string stringValue)
                {
                    if (!_key.EndsWith("_velririx"))
                    {
                        // some values are passed as object and they already contain json objects/arrays as string, so don't break them
                        stringValue = stringValue.Replace("\r", string.Empty).Replace("\n", string.Empty)
                            .Replace("\\", string.Empty).Replace("\"", string.Empty);
                    }
                    return new JProperty(_key, stringValue);
                }

                if (value is List<int>) return new JProperty(_key, JArray.FromObject(value));
                if (value is List<string>) return new JProperty(_key, JArray.FromObject(value));
                if (value is List<object> jsonObjectList)
                {
                    var jarray = new List<JObject>();
                    foreach (var jsonObject in jsonObjectList)
                    {
                        jarray.Add(JObject.FromObject(jsonObject));
                    }

                    return new JProperty(_key, jarray);
                }

                if (value is JObject jObject)
                    return new JProperty(_key, jObject);
            }

            return null;
        }

        public JArray ListToJsonArray(List<object> items)
        {
            var jarray = new JArray();
            // A null or empty list yields an empty array. Strings and numbers keep their types,
            // and other items are added as their ToString text.
            if (items != null && items.Any())
            {
                foreach (var item in items)
                {
                    if (item is string)
                        jarray.Add((string) item);
                    else if (item is double)
                        jarray.Add((double) item);
                    else if (item is float)
                        jarray.Add((float) item);
                    else if (item is long)
                        jarray.Add((long) item);
                    else if (item is int)
                        jarray.Add((int) item);
                    else jarray.Add(item.ToString()); // shouldn't get here, format as text
                }
            }

            return jarray;
        }

        public JArray StringListToJsonArray(List<object> items)
        {
            JArray jarray = new JArray();
            if (items != null && items.Count > 0)
                foreach (var item in items)
                    jarray.Add(item);

            return jarray;
        }

        public IList JsonArrayToList(JArray jArray, PropertyDataType type = PropertyDataType.Default)
        {
            var arrayList = new ArrayList();
            foreach (var value in jArray)
            {
                // Strings and integers are kept typed, and other tokens become their text.
                // Value<int> throws OverflowException for integers outside the int range.
                if (value.Type == JTokenType.String)
                    arrayList.Add(value.Value<string>());
                else if (value.Type == JTokenType.Integer)
                    arrayList.Add(value.Value<int>());
                else arrayList.Add(value.ToString()); // shouldn't get here, format as text
            }

            return arrayList;
        }

        public bool Equals(object obj)
        {
            if (!(obj is ModelProperty))
                return false;
            var item = (ModelProperty) obj;
            // Equality compares the key and the cached text, so two properties with the same value
            // but different cache formatting are not equal.
            return (_key.Equals(item._key) && _jsonString.Equals(item._jsonString));
        }

        public int HashCode()
        {
            // Returns the default object hash, which is not computed from the key or the cached
            // text.
            return GetHashCode();
        }

        private static bool IsNullable(Type type)
        {
            return null != Nullable.GetUnderlyingType(type);
        }

        private JObject JsonStringToJObject(string value)
        {
            // Returns null for blank input or text that does not parse as a JSON object, instead
            // of throwing.
            if (string.IsNullOrWhiteSpace(value))
                return null;

            try
            {
                return JObject.Parse(value);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
    
    public class SearchIndexDetails
    {
        /// <summary>
        /// Holds names of string fields that are excluded from indexing.
        /// </summary>
        private readonly List<string> _additionalStringFieldsToNotIndex;

        public SearchIndexDetails(List<string> additionalStringFieldsToNotIndex)
        {
            _additionalStringFieldsToNotIndex = additionalStringFieldsToNotIndex;
        }

        public bool ShouldIndexStringField(string fieldName)
        {
            // Uses exact, case-sensitive List.Contains matching, so "Name" and "name" are treated
            // as different fields.
            return !_additionalStringFieldsToNotIndex.Contains(fieldName);
        }
    }
}
