/*
 * Presents several CruxObjects as one read-only source, taking each value from the first child
 * that has it.
 */
using System.Collections.Generic;

namespace Shared.Models.Abstract.Components {
    public class MergedComponent : ICruxComponent {
        private readonly CruxObject[] _children;

        public MergedComponent(CruxObject[] originalContacts) {
            _children = originalContacts;
        }

        public bool GetValue(string key, string dataType, out object value) {
            value = null;
            foreach (var x in _children) {
                // Children are asked in array order, and the first non-null value wins.
                value = x.GetValue(key, dataType);
                if (value!= null)
                    return true;
            }
            // Returns true even when every child gives null, so the lookup ends here.
            return true;
        }

        public bool SetValue(string key, object value, string dataType) {
            throw new System.InvalidOperationException("Cannot set value via merged component");
        }

        /// <summary>
        /// The merged view exports no data of its own.
        /// </summary>
        public KeyValuePair<string, string>[] JData => new KeyValuePair<string, string>[0];
        public CruxObject[] Children => _children;
    }
}
