/*
 * Holds source settings, where EventActivitySharing stays null when its key is missing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Models
{
    public class SourceSettings
    {
        [JsonProperty("Event.activity_sharing")]
        public bool? EventActivitySharing { get; set; }
    }
}
