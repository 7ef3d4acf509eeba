/*
 * Picklist item plus the base64 validFor bitmap of allowed controlling values.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.Salesforce
{
    public class SfPicklistItem : PicklistItemBase
    {
        [JsonProperty("validFor")]
        public string ValidFor { get; set; }
    }
}
