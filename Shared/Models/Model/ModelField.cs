/*
 * Holds one keyed string value together with the id of its parent record and a merged item id. It
 * offers plain getters and setters and a text form for debugging.
 */
using Shared.Models.CoreModel;

namespace Shared.Models.Model

{
    /// <summary>
    /// Just a simple class that holds a value
    /// </summary>
    public class ModelField : IModelField
    {
        private int _mergedItemId;
        private string _parentRecordId;


        private string _fieldKey;
        private string _fieldValue;

        /// <summary>
        /// Stores all four values as given, with no checks, so nulls are kept.
        /// </summary>
        public ModelField(string parentId, int mergedItemId, string key, string value)
        {
            _parentRecordId = parentId;
            _mergedItemId = mergedItemId;
            _fieldKey = key;
            _fieldValue = value;
        }

        public string GetParentRecordId()
        {
            return _parentRecordId;
        }

        public void SetParentRecordId(string parentRecordId)
        {
            _parentRecordId = parentRecordId;
        }

        public int GetMergedId()
        {
            return _mergedItemId;
        }

        public void SetMergedId(int value)
        {
            _mergedItemId = value;
        }

        public string GetKey()
        {
            return _fieldKey;
        }

        public void SetKey(string fieldKey)
        {
            _fieldKey = fieldKey;
        }


        public string GetValue()
        {
            return _fieldValue;
        }

        public void SetValue(string fieldValue)
        {
            _fieldValue = fieldValue;
        }

        /// <summary>
        /// Formats as "//key = value parentId" followed by a newline. Null parts appear empty
        /// because string concatenation treats null as an empty string.
        /// </summary>
        public string AsString()
        {
            return "//" + _fieldKey + " = " + _fieldValue + " " + _parentRecordId + "\n";
        }
    }
}
