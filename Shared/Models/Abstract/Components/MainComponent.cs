/*
 * Stores string values only for a fixed, immutable set of keys given at construction. Typed values
 * are turned into strings with DataUtils on the way in and parsed back on the way out.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class MainComponent : ICruxComponent {
        private readonly Dictionary<string, string> _mainData;
        protected readonly ImmutableHashSet<string> MainKeys;

        public MainComponent(ImmutableHashSet<string> keys) {
            _mainData = new Dictionary<string, string>();
            MainKeys = keys;
        }

        public bool GetValue(string key, string dataType, out object value) {
            // Keys outside MainKeys return false so other components can be asked; a listed key
            // that was never set returns true with null.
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
        /// Only keys that were actually set appear here.
        /// </summary>
        public KeyValuePair<string, string>[] JData => _mainData.ToArray();
    }
}
