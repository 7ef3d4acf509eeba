/*
 * Removes the "Division__s" property from an item's "data" object when its value is missing or
 * empty, changing and returning the same item.
 */
using Newtonsoft.Json.Linq;

namespace Shared.Data.Repository
{
    public class RepoUtils
    {
        public static JObject RemoveEmptyDivision(JObject item)
        {
            if (item == null) return item; 
            JObject data = item["data"] as JObject;
            if (data != null)
            {
                var division = data["Division__s"]?.ToString();

                // Missing properties give null and so also pass this check; a JSON null value
                // prints as an empty string and is removed as well.
                if (string.IsNullOrEmpty(division))
                {
                    data.Property("Division__s")?.Remove();
                }
            }
            return item;
        }
    }
}
