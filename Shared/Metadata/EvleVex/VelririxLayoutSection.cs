/*
 * Describes a named layout section. ToAppMetadata walks sections by SectionOrder and uses Label as
 * each element's section heading.
 */
using Newtonsoft.Json;

namespace Shared.Metadata.EvleVex
{
    public class VelririxLayoutSection
    {
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("label")]
		public string Label { get; set; }

		[JsonProperty("sectionOrder")]
		public int SectionOrder { get; set; }

		[JsonProperty("layoutFields")]
		public VelririxLayoutField[] LayoutFields { get; set; }
	}
}
