/*
 * Declares key-based access to a record's properties, metadata, references and child tables. Child
 * tables come back as ImmutableList, so callers cannot add or remove rows through the returned
 * list.
 */
using Shared.Models.Model;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Shared.Models.CoreModel
{
    public interface IModelPropertyCollection
    {
        ImmutableList<T> GetChildTableReadonly<T>(string childTable) where T : IRecordInChildTable;

        object GetMetadata(string key);

        void SetMetadata(string key, object value);

        object GetProperty(string key);

        object GetProperty(string key, string dataType);

        void SetProperty(string key, object value);

        List<ModelProperty> GetPropertyCollection();

        /// <summary>
        /// References are read and written asynchronously, unlike plain properties.
        /// </summary>
        Task<IReferenceable> GetReference(string key);

        Task SetReference(string key, IReferenceable obj);

        List<string> GetReferenceKeys();
    }
}
