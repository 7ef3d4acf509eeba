/*
 * Keeps free-form fields as strings in the loader's dictionary and accepts any key unless the data
 * type is "reference".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class FieldsComponent : ICruxComponent {
        private readonly Dictionary<string, string> _fields;
        public FieldsComponent(Func<Dictionary<string, string>> loader) {
            _fields = loader();
        }

        public bool GetValue(string key, string dataType, out object value) {
            if (dataType == "reference") { value = null; return false; }
            // An absent key still returns true with null; stored strings are parsed back with
            // DataUtils.Parse for the requested type.
            value = _fields.TryGetValue(key, out var val) ? DataUtils.Parse(val, dataType) : null;
            return true;
        }

        public bool SetValue(string key, object value, string dataType) {
            if (dataType == "reference") return false;
            // The loaded dictionary itself is updated, because the component keeps the loader's
            // instance.
            _fields[key] = DataUtils.ObjectToString(value, dataType);
            return true;
        }

        public KeyValuePair<string, string>[] JData => _fields.ToArray();
    }
}
