/*
 * Adds a lookup of the current user role, keyed by record id, to the system-object repository.
 */
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    public interface IUserRoleRepository : ISystemObjectRepository
    {
        Task<UserRole> GetCurrentUserRole(string recordId);
    }
}
