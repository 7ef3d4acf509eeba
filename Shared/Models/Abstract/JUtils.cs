/*
 * Reads typed values out of a JObject by key, giving null when the key is absent.
 */
using Newtonsoft.Json.Linq;

namespace Shared.Models.Abstract
{
  public class JUtils
  {
    public static string JGetString(string key, JObject json)
    {
      // A missing key and a JSON null both give null; present values are converted through
      // Json.NET's ToObject.
      return json[key]?.ToObject<string>();
    }

    public static int? JGetInt(string key, JObject json)
    {
      return json[key]?.ToObject<int?>();
    }

    public static bool? JGetBool(string key, JObject json)
    {
      // A missing key gives null; the string tokens "true", "1", "false" and "0" in any case map
      // to booleans, and every other token, other strings included, goes to Json.NET's bool
      // conversion.
      if (!json.TryGetValue(key, out JToken token))
      {
        return null;
      }

      if (token != null && token.Type == JTokenType.String)
      {
        string d = token.ToString().ToLowerInvariant();

        if (d == "true" || d == "1")
        {
          return true;
        }

        if (d == "false" || d == "0")
        {
          return false;
        }
      }

      return token.ToObject<bool?>();
    }

    public static long? JGetLong(string key, JObject json)
    {
      return json[key]?.ToObject<long?>();
    }

    public static decimal? JGetDecimal(string key, JObject json)
    {
      return json[key]?.ToObject<decimal?>();
    }

    public static double? JGetDouble(string key, JObject json)
    {
      return json[key]?.ToObject<double?>();
    }
  }
}
