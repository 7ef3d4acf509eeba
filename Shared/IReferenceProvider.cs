using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Shared
{
    /// <summary>
    /// Reference values loaded from the cloud on OAuth login.
    /// </summary>
    public interface IReferenceProvider
    {
        /// <summary>
        /// Resolve a display name for a type:id reference.
        /// </summary>
        /// <param name="type">type.</param>
        /// <param name="id">salesforce id.</param>
        /// <returns>name object.</returns>
        Task<JObject> Resolve(string type, string id);
    }
}
