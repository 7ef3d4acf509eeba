/*
 * Helpers for reading and building Newtonsoft JObject and JArray values. AddToJson writes a
 * property whose stored form depends on the name's suffix and the value's type. Several checks
 * treat a missing token, a token without child tokens, or a JSON null as absent. The rest convert
 * between ArrayList and JArray and turn objects into single-line serialized JSON text by removing
 * carriage returns and line feeds.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Models.CoreModel;
using System.Collections;

namespace Shared.Utils
{
    public static class JsonUtils
    {
        /// <summary>
        /// Overwrites an existing key or adds a new one when the value is non-empty, as judged by
        /// ModelProperty.IsEmpty on its ToString text; otherwise the key is set to JSON null, which
        /// also creates it if it was absent.
        /// </summary>
        public static void AddToJson(JObject data, string name, object value)
        {
            if (data.ContainsKey(name) && value != null && !ModelProperty.IsEmpty(value.ToString()))
            {
                // Names ending in _velririx keep the full serialized JSON, quotes and escapes
                // included, with only line breaks removed.
                if (name.EndsWith("_velririx"))
                {
                    data[name] = JsonConvert.SerializeObject(value).Replace("\r", string.Empty).Replace("\n", string.Empty);
                }
                else
                {
                    // Strings are stored untouched; other values are serialized and then lose all
                    // backslashes and double quotes, so a list holding "a" and "b" becomes the
                    // text [a,b].
                    data[name] = value is string text ? text : JsonConvert.SerializeObject(value).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\",string.Empty).Replace("\"",string.Empty);
                }
            }
            else if (value != null && !ModelProperty.IsEmpty(value.ToString()))
            {
                if (name.EndsWith("_velririx"))
                {
                    data.Add(name, JsonConvert.SerializeObject(value).Replace("\r", string.Empty).Replace("\n", string.Empty));
                }
                else
                {
                    data.Add(name, value is string text ? text : JsonConvert.SerializeObject(value).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\\", string.Empty).Replace("\"", string.Empty));
                }
            }
            else
            {
                data[name] = null;
            }
        }

        public static bool IsEmpty(JToken jo)
        {
            // HasValues is false for primitive values, so a token such as 5 or "x" counts as
            // empty; only containers with child tokens return false.
            if (jo == null || !jo.HasValues)
            {
                return true;
            }
            return false;
        }

        /// <summary>The token is missing or holds nothing (<see cref="IsEmpty(JToken)"/>).</summary>
        public static bool IsNullOrEmpty(this JToken jo)
        {
            return IsEmpty(jo);
        }

        public static bool IsValidLong(JToken jo)
        {
            // Only the Integer token type passes, so 5.0 or the string "5" returns false.
            if (jo == null || jo.Type != JTokenType.Integer)
            {
                return false;
            }

            return true;
        }

        public static bool IsEmpty(JObject jo)
        {
            if (jo == null || !((JToken)jo).HasValues)
            {
                return true;
            }
            return false;
        }

        public static bool IsKeyExistAndValueIsNotNull(this JObject jObject, string key)
        {
            var value = jObject[key];
            // The indexer yields null for a missing key, and the short-circuit && keeps value.Type
            // from being read in that case.
            return jObject.ContainsKey(key) && value.Type != JTokenType.Null;
        }

        public static JObject CreateJsonWithTypeAndIdentifier(string type, string identifier)
        {
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            JObject o = new JObject();
            o["type"] = type;
            o["identifier"] = identifier;

            return o;
        }

        public static JObject GetAsJObject(this JObject jObj, string arg)
        {
            if(string.IsNullOrEmpty(arg))
            {
                return null;
            }
            return jObj.GetValue(arg) as JObject;
        }

        public static JArray StringListToJArray(ArrayList list)
        {
            JArray a = new JArray();

            // Each element is cast to string, so a non-string element throws InvalidCastException.
            foreach (string v in list)
            {
                a.Add(v);
            }
            return a;
        }

        public static ArrayList JArrayToArrayList(JArray jArray)
        {
            ArrayList a = new ArrayList();
            foreach (var jobj in jArray)
            {
                if(jobj.Type ==  JTokenType.String)
                {
                    a.Add(jobj.Value<string>());
                }
                else if(jobj.Type == JTokenType.Integer)
                {
                    long l = jobj.Value<long>();
                    // Integers that fit in int are narrowed, so 5 is stored as an int while
                    // 3000000000 stays a long.
                    a.Add(l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l);
                }
                else
                {
                    // Any other token type is stored as its ToString text.
                    a.Add(jobj.ToString());
                }
            }
            return a;
        }

        public static string StringFromSimpleOrJsonPrimitive(object value)
        {
            if (value != null && !ModelProperty.IsEmpty(value.ToString()))
            {
                // Unlike AddToJson, quotes are kept here, so the string abc comes back wrapped in
                // double quotes.
                return JsonConvert.SerializeObject(value).Replace("\r", string.Empty).Replace("\n", string.Empty);
            }
            return null;
        }

        public static object ValueFromJsonPrimitive(object obj)
        {
            // There is no empty check here, so a null argument yields the text null.
            return JsonConvert.SerializeObject(obj).Replace("\r", string.Empty).Replace("\n", string.Empty);
        }
    }
}
