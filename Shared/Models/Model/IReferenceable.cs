using Shared.Models.Model;

namespace Shared.Models.Model
{
    /// <summary>
    /// Lets a record be referred to by id, type and display name.
    /// </summary>
    public interface IReferenceable
    {
        ReferenceObject AsReferenceObject();
        /// <summary>
        /// Local RecordId (RID) for the object. Most objects use this.
        /// </summary>
        string GetRecordId();
        string GetRemoteId();
        string GetSalesforceType();

        string GetDisplayName();
    }
}
