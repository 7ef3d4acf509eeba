/*
 * Keeps a list of phone entries addressed by Key, or by Label when Key is null, and answers only
 * for the "phone" data type. Writes update the first matching entry or append a new one with that
 * key as both Key and Label. Phones returns only entries with values. JData emits quoted values
 * plus a JSON array, without any presence flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class PhonesComponent : ICruxComponent {
        private readonly List<AmoPhone> _phones;
        public PhonesComponent(Func<List<AmoPhone>> loader) {
            _phones = loader();
        }

        public bool GetValue(string key, string dataType, out object value) {
            value = null;
            if (dataType != "phone") return false;
            value = _phones.FirstOrDefault(x => (x.Key ?? x.Label) == key)?.Value;
            // A missing phone still returns true with a null value.
            return true;
        }

        public bool SetValue(string key, object value, string dataType) {
            if (dataType != "phone") return false;
            var target = _phones.FirstOrDefault(x => (x.Key ?? x.Label) == key);
            if (target != null) target.Value = value?.ToString();
            else { target = new AmoPhone { Key = key, Label = key, Value = value?.ToString() }; _phones.Add(target); }
            return true;
        }

        /// <summary>
        /// The setter clears the list first, so assigning null leaves no phones.
        /// </summary>
        public AmoPhone[] Phones { get => _phones.Where(x => !string.IsNullOrEmpty(x.Value)).ToArray();
            set {
                _phones.Clear();
                if (value == null) return;
                _phones.AddRange(value);
            }
        }

            public KeyValuePair<string, string>[] JData {
            get {
                var list = new List<KeyValuePair<string, string>>();
                // If the list holds only blank entries, the result is just "phones_velririx" with
                // an empty array.
                if (_phones.Any()) {
                    foreach (var phone in _phones.Where(x => !string.IsNullOrEmpty(x.Value))) {
                        list.Add(new KeyValuePair<string, string>(phone.Key ?? phone.Label, DataUtils.EnQuote(phone.Value)));
                    }

                    list.Add(new KeyValuePair<string, string>("phones_velririx", JArray.FromObject(Phones).ToString(Formatting.Indented)));
                }

                return list.ToArray();
            }
        }
    }
}
