/*
 * Keeps a list of email entries addressed by Key, or by Label when Key is null, and answers only
 * for the "email" data type. Writes update the first matching entry or append a new one. JData
 * exports non-empty values, a JSON array of them and a HasEmail flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class EmailComponent : ICruxComponent{
        private readonly List<AmoEmail> _emails;
        public EmailComponent(Func<List<AmoEmail>> loader) {
            _emails = loader();
        }

        public bool GetValue(string key, string dataType, out object value) {
            value = null;
            if (dataType != "email") return false;
            // A missing email still returns true with a null value.
            value = _emails.FirstOrDefault(x => (x.Key ?? x.Label) == key)?.Value;
            return true;
        }

        public bool SetValue(string key, object value, string dataType) {
            if (dataType != "email") return false;
            var target = _emails.FirstOrDefault(x => (x.Key ?? x.Label) == key);
            if (target != null) target.Value = value?.ToString();
            else {
                // A new entry uses the requested key as both Key and Label.
                target = new AmoEmail { Key = key, Label = key, Value = value?.ToString() };
                _emails.Add(target);
            }

            return true;
        }

        public AmoEmail[] Emails { 
            // The getter skips entries with null or empty values; the setter replaces the whole
            // list, and null leaves it empty.
            get => _emails.Where(x=> !string.IsNullOrEmpty(x.Value)).ToArray();
            set {
                _emails.Clear();
                if (value == null) return;
                _emails.AddRange(value);
            }
        }

        public KeyValuePair<string, string>[] JData {
            get {
                var list = new List<KeyValuePair<string, string>>();
                // The test counts every entry, so a list of only blank emails gives HasEmail "1"
                // and an empty JSON array.
                if (_emails.Any()) {
                    foreach (var email in _emails.Where(x=> !string.IsNullOrEmpty(x.Value))) {
                        list.Add(new KeyValuePair<string, string>(email.Key ?? email.Label, DataUtils.EnQuote(email.Value)));
                    }

                    list.Add(new KeyValuePair<string, string>("emails_velririx", JArray.FromObject(Emails).ToString(Formatting.Indented)));
                    list.Add(new KeyValuePair<string, string>("HasEmail", "1")); 
                } else {
                    list.Add(new KeyValuePair<string, string>("HasEmail", "0"));
                }

                return list.ToArray();
            }

        }
    }
}
