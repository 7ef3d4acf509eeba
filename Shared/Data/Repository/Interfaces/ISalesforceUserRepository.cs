/*
 * Extends the system-object repository with user lookups: the current user, a user's emails,
 * phones and fields by record id, a text search, and a profile name by profile id.
 */
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    public interface ISalesforceUserRepository : ISystemObjectRepository
    {
        Task<SalesforceUser> GetCurrentUser();

        Task<IList<Email>> GetEmailsByRecordId(string userId);

        Task<IList<SalesforceUserField>> GetFieldsByRecordId(string id);

        Task<IList<Phone>> GetPhonesByRecordId(string userId);

        Task<IList<SalesforceUser>> SearchUsers(string term);

        Task<string> GetProfileName(string profileId);
    }
}
