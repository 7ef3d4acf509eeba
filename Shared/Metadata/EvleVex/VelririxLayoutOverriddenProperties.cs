/*
 * Per-layout overrides of field flags; a null value keeps the field's own required or editable
 * setting.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxLayoutOverriddenProperties
    {
		[JsonProperty("editable")]
		public bool? Editable { get; set; }

		[JsonProperty("required")]
		public bool? Required { get; set; }

		[JsonProperty("createable")]
		public bool? Creatable { get; set; }
	}
}
