/*
 * Adds one lookup for the current organization to the system-object repository.
 */
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    public interface IOrganizationRepository : ISystemObjectRepository
    {
        Task<Organization> GetCurrentOrganization();
    }
}
