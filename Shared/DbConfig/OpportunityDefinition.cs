/*
 * Describes an opportunity view deserialized from JSON config: its id and label, the view contexts
 * it appears in, a sort field with its direction, and a filter. The snake_case JSON names map onto
 * these members.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Shared.DbConfig
{
    public class OpportunityDefinition
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("label")]
        public string Label;
        
        [JsonProperty("view_contexts")]
        public List<string> ViewContexts { get; set; }

        [JsonProperty("sorting")]
        public OpportunitySorting Sorting { get; set; }

        [JsonProperty("filter")]
        public Filter Filter { get; set; }
    }

    public class OpportunitySorting
    {
        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("ascending")]
        public bool Ascending { get; set; }
    }
}
