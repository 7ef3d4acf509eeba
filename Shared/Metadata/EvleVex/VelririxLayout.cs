/*
 * Describes a layout as it maps from JSON: name, label and object type strings, plus an array of
 * VelririxLayoutSection entries.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxLayout
    {   
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("label")]
        public string Label { get; set; }
        
        [JsonProperty("objectType")]
        public string ObjectType { get; set; }
        
        [JsonProperty("sections")]
        public VelririxLayoutSection[] Sections { get; set; }
    }
}
