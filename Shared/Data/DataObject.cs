using System.Collections.Generic;

namespace Shared.Data
{
    /// <summary>
    /// Abstract data class used to create an associated dictionary of key-value pairs
    /// </summary>
    public abstract class DataObject
    {
        /// <summary>
        /// Associated dictionary of key-value pairs
        /// </summary>
        private readonly Dictionary<string, string> _fieldValues;

        /// <summary>
        /// Default constructor to create a new data object
        /// </summary>
        protected DataObject()
        {
            _fieldValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds all given key-value pairs to the existing dictionary
        /// </summary>
        /// <param name="fieldName">Name of the key within this dictionary</param>
        /// <param name="value">Value to be associated with this key in this dictionary</param>
        public void AddFieldValue(string fieldName, string value)
        {
            // Uses the indexer rather than Add, so a repeated field name replaces the earlier
            // value instead of throwing. A null field name throws ArgumentNullException.
            _fieldValues[fieldName] = value;
        }

        /// <summary>
        /// Retrieves the value of a given key name in the dictionary or null if it doesn't exist
        /// </summary>
        /// <param name="fieldName">Key name to retrieve</param>
        /// <returns>Value associated with the given key or null</returns>
        public string GetFieldValue(string fieldName)
        {
            // A missing key and a key stored with a null value both come back as null, so callers
            // cannot tell them apart. Keys match case-sensitively.
            return (_fieldValues.ContainsKey(fieldName)) ? _fieldValues[fieldName] : null;
        }
    }
}
