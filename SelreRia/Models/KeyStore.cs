/*
 * Keeps a string-to-string map of secrets in a file under the data directory. The whole map is
 * serialized as JSON and encrypted with the app id. Init must run before any other member, because
 * it creates the map and fixes the file path and the key. Add writes the whole map back to disk at
 * once.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SelreRia.Utilities;

namespace SelreRia.Models {
    public class KeyStore {
        private Dictionary<string, string> _keys;
        private string _id;
        private string _filename;

        public void Init() {
            _keys     = new Dictionary<string, string>();
            _filename = Path.Combine(ServiceContext.Instance.DataDirectory, "service.store");
            _id       = ServiceContext.Instance.AppId;
        }

        public void Load() {
            if (File.Exists(_filename)) {
                // When the file is missing, the empty map from Init stays; otherwise the file's
                // contents replace the map entirely.
                var plain = File.ReadAllText(_filename).DecryptBase64(_id);
                _keys = JsonConvert.DeserializeObject<Dictionary<string, string>>(plain);
            }
        }

        public void Save() {
            var plain = JsonConvert.SerializeObject(_keys).Base64Encrypt(_id);
            File.WriteAllText(_filename, plain);
        }

        public void Add(string key, string value) {
            // An existing key is never overwritten.
            if (_keys.ContainsKey(key)) {
                throw new System.Exception("Duplicate key");
            }

            // Each value is also encrypted on its own with a constant passphrase, which GetKey
            // reverses. The file-level encryption with the app id wraps these already encrypted
            // values.
            _keys[key] = value.Base64Encrypt("YOUR_KEYSTORE_SECRET");
            Save();
        }

        public string GetKey(string key) {
            return _keys.TryGetValue(key, out var data) ? data.DecryptBase64("YOUR_KEYSTORE_SECRET") : null;
        }

        public bool ContainsKey(string key) {
            return _keys.ContainsKey(key);
        }
    }
}
