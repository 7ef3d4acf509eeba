/*
 * Describes one field of an object as read from JSON by Newtonsoft.Json.
 * VelririxMetadata.ToAppMetadata copies these values into a FieldInfo and into the field's layout
 * element.
 */
using Newtonsoft.Json;
using System;

namespace Shared.Metadata.EvleVex
{
    public class VelririxFieldInfo
    {
		[JsonProperty("fieldName")]
        public string FieldName { get; set; }

		[JsonProperty("label")]
        public string Label { get; set; }

		[JsonProperty("type")]
        public string Type { get; set; }

		/// <summary>
		/// A non-empty controllingField here marks the field as a dependent picklist in
		/// ToAppMetadata.
		/// </summary>
		[JsonProperty("fieldAttrs")]
        public VelririxFieldAttrs FieldAttrs { get; set; }

		[JsonProperty("referenceTo")]
        public string[] ReferenceTo { get; set; }

		[JsonProperty("referenceToDeletionRule")]
        public string ReferenceToDeletionRule { get; set; }

		[JsonProperty("unique")]
        public bool Unique { get; set; }

		[JsonProperty("required")]
        public bool Required { get; set; }

		/// <summary>
		/// Null lengths and digit counts become 0 when mapped to FieldInfo.
		/// </summary>
		[JsonProperty("maxLength")]
        public int? MaxLength { get; set; }

		[JsonProperty("createable")]
        public bool Createable { get; set; }

		[JsonProperty("editable")]
        public bool Editable { get; set; }

		/// <summary>
		/// The totalDigits value fills both Precision and Digits of the mapped FieldInfo, while
		/// decimalPlaces below fills Scale.
		/// </summary>
		[JsonProperty("totalDigits")]
        public int? Precision { get; set; }

		[JsonProperty("decimalPlaces")]
        public int? Scale { get; set; }

		[JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

		[JsonProperty("defaultValueFormula")]
        public string DefaultValueFormula { get; set; }

		[JsonProperty("calculatedFormula")]
        public object CalculatedFormula { get; set; }

		[JsonProperty("stored")]
        public bool Stored { get; set; }

		[JsonProperty("ownedBy")]
        public string OwnedBy { get; set; }

		[JsonProperty("picklistValues")]
        public VelririxPicklistItem[] PicklistItemValues { get; set; }

		/// <summary>
		/// Division names, which ToAppMetadata turns into a 0/1 string with one position per
		/// division index.
		/// </summary>
		[JsonProperty("usedBy")]
        public string[] UsedBy { get; set; }
    }
}
