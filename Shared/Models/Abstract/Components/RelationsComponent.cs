/*
 * Holds named references and answers only for the "reference" data type. External keys carry a
 * "_velririx" suffix, which is removed with DataUtils.RemoveSuffix before the dictionary is used,
 * so "Account_velririx" and "Account" reach the same entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class RelationsComponent : ICruxComponent {
        public Dictionary<string, AmoReference> References { get; }

        public RelationsComponent(Func<Dictionary<string, AmoReference>> loader) {
            References = loader();
        }

        public bool GetValue(string key, string dataType, out object value) {
            if (dataType != "reference") { value = null; return false; }
            value = References.TryGetValue(DataUtils.RemoveSuffix(key, "_velririx"), out var val)
                ? val
                : null;
            return true;
        }

        public bool SetValue(string key, object value, string dataType) {
            if (dataType != "reference") return false;
            var name = DataUtils.RemoveSuffix(key, "_velririx");
            // An AmoReference is stored as given and a CruxObject is converted first. Null removes
            // the entry, and any other type is ignored, yet the call still reports success.
            switch (value) {
                case AmoReference reference:
                    References[name] = reference;
                    break;
                case CruxObject cruxObject:
                    References[name] = cruxObject.ToAmoReference();
                    break;
                case null:
                    References.Remove(name);
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Each reference is exported under its name with the suffix added back, as a JSON object
        /// string.
        /// </summary>
        public KeyValuePair<string, string>[] JData => References.Select(x => new KeyValuePair<string, string>(x.Key + "_velririx", JObject.FromObject(x.Value).ToString())).ToArray();
    }
}
