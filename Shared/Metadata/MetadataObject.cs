/*
 * Holds the metadata of one object type: its fields, record types and validation rules as
 * deserialized from JSON, plus a StandardMetadata set by code. Field lookups check Fields first
 * and fall back to StandardMetadata.Fields. GetDeepCopy copies each part through that part's own
 * copy method.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Metadata
{
    public class MetadataObject
    {
        [JsonProperty("custom")]
        public bool IsCustom { get; set; }

        [JsonProperty("keyPrefix")]
        public string KeyPrefix { get; set; }

        [JsonProperty("fields")]
        public Dictionary<string, FieldInfo> Fields { get; set; }

        [JsonProperty("recordTypes")]
        public Dictionary<string, RecordType> RecordTypes { get; set; }

        [JsonProperty("validationRules")]
        public ValidationRule[] ValidationRules { get; set; }

        // This is populated by hand (if is not determined by the metadatatype)
        public StandardMetadataObject StandardMetadata { get; set; }

        public MetadataObject GetDeepCopy() {
            var tmpMetadata = new MetadataObject() {
                IsCustom = this.IsCustom,
                KeyPrefix = this.KeyPrefix,
                RecordTypes = this.RecordTypes?.ToDictionary(x => x.Key, x => x.Value?.DeepCopy()),
                Fields = this.Fields?.ToDictionary(x => x.Key, x => x.Value != null ? new FieldInfo(x.Value) : null),
                ValidationRules = this.ValidationRules?.Select(x => x?.DeepCopy()).ToArray(),
                StandardMetadata = this.StandardMetadata?.GetDeepCopy()
            };
            return tmpMetadata;
        }

        /// <summary>
        /// A key present in Fields wins even if its value is null; StandardMetadata is consulted
        /// only when the key is absent.
        /// </summary>
        public FieldInfo GetFieldDef(string fieldName) {
            if (this.Fields.TryGetValue(fieldName, out FieldInfo fieldInfo))
            {
                return fieldInfo;
            }
            if (this.StandardMetadata?.Fields?.TryGetValue(fieldName, out fieldInfo) == true)
            {
                return fieldInfo;
            }
            return null;
        }
        public FieldInfo GetRelationFieldDef(string relationship) {
            // Returns the first field in dictionary order whose RelationshipName equals the
            // argument, or whose Name is the argument plus "_velririx"; for example, "Account"
            // matches a field named "Account_velririx".
            return this.Fields.Values.FirstOrDefault(field => relationship == field.RelationshipName || relationship + "_velririx" == field.Name);
        }

        /// <summary>
        /// False when the id is not a key, when it maps to null, or when the record type is not a
        /// master.
        /// </summary>
        public bool IsMasterRecordType(string recordTypeId) {
            var recordType = this.RecordTypes.ContainsKey(recordTypeId) ? this.RecordTypes[recordTypeId] : null;
            return recordType != null && recordType.Master;
        }
    }
}
