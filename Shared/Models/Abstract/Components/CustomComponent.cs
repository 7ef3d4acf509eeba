/*
 * Stores string values for a caller-supplied, changeable list of keys, converting them with
 * DataUtils on typed access. SetRaw and GetRaw skip both the key check and the conversion.
 */
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class CustomComponent : ICruxComponent {
        private readonly Dictionary<string, string> _mainData;
        public List<string> MainKeys { get; set; }

        public CustomComponent(string[] keys) {
            _mainData = new Dictionary<string, string>();
            MainKeys = new List<string>(keys);
        }

        public bool GetValue(string key, string dataType, out object value) {
            // A listed key returns true even when nothing is stored, with value null.
            if (!MainKeys.Contains(key)) { value = null; return false; }
            value = _mainData.TryGetValue(key, out var val) ? DataUtils.Parse(val, dataType) : null;
            return true;
        }

        public bool SetValue(string key, object value, string dataType) {
            if (MainKeys.Contains(key)) {
                _mainData[key] = DataUtils.ObjectToString(value, dataType);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raw writes accept keys outside MainKeys, and those entries still show up in JData.
        /// </summary>
        public void SetRaw(string key, string value) => _mainData[key] = value;

        public string GetRaw(string key) => _mainData.TryGetValue(key, out var val) ? val : null;

        public KeyValuePair<string, string>[] JData => _mainData.ToArray();
    }
}
