/*
 * Creates and copies a standalone field set with a single record type; MetadataObject keeps it as
 * StandardMetadata and uses it as the fallback for field lookups.
 */
using System.Linq;
using System.Collections.Generic;

namespace Shared.Metadata
{
    public class StandardMetadataObject
    {
        public const string StandardRecordTypeName = "Standard";
        /// <summary>
        /// Stored as RecordTypeId in the record type built by CreateStdMetadataObject.
        /// </summary>
        public const string StandardRecordTypeId = "standard";

        public Dictionary<string, FieldInfo> Fields { get; set; }
        public RecordType RecordType { get; set; }

        /// <summary>
        /// Expects RecordType and Fields to be set, as CreateStdMetadataObject leaves them; fields
        /// are copied through FieldInfo's copy constructor.
        /// </summary>
        public StandardMetadataObject GetDeepCopy()
        {
            return new StandardMetadataObject
            {
                RecordType = this.RecordType.DeepCopy(),
                Fields = this.Fields.ToDictionary(x => x.Key, x => x.Value != null ? new FieldInfo(x.Value) : null)
            };
        }

        public static StandardMetadataObject CreateStdMetadataObject()
        {
            return new StandardMetadataObject
            {
                Fields = new Dictionary<string, FieldInfo>(),
                RecordType = new RecordType
                {
                    Name = StandardRecordTypeName,
                    Master = false,
                    IsDefault = false,
                    RecordTypeId = StandardRecordTypeId,
                    Layout = new Dictionary<string, LayoutElement>()
                }
            };
        }

        public FieldInfo GetFieldDef(string fieldName)
        {
            // Unknown names give null, and so does a name mapped to null.
            if (!Fields.ContainsKey(fieldName)) return null;
            return Fields[fieldName];
        }
    }
}
