/*
 * Adds a lookup of the current profile, keyed by record id, to the system-object repository.
 */
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    public interface IProfileRepository : ISystemObjectRepository
    {
        Task<Profile> GetCurrentProfile(string recordId);
    }
}
