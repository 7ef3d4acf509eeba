/*
 * Parses the customization JSON once in the constructor, so malformed JSON throws there. It offers
 * typed lookup of top-level keys, a company name and a button label, and answers create and edit
 * permission questions for standard objects from the "standard_objects" map.
 */
namespace Shared
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Linq;

    public class Customizations : ICustomizationsProvider
    {
        public JObject Data { get; }

        public Customizations(string data)
        {
            Data = JObject.Parse(data);

            // Without "standard_objects" the map is empty, and every permission check returns
            // true.
            _flags = Data.TryGetValue("standard_objects", out JToken jToken) ? jToken.ToObject<Dictionary<string, EditCreateFlag>>() : new Dictionary<string, EditCreateFlag>();

            // These types are always checked as CRM operations, even when the caller asks about
            // local use.
            _crmOnlyTypes = new[] {
                "Lead",
                "Opportunity",
                "Log",
                "Event"
            }.ToHashSet();

        }

        /// <summary>
        /// A missing key returns default(T): null for reference types, 0 or false for value types.
        /// </summary>
        public T GetCustomization<T>(string key)
        {
            if (Data.TryGetValue(key, out JToken j))
            {
                return j.ToObject<T>();
            }
            else
            {
                return default(T);
            }
        }
        public string GetCompanyName()
        {
            // Falls back to the fixed name when "crm_name" is absent or holds null.
            return Data["crm_name"]?.ToObject<string>() ?? "Velririx";
        }

        public string GetOutlookAddinSendButtonLabel()
        {
            // Takes the first element of the "outlook_event_create_title" array under "ui"; null
            // if any step is missing or the array is empty.
            return Data["ui"]?["outlook_event_create_title"]?.ToArray()?.FirstOrDefault()?.ToObject<string>();
        }

        private readonly HashSet<string> _crmOnlyTypes;

        private readonly Dictionary<string, EditCreateFlag> _flags;

        /// <summary>
        /// Example: flags {locally_createable: true, createable: false}. For "Contact" with local
        /// true only the local flag counts, giving true. For "Lead" local is forced false, so both
        /// flags must hold: true &amp;&amp; false gives false. A type with no entry returns true.
        /// </summary>
        public bool CanCreateStandardObject(string objectType, bool local)
        {
            if (_crmOnlyTypes.Contains(objectType)) local = false;
            if (_flags.TryGetValue(objectType, out var flagVals) && flagVals != null)
            {
                if (!local) return flagVals.IsEnabled(flagVals.LocalCreate) && flagVals.IsEnabled(flagVals.CrmCreate);
                return flagVals.IsEnabled(flagVals.LocalCreate);
            }
            return true;
        }

        public bool CanEditStandardObject(string objectType, bool local)
        {
            if (_crmOnlyTypes.Contains(objectType)) local = false;
            if (_flags.TryGetValue(objectType, out var flagVals) && flagVals != null)
            {
                if (!local) return flagVals.IsEnabled(flagVals.LocalEdit) && flagVals.IsEnabled(flagVals.CrmEdit);
                return flagVals.IsEnabled(flagVals.LocalEdit);
            }
            return true;
        }

        public class EditCreateFlag
        {
            [JsonProperty("createable")]
            public bool? CrmCreate { get; set; }

            [JsonProperty("editable")]
            public bool? CrmEdit { get; set; }

            [JsonProperty("locally_createable")]
            public bool? LocalCreate { get; set; }

            [JsonProperty("locally_editable")]
            public bool? LocalEdit { get; set; }

            /// <summary>
            /// An absent flag (null) counts as enabled, so only an explicit false denies.
            /// </summary>
            public bool IsEnabled(bool? value) => value ?? true;
        }
    }
}
