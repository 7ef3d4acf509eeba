/*
 * Contact that groups original contacts, which can be read, replaced or fetched asynchronously,
 * with derived fields recomputed.
 */
namespace Shared.Models.Model
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IMergedContact : IContact
    {
        Task<List<IContact>> GetAllOriginalContacts();

        List<IContact> GetOriginalContacts();

        void SetOriginalContacts(List<IContact> originalContacts);

        void UpdateDerivedFields();
    }
}
