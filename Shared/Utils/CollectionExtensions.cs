using System.Collections.Generic;

namespace Shared.Utils
{
    /// <summary>
    /// Extensions of the collection types.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>Adds each of the items to the collection (for a dictionary, each key and value).</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            // Items are added one at a time. If Add throws partway, for example on a duplicate
            // dictionary key, the items before it stay added.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
