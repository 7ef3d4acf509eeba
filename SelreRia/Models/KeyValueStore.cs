using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using SelreRia.Db.Entities;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    /// <summary>
    /// Base for key/value stores that sit behind an in-memory cache. Init must run before any read
    /// or write, because _cache is filled by PopulateCache.
    /// </summary>
    public abstract class KeyValueStore
    {
        protected Dictionary<string, KeyValueEntity> _cache;

        public virtual void Init()
        {
            PopulateCache();
        }

        protected abstract void PopulateCache();

        protected abstract KeyValueEntity AddToCollection(string key, string item);

        protected abstract void RemoveFromCollection(string key);

        protected abstract void SaveChanges();

        /// <summary>
        /// Retrieve a value from the store. Returns null
        /// if not a key
        /// </summary>
        /// <param name="key">The id</param>
        /// <returns></returns>
        public string GetValue(string key)
        {
            if (!_cache.TryGetValue(key, out var val))
            {
                return null;
            }

            return val.Value;
        }

        /// <summary>
        /// Gets all the values from the store
        /// </summary>
        /// <returns></returns>
        public KeyValuePair<string, string>[] GetAll()
        {
            return _cache.Select(x => new KeyValuePair<string, string>(x.Key, x.Value.Value)).ToArray();
        }

        /// <summary>
        /// Gets the value and converts it to the specified type
        /// </summary>
        /// <typeparam name="TE"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public TE GetValue<TE>(string key)
        {
            var val = GetValue(key);
            if (string.IsNullOrEmpty(val))
            {
                return default;
            }

            // Converts with the invariant culture, so "1.5" reads as 1.5 whatever the user's
            // locale. A missing or empty value gives default(TE). Text that does not convert
            // throws.
            return (TE)System.Convert.ChangeType(val, typeof(TE), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Puts a item in the collection by key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="item"></param>
        public void SetValue(string key, string item)
        {
            if (!_cache.TryGetValue(key, out var val))
            {
                // The new row is saved before the cache gets it, and it is cached under the key
                // the subclass returns.
                var record = AddToCollection(key, item);
                SaveChanges();
                _cache[record.Key] = record;
            }
            else
            {
                val.Value = item.GetInvariantString();
                SaveChanges();
            }
        }

        /// <summary>
        /// Makes a single SaveChanges call for the whole batch. If a key appears twice, the second
        /// value overwrites the first, because the first is already cached.
        /// </summary>
        public void SetValues(IEnumerable<KeyValuePair<string, string>> items)
        {
            foreach (var item in items)
            {
                if (!_cache.TryGetValue(item.Key, out var val))
                {
                    var record = AddToCollection(item.Key, item.Value);
                    _cache[record.Key] = record;
                }
                else
                {
                    val.Value = item.Value;
                }
            }

            SaveChanges();
        }

        /// <summary>
        /// removes a item from the collection by key
        /// </summary>
        /// <param name="key"></param>
        public void Remove(string key)
        {
            if (_cache.ContainsKey(key))
            {
                // The row is removed and saved before the cache entry goes, so a failed save
                // leaves the key cached.
                RemoveFromCollection(key);
                SaveChanges();
                _cache[key] = null;
                _cache.Remove(key);
            }
        }
    }
}
