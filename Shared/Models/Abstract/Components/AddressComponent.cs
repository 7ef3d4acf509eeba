/*
 * Groups a record's postal addresses into one collector per address type and routes key-based
 * reads and writes to whichever collector owns the key. The constructor makes sure the Billing,
 * Shipping, Mailing, Other and unprefixed address entries exist, then wraps every loaded entry in
 * a CxAddressCollector. Each collector owns seven prefixed keys, such as "BillingCity", and maps
 * them onto the fields of its AmoAddress. JData flattens the non-empty addresses into quoted
 * key/value pairs, adds a JSON array of them and sets a HasAddress flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Models.Abstract.Components {
    public class AddressComponent : ICruxComponent {
        private const string ADDRESS_SUFFIX = "Address";

        /// <summary>
        /// The empty entry produces the unprefixed collector, whose keys are plain "Street", "City"
        /// and so on, and whose Address.Key is just "Address".
        /// </summary>
        private static readonly string[] Types = { "Billing", "Shipping", "Mailing", "Other", "" };

        private readonly CxAddressCollector[] _collectors;

        public AddressComponent(Func<Dictionary<string, AmoAddress>> loader) {
            // The loader's dictionary is changed in place: any missing standard key is added with
            // a null value, so every standard type gets a collector, and any extra loaded entries
            // get one too.
            var loaded = loader();
            foreach (var type in Types) {
                var key = type + ADDRESS_SUFFIX;
                if (!loaded.ContainsKey(key)) loaded[key] = null;
            }

            // The prefix is the dictionary key passed through DataUtils.RemoveSuffix, for example
            // "BillingAddress" becomes "Billing"; a null address is replaced inside the collector.
            _collectors = loaded.Select(x => new CxAddressCollector(DataUtils.RemoveSuffix(x.Key, ADDRESS_SUFFIX), x.Value)).ToArray();
        }

        /// <summary>
        /// dataType is ignored here; the first collector whose key set contains the key answers,
        /// and the result is false only when no collector owns it.
        /// </summary>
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
                            if (x.GetValue(key, out var val)) {
                                // Only non-empty strings are exported, so Latitude and Longitude,
                                // which are stored as double?, never appear as separate pairs.
                                if (val is string sVal && !string.IsNullOrEmpty(sVal))
                                    list.Add(new KeyValuePair<string, string>(key, DataUtils.EnQuote(sVal)));
                            }
                        }
                    }


                    // The array holds the same non-empty addresses, each serialised whole,
                    // including coordinates and Key.
                    list.Add(new KeyValuePair<string, string>("addresses_velririx", JArray.FromObject(_collectors.Where(x => !x.IsEmpty).Select(x => JObject.FromObject(x.Address)).ToArray()).ToString(Formatting.Indented)));
                    list.Add(new KeyValuePair<string, string>("HasAddress", "1"));
                } else {
                    list.Add(new KeyValuePair<string, string>("HasAddress", "0"));
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Keys of empty collectors are included as well, so this lists every key the component can
        /// accept.
        /// </summary>
        public string[] AllKeys => _collectors.SelectMany(x => x.Keys).ToArray();

        public AmoAddress[] Addresses => _collectors.Where(x => !x.IsEmpty).Select(x => x.Address).ToArray();
    }

    /// <summary>
    /// Binds one AmoAddress to a key prefix and translates the prefixed keys to and from its
    /// fields.
    /// </summary>
    public class CxAddressCollector {
        public static readonly string[] Fields = { "Street", "City", "State", "Country", "PostalCode", "Longitude", "Latitude" };

        public string Prefix { get; }

        public HashSet<string> Keys { get; }

        public AmoAddress Address { get; set; }

        public CxAddressCollector(string prefix, AmoAddress address) {
            Prefix = prefix;
            Keys = new HashSet<string>();

            Address = address ?? new AmoAddress();

            // The Key of a loaded address is overwritten too, for example prefix "Shipping" gives
            // "ShippingAddress".
            Address.Key = prefix + "Address";

            foreach (var x in Fields) Keys.Add(prefix + x);
        }

        public bool SetValue(string key, object value) {
            // Any key in Keys counts as handled, so the method returns true even when the value is
            // rejected.
            if (!Keys.Contains(key)) return false;

            switch (DataUtils.RemovePrefix(key, Prefix)) {
                case nameof(AmoAddress.Street):
                    Address.Street = value?.ToString();
                    break;
                case nameof(AmoAddress.City):
                    Address.City = value?.ToString();
                    break;
                case nameof(AmoAddress.State):
                    Address.State = value?.ToString();
                    break;
                case nameof(AmoAddress.Country):
                    Address.Country = value?.ToString();
                    break;
                case nameof(AmoAddress.PostalCode):
                    Address.PostalCode = value?.ToString();
                    break;
                case nameof(AmoAddress.Latitude):
                    // Only a boxed double is kept; any other value, such as an int or a numeric
                    // string, sets the coordinate to null.
                    Address.Latitude = value is double dValue ? dValue : default(double?);
                    break;
                case nameof(AmoAddress.Longitude):
                    Address.Longitude = value is double dLonValue ? dLonValue : (double?)null;
                    break;
            }

            return true;
        }

        public bool GetValue(string key, out object value) {
            value = null;
            // A known key returns true even when the field is null, which the caller cannot tell
            // apart from a stored null.
            if (!Keys.Contains(key)) return false;
            switch (DataUtils.RemovePrefix(key, Prefix)) {
                case nameof(AmoAddress.Street):
                    value = Address.Street;
                    break;
                case nameof(AmoAddress.City):
                    value = Address.City;
                    break;
                case nameof(AmoAddress.State):
                    value = Address.State;
                    break;
                case nameof(AmoAddress.Country):
                    value = Address.Country;
                    break;
                case nameof(AmoAddress.PostalCode):
                    value = Address.PostalCode;
                    break;
                case nameof(AmoAddress.Latitude):
                    value = Address.Latitude;
                    break;
                case nameof(AmoAddress.Longitude):
                    value = Address.Longitude;
                    break;
            }

            return true;
        }

        /// <summary>
        /// A collector counts as empty when Address.Hash is null or empty, whatever its individual
        /// fields hold.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Address.Hash);
    }
}
