/*
 * Describes one element of a record type layout as deserialized from JSON; LayoutElement adds a
 * copy method that rebuilds its picklist lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Metadata
{
    public class LayoutElement : LayoutElementBase<PicklistItem>
    {
        /// <summary>
        /// MemberwiseClone already copies every property, and the reassignments of DefaultValue,
        /// Label and SectionHeading keep the same references. Only PicklistValues (through
        /// PicklistItem.DeepCopy, with nulls kept) and PicklistLabels become new lists.
        /// </summary>
        public LayoutElement DeepCopy() {
            var layout = this.MemberwiseClone() as LayoutElement;
            layout.DefaultValue = this.DefaultValue;
            layout.Label = this.Label;
            layout.PicklistValues = this.PicklistValues?.Select(x => x?.DeepCopy()).ToList();
            layout.SectionHeading = this.SectionHeading;
            layout.PicklistLabels = this.PicklistLabels?.Select(x => x?.ToString()).ToList();

            return layout;
        }
    }

    public class LayoutElementBase<T>
    {
        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

        [JsonProperty("defaultedOnCreate")]
        public bool DefaultedOnCreate { get; set; }

        [JsonProperty("editable")]
        public bool Editable { get; set; }

        /// <summary>
        /// Nullable, so a missing or null JSON value stays null instead of becoming false.
        /// </summary>
        [JsonProperty("creatable")]
        public bool? Creatable { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("picklistValues")]
        public List<T> PicklistValues { get; set; }

        [JsonProperty("required")]
        public bool Required { get; set; }

        [JsonProperty("sectionHeading")]
        public string SectionHeading { get; set; }

        [JsonProperty("sectionOrder")]
        public int SectionOrder { get; set; }

        [JsonProperty("tabOrder")]
        public int TabOrder { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so Json.NET reads and writes it under the name
        /// PicklistLabels.
        /// </summary>
        public List<string> PicklistLabels { get; set; }
    }
}
