using Shared.Models.CoreModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    /// <summary>
    /// A repository of custom objects: the base repository operations plus the parameterless overloads.
    /// </summary>
    public interface ICustomObjectRepository : IBaseRepository
    {
        /// <summary>
        /// Gets every custom object.
        /// </summary>
        Task<IList<T>> GetAll<T>() where T : IModelObject;

        /// <summary>
        /// Gets one custom object by its record id.
        /// </summary>
        /// <param name="recordId">Record id of the object.</param>
        Task<T> GetByRecordId<T>(string recordId) where T : IModelObject;
    }
}
