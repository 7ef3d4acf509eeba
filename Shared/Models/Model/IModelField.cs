/*
 * Contract for one string key/value field that also records its parent record id and an integer
 * merged id.
 */
namespace Shared.Models.Model
{
    public interface IModelField
    {
        string GetParentRecordId();
        void SetParentRecordId(string parentRecordId);
        int GetMergedId();
        void SetMergedId(int mergedId);
        /// <summary>
        /// Gets this object's field's name (key).
        /// </summary>
        string GetKey();
        void SetKey(string fieldKey);
        string GetValue();
        void SetValue(string fieldValue);
    }
}
