/*
 * Holds one object's metadata as read from JSON. ToAppMetadata uses Prefix, Fields, Layouts and
 * ValidationRules, and passes validation rules through unchanged.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Shared.Metadata.EvleVex
{
    public class VelririxMetadataObject
    {
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("prefix")]
		public string Prefix { get; set; }

		[JsonProperty("languages")]
		public Dictionary<string, VelririxLanguage> Languages { get; set; }

		[JsonProperty("createable")]
		public bool Createable { get; set; }

		[JsonProperty("editable")]
		public bool Editable { get; set; }

		[JsonProperty("deletable")]
		public bool Deletable { get; set; }

		[JsonProperty("ownedBy")]
		public string OwnedBy { get; set; }

		[JsonProperty("fields")]
		public VelririxFieldInfo[] Fields { get; set; }

		/// <summary>
		/// Only the first layout whose name lacks "compact", in any letter case, drives the tab
		/// order.
		/// </summary>
		[JsonProperty("layouts")]
		public VelririxLayout[] Layouts { get; set; }

		[JsonProperty("validationRules")]
		public ValidationRule[] ValidationRules { get; set; }
	}
}
