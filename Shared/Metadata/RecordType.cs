/*
 * Describes a record type and its layout as deserialized from JSON; RecordType binds the generic
 * slots to PicklistItem and LayoutElement and adds a deep copy.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Metadata
{
    public class RecordType : RecordTypeBase<PicklistItem, LayoutElement>
    {
        /// <summary>
        /// After MemberwiseClone the scalar reassignments change nothing. The copy gains its own
        /// Layout dictionary of LayoutElement copies and its own PicklistsForRecordType array, with
        /// null entries and null collections kept.
        /// </summary>
        public RecordType DeepCopy() {
            var cpy = this.MemberwiseClone() as RecordType;
            cpy.IsDefault = this.IsDefault;
            cpy.LayoutId = this.LayoutId;
            cpy.Master = this.Master;
            cpy.Name = this.Name;
            cpy.DeveloperName = this.DeveloperName;
            cpy.RecordTypeId = this.RecordTypeId;

            cpy.Layout = this.Layout?.ToDictionary(x => x.Key, x => x.Value?.DeepCopy());

            cpy.Available = this.Available;
            cpy.PicklistsForRecordType = this.PicklistsForRecordType?.Select(x => x?.DeepCopy()).ToArray();

            return cpy;
        }
    }

    public class RecordTypeBase<TPicklist, TLayout>
    {
        [JsonProperty("defaultRecordTypeMapping")]
        public bool IsDefault { get; set; }

        [JsonProperty("layoutId")]
        public string LayoutId { get; set; }

        [JsonProperty("master")]
        public bool Master { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("developerName")]
        public string DeveloperName { get; set; }

        [JsonProperty("recordTypeId")]
        public string RecordTypeId { get; set; }

        /// <summary>
        /// Keyed by string; in RecordType each value is a LayoutElement.
        /// </summary>
        [JsonProperty("layout")]
        public Dictionary<string, TLayout> Layout { get; set; }

        [JsonProperty("available")]
        public bool Available { get; set; }

        [JsonProperty("picklistsForRecordType")]
        public TPicklist[] PicklistsForRecordType { get; set; }
    }
}
