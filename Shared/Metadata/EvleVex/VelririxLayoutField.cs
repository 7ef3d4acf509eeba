/*
 * Places one field inside a layout section. ToAppMetadata orders these fields by RowOrder and
 * applies Overrides over the field's own flags.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxLayoutField
    {
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("rowOrder")]
		public int RowOrder { get; set; }

		[JsonProperty("section")]
		public string Section { get; set; }

		[JsonProperty("overriddenProperties")]
		public VelririxLayoutOverriddenProperties Overrides { get; set; }
	}
}
