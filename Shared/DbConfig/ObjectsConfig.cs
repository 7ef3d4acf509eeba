/*
 * Describes the shape of a JSON configuration document read with Newtonsoft.Json, with DbConfig as
 * the root that holds lists of custom-object and standard-object entries. Each custom object
 * carries labels, capability flags, address field groups, a list layout, calendar mappings, named
 * list filters and detail sections. Filter and FieldSorting are reused across these, so lists,
 * calendars and named filters share one filter tree and one sort shape. Every property is bound by
 * its JsonProperty name, so renaming a C# property is harmless, but changing an attribute string
 * stops existing documents from mapping. The only logic is the type lookup on DbConfig.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Shared.DbConfig
{
    public class CustomObjectConfig
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("plural_label")]
        public string PluralLabel { get; set; }

        [JsonProperty("interface")]
        public string Interface { get; set; }

        [JsonProperty("tab_label")]
        public string TabLabel { get; set; }

        [JsonProperty("map_label_formula")]
        public string MapLabelFormula { get; set; }

        [JsonProperty("primary_display_field")]
        public string PrimaryDisplayField { get; set; }

        /// <summary>
        /// When this key and the other flags below are missing from the JSON, they deserialize to
        /// false, so a capability is off unless it is stated.
        /// </summary>
        [JsonProperty("tab_enabled")]
        public bool IsTabEnabled { get; set; }

        [JsonProperty("icon_name")]
        public string IconName { get; set; }

        [JsonProperty("createable")] 
        public bool IsCreateable { get; set; }

        [JsonProperty("editable")] 
        public bool IsEditable { get; set; }

        [JsonProperty("search_enabled")] 
        public bool IsSearchEnabled { get; set; }

        [JsonProperty("field_properties")] 
        public string[] FieldProperties { get; set; }

        [JsonProperty("addresses")]
        public List<Address> Addresses { get; set; }

        [JsonProperty("list")]
        public ListConfig List { get; set; }

        [JsonProperty("calendar")]
        public Calendar Calendar { get; set; }

        [JsonProperty("list_filters")]
        public List<ListFilter> ListFilters { get; set; }

        [JsonProperty("detail")]
        public DetailViewSections Detail { get; set; }
    }

    public class Address
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        // Key: Suffix, Value: Field Name
        [JsonProperty("fields")]
        public Dictionary<string, string> Fields { get; set; }
    }

    public class ListConfig
    {
        [JsonProperty("layout_style")]
        public string LayoutStyle { get; set; }

        /// <summary>
        /// This list of strings is separate from the Filter tree below, and the two are read from
        /// different keys.
        /// </summary>
        [JsonProperty("filters")]
        public List<string> Filters { get; set; }

        // Layout Entry, Layout Content
        [JsonProperty("content")]
        public Dictionary<string, ListContent> Content { get; set; }

        [JsonProperty("sorting")] 
        public FieldSorting Sorting { get; set; }

        [JsonProperty("filter")]
        public Filter Filter { get; set; }
    }

    public class ListContent
    {
        /// <summary>
        /// Only the left title uses the subclass that adds a field limit; the other slots use plain
        /// FieldList.
        /// </summary>
        [JsonProperty("left_title")]
        public LeftFieldList LeftTitle { get; set; }

        [JsonProperty("right_title")]
        public FieldList RightTitle { get; set; }

        [JsonProperty("left_subtitle")]
        public FieldList LeftSubtitle { get; set; }

        [JsonProperty("right_subtitle")]
        public FieldList RightSubtitle { get; set; }

        [JsonProperty("detail")]
        public FieldList Detail { get; set; }

        public class FieldList
        {
            [JsonProperty("fields")]
            public List<string> Fields { get; set; }
        }

        public class LeftFieldList: FieldList
        {
            /// <summary>
            /// This is nullable, so when the key is absent it stays null instead of 0, which lets
            /// "no limit given" be told apart from an explicit zero.
            /// </summary>
            [JsonProperty("max_fields")]
            public int? MaxFields { get; set; }
        }
    }

    public class FieldSorting
    {
        /// <summary>
        /// This is a value that SectionType can be compared with. The property itself is a free
        /// string, so any other value also deserializes.
        /// </summary>
        public const string SectionTypeAlphabetical = "alphabetical";

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("ascending")]
        public bool IsAscending { get; set; }

        [JsonProperty("section_type")]
        public string SectionType { get; set; }
    }

    public class DetailViewSections
    {
        [JsonProperty("sections")]
        public List<Section> Sections { get; set; }

        public class Section
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("model_type")]
            public string ModelType { get; set; }

            [JsonProperty("key")]
            public string Key { get; set; }

            [JsonProperty("interface")]
            public string Interface { get; set; }

            [JsonProperty("filters")]
            public List<string> Filters { get; set; }

            [JsonProperty("summary_fields")]
            public List<string> SummaryFields { get; set; }
        }

        /// <summary>
        /// These are string values for Section.Type. Nothing here restricts Type to them.
        /// </summary>
        public static class SectionTypes
        {
            public const string Summary = "summary";
            public const string Relationship = "relationship";
            public const string Tasks = "tasks";
            public const string Activity = "activity";
        }
    }

    public class Calendar
    {
        [JsonProperty("field_mappings")]
        public CalendarFieldMappings FieldMappings { get; set; }

        [JsonProperty("filter")]
        public Filter Filter { get; set; }

        public class CalendarFieldMappings
        {
            [JsonProperty("timestamp_field_key")]
            public string TimestampFieldKey { get; set; }
            
            /// <summary>
            /// Unlike the other mappings, this key holds a list, so several field keys can be given
            /// for the subject.
            /// </summary>
            [JsonProperty("subject_field_key")]
            public List<string> SubjectFieldKey { get; set; }

            [JsonProperty("duration_field_key")]
            public string DurationFieldKey { get; set; }

            [JsonProperty("duration_unit")]
            public string DurationUnit { get; set; }

            [JsonProperty("end_date_time_field_key")]
            public string EndDteTimeFieldKey { get; set; }

            [JsonProperty("location_field_key")]
            public string LocationFieldKey { get; set; }
        }
    }

    /// <summary>
    /// A recursive node: it can nest further filters through the Children list, through the single
    /// Child, or through both.
    /// </summary>
    public class Filter
    {
        [JsonProperty("rule")]
        public string Rule { get; set; }

        [JsonProperty("children")]
        public List<Filter> Children { get; set; }

        [JsonProperty("child")]
        public Filter Child { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        /// <summary>
        /// Because this is typed object, Newtonsoft fills it with a primitive such as long, double,
        /// string or bool for scalar JSON, and with a JObject or JArray for structured JSON.
        /// Readers must therefore check the runtime type.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("min_value")]
        public string MinValue { get; set; }

        [JsonProperty("max_value")]
        public string MaxValue { get; set; }

        [JsonProperty("special_value")]
        public string SpecialValue { get; set; }
    }

    public class ListFilter
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("sorting")]
        public FieldSorting Sorting { get; set; }

        [JsonProperty("view_contexts")] 
        public List<string> ViewContexts { get; set; }

        [JsonProperty("filter")]
        public Filter Filter { get; set; }
    }

    public class DbConfig
    {
        [JsonProperty("custom_objects")]
        public List<CustomObjectConfig> CustomObjectsConfig { get; set; }

        [JsonProperty("standard_objects")]
        public List<StandardObjectConfig> StandardObjectsConfig { get; set; }

        /// <summary>
        /// The match uses string.Equals, which is ordinal and case-sensitive. If the list is null,
        /// the ?. short-circuits to null and the method returns false. A null argument matches
        /// nothing. Every entry needs a non-null Type, because Equals is called on it.
        /// </summary>
        public bool IsSupportedCustomObjectType(string salesforceType)
        {
            return CustomObjectsConfig?.FirstOrDefault(config => config.Type.Equals(salesforceType)) != null;
        }
    }

    public class StandardObjectConfig
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// This uses the same "list_filters" key as CustomObjectConfig, but here the elements
        /// deserialize as OpportunityDefinition rather than ListFilter.
        /// </summary>
        [JsonProperty("list_filters")]
        public List<OpportunityDefinition> ListFilters { get; set; }

        [JsonProperty("detail")]
        public DetailViewSections Detail { get; set; }
    }
}
