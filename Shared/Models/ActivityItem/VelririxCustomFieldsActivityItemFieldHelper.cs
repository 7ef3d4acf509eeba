using Newtonsoft.Json.Linq;
using Shared.Utils;
using System;

namespace Shared.Models.ActivityItem
{
    public static class VelririxCustomFieldsActivityItemFieldHelper
    {
        /// <summary>
        /// Processes the Object pulled from the Salesforce JSON payload to match our defined datatype
        /// </summary>
        public static object GetValueFromJToken(JToken jToken, string fieldKey, ModelConstants.PropertyDataType type)
        {
            if (jToken == null)
            {
                return null;
            }

            // A JSON null and a missing token both give null.
            if (jToken.Type == JTokenType.Null)
            {
                return null;
            }
            else if (jToken.Type == JTokenType.Object)
            {
                if (type == ModelConstants.PropertyDataType.String)
                {
                    return jToken.ToString();
                }
                else if (type == ModelConstants.PropertyDataType.List)
                {
                    // For List fields an object token is kept as a JToken, while an array becomes
                    // an ArrayList.
                    return jToken;
                }
                else
                {
                    // A container token with any other target type gives null.
                    return null;
                }
            }
            else if (jToken.Type == JTokenType.Array)
            {
                if(type == ModelConstants.PropertyDataType.String)
                {
                    return jToken.ToString();
                }
                else if(type == ModelConstants.PropertyDataType.List)
                {
                    return JsonUtils.JArrayToArrayList((JArray)jToken);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Only scalar tokens reach the converter, already turned into bool, int, decimal
                // or string.
                return DataTypeConverter.AsType(fieldKey, ValueFromJValue(jToken), type);
            }
        }

        /// <summary>
        /// Processes data from the model to it can be placed in the Salesforce JSON payload
        /// </summary>
        public static JToken SetValueToJToken(object newValue)
        {
            return PropertyDataTypeToJValue(newValue);
        }

        /// <summary>
        /// Converts the provides value in object form to a compatible jToken equivalent
        /// </summary>
        /// <param name="value">Object to convert</param>
        /// <returns>Returns the Token cast to a JValue</returns>
        private static JToken PropertyDataTypeToJValue(object value)
        {
            if (value == null)
            {
                return JValue.CreateNull();
            }
            else if (value is DateTime date)
            {
                // DateTime values are written as Unix time in seconds, not as date strings.
                return JToken.FromObject(DateUtils.DateTimeToUnixTimeSeconds(date));
            }
            else if (value is JValue || value is JObject || value is JArray)
            {
                // Tokens already in JSON form are returned as they are, so a JObject read back for
                // a List field goes out unchanged.
                return (JToken)value;
            }
            else
            {
                return JToken.FromObject(value);
            }
        }

        /// <summary>
        /// Converts the value from a jToken to acceptable C# types before processing
        /// </summary>
        /// <param name="jToken"></param>
        /// <returns></returns>
        private static object ValueFromJValue(JToken jToken)
        {
            object newValue = null;
            if (jToken.Type == JTokenType.Boolean)
            {
                newValue = (bool)jToken;
            }
            else if (jToken.Type == JTokenType.Integer)
            {
                try
                {
                    // An integer outside int range throws, and the catch leaves the value null.
                    newValue = (int)jToken;
                }
                catch (Exception)
                {
                }
            }
            else if (jToken.Type == JTokenType.Float)
            {
                try
                {
                    // A float that decimal cannot hold leaves the value null.
                    newValue = (decimal)jToken;
                }
                catch (Exception)
                {
                }
            }
            else if (jToken.Type == JTokenType.String)
            {
                newValue = (string)jToken;
            }
            // Other token types, such as Date or Guid, give null.
            return newValue;
        }
    }
}
