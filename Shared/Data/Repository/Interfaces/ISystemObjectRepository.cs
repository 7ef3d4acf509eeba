using Shared.Models.CoreModel;

namespace Shared.Data.Repository.Interfaces
{
    /// <summary>
    /// A repository of Salesforce system objects (users, organisations, profiles, user roles).
    /// Its users (the user, organisation, profile and user-role repository interfaces) call only the
    /// base repository operations through it.
    /// </summary>
    public interface ISystemObjectRepository : IBaseRepository
    {
    }
}
