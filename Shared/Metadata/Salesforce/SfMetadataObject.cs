/*
 * Holds one object's metadata as read from JSON (custom flag, key prefix, keyed fields and record
 * types, and validation rules), which SfMetadata converts into the app's MetadataObject.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Shared.Metadata.Salesforce
{
    public class SfMetadataObject
    {
        [JsonProperty("custom")]
        public bool IsCustom { get; set; }

        [JsonProperty("keyPrefix")]
        public string KeyPrefix { get; set; }

        [JsonProperty("fields")]
        public Dictionary<string, SfFieldInfo> Fields { get; set; }

        [JsonProperty("recordTypes")]
        public Dictionary<string, SfRecordType> RecordTypes { get; set; }

        [JsonProperty("validationRules")]
        public ValidationRule[] ValidationRules { get; set; }
    }
}
