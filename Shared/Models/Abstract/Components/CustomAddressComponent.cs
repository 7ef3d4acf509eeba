/*
 * Holds addresses whose set and whose field keys come from a CustomObjectConfig rather than a
 * fixed list. Each configured address becomes a CxCustomAddressCollector. It takes its AmoAddress
 * from the loader's map by the configured key, or a new one if the key is absent. It builds getter
 * and setter delegates from a mapping of field names, such as "city", to the external keys callers
 * use. Reads and writes go to the first collector with a delegate for the key. JData exports
 * non-empty addresses like AddressComponent does, but adds no HasAddress flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.DbConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class CustomAddressComponent : ICruxComponent {
        private readonly CxCustomAddressCollector[] _collectors;

        public CustomAddressComponent(Func<Dictionary<string, AmoAddress>> loader, CustomObjectConfig config) {
            // The loader runs even when the config lists no addresses, and its result is then
            // discarded.
            var map = loader();

            if (config.Addresses == null || config.Addresses.Count == 0) { _collectors = new CxCustomAddressCollector[0]; return; }
            // Each configured entry supplies both the address key and its field mapping; addresses
            // present in the map but not in the config are dropped.
            _collectors = config.Addresses.Select(x => new CxCustomAddressCollector(x.Key, x.Fields, map.TryGetValue(x.Key, out var val) ? val : null)).ToArray();
        }

        public bool GetValue(string key, string dataType, out object value) {
            foreach (var x in _collectors) if (x.GetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public bool SetValue(string key, object value, string dataType) {
            foreach (var x in _collectors) if (x.SetValue(key, value)) return true;
            return false;
        }

        public KeyValuePair<string, string>[] JData {
            get {
                var list = new List<KeyValuePair<string, string>>();
                var nonEmpty = _collectors.Where(x => !x.IsEmpty).ToArray();
                if (nonEmpty.Any()) {
                    foreach (var x in nonEmpty) {
                        foreach (var key in x.Keys) {
                            // Keys can contain external names whose field name was unrecognised;
                            // those have no getter, so GetValue returns false and they are
                            // skipped.
                            if (x.GetValue(key, out var val)) {
                                if (val is string sVal && !string.IsNullOrEmpty(sVal))
                                    list.Add(new KeyValuePair<string, string>(key, DataUtils.EnQuote(sVal)));
                            }
                        }
                    }


                    list.Add(new KeyValuePair<string, string>("addresses_velririx", JArray.FromObject(_collectors.Where(x => !x.IsEmpty).Select(x => JObject.FromObject(x.Address)).ToArray()).ToString(Formatting.Indented)));
                }

                // With no non-empty address the result is an empty array.
                return list.ToArray();
            }
        }

        public string[] AllKeys => _collectors.SelectMany(x => x.Keys).ToArray();

        public AmoAddress[] Addresses => _collectors.Where(x => !x.IsEmpty).Select(x => x.Address).ToArray();
    }

    /// <summary>
    /// Maps configurable external key names onto AmoAddress fields through per-key delegates.
    /// </summary>
    public class CxCustomAddressCollector {
        public string Key { get; }

        public HashSet<string> Keys { get; }

        public AmoAddress Address { get; set; }

        public CxCustomAddressCollector(string key, Dictionary<string, string> mapping, AmoAddress address) {
            SetMap = new Dictionary<string, Action<object>>();
            GetMap = new Dictionary<string, Func<object>>();

            // Mapping keys are field names such as "street_1" or "post_code", and mapping values
            // are the external keys; unrecognised field names get no delegate, and a repeated
            // external key keeps the last assignment.
            foreach (var kv in mapping) {
                switch (kv.Key) {
                    case "street_1": {
                        // The delegates read Address when they run, not when they are built, so
                        // assigning a new Address later redirects them.
                        SetMap[kv.Value] = s => Address.Street = s?.ToString();
                        GetMap[kv.Value] = () => Address.Street;
                        break;
                    }
                    case "city": {
                        SetMap[kv.Value] = s => Address.City = s?.ToString();
                        GetMap[kv.Value] = () => Address.City;
                        break;
                    }
                    case "state": {
                        SetMap[kv.Value] = s => Address.State = s?.ToString();
                        GetMap[kv.Value] = () => Address.State;
                        break;
                    }
                    case "country": {

                        SetMap[kv.Value] = s => Address.Country = s?.ToString();
                        GetMap[kv.Value] = () => Address.Country;
                        break;
                    }
                    case "post_code": {
                        SetMap[kv.Value] = s => Address.PostalCode = s?.ToString();
                        GetMap[kv.Value] = () => Address.PostalCode;
                        break;
                    }
                    case "latitude": {
                            // Only a boxed double is stored; anything else clears the coordinate
                            // to null.
                            SetMap[kv.Value] = s => Address.Latitude = s is double dValue ? dValue : default(double?);
                            GetMap[kv.Value] = () => Address.Latitude;
                        break;
                    }
                    case "longitude": {
                            SetMap[kv.Value] = s => Address.Longitude = s is double dValue ? dValue : (double?)null;
                            GetMap[kv.Value] = () => Address.Longitude;
                        break;
                    }
                }
            }
            Key = key;
            // Keys takes every mapping value, including ones whose field name matched no case.
            Keys = mapping.Select(x => x.Value).ToHashSet();
            Address = address ?? new AmoAddress();
            // The configured key is written onto the address as is, with no "Address" suffix
            // added.
            Address.Key = Key;
        }

        public Dictionary<string, Func<object>> GetMap { get; set; }
        public Dictionary<string, Action<object>> SetMap { get; set; }

        public bool SetValue(string key, object value) {
            // Membership is decided by SetMap, not Keys, so only recognised fields are accepted.
            if (!SetMap.TryGetValue(key, out var setter)) return false;
            setter(value);
            return true;
        }

        public bool GetValue(string key, out object value) {
            value = null;
            if (!GetMap.TryGetValue(key, out var getter)) return false;
            value = getter();
            return true;
        }

        /// <summary>
        /// Emptiness depends only on Address.Hash being null or empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Address.Hash);
    }
}
