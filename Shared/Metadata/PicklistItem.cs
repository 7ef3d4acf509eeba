/*
 * Describes one picklist entry as mapped from JSON; PicklistItem adds the ValidFor array and a
 * copy method.
 */
using Newtonsoft.Json;
using System.Linq;

namespace Shared.Metadata
{
    public class PicklistItemBase
    {
        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// Mapped to the JSON key "defaultValue".
        /// </summary>
        [JsonProperty("defaultValue")]
        public bool IsDefault { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("isClosed")]
        public bool IsClosed { get; set; }

        [JsonProperty("isDefaultClosed")]
        public bool IsDefaultClosed { get; set; }

        /// <summary>
        /// Null is left out of serialized output, and a null or missing JSON value leaves the
        /// property null.
        /// </summary>
        [JsonProperty("defaultProbability", NullValueHandling = NullValueHandling.Ignore)]
        public double? DefaultProbability { get; set; }

        [JsonProperty("forecastCategory")]
        public string ForecastCategory { get; set; }

        [JsonProperty("forecastCategoryName")]
        public string ForecastCategoryName { get; set; }

        [JsonProperty("isWon")]
        public bool IsWon { get; set; }
    }

    public class PicklistItem : PicklistItemBase
    {
        [JsonProperty("validFor")]
        public string[] ValidFor { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property, and the string reassignments keep the same
        /// references, so only ValidFor gets a new array; a null ValidFor stays null.
        /// </summary>
        public PicklistItem DeepCopy() {
            var this2 = this.MemberwiseClone() as PicklistItem;
            this2.Label = this.Label;
            this2.Value = this.Value;
            this2.ForecastCategory = this.ForecastCategory;
            this2.ForecastCategoryName = this.ForecastCategoryName;

            if (this.ValidFor != null)
                this2.ValidFor = this.ValidFor.Select(m => m?.ToString()).ToArray();

            return this2;
        }
    }
}
