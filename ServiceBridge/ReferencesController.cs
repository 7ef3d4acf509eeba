/*
 * Resolves a typed reference through the client service callbacks and returns the record it points
 * to as JSON.
 */
using System.Threading.Tasks;
using System.Web.Http;
using static ServiceBridge.HttpBridge;
using Newtonsoft.Json.Linq;
using Shared.Models;
using Shared.Models.CoreModel;

namespace ServiceBridge
{
    public class ReferencesController : ApiController
    {
        [Route("api/ref/{type}/{id}")]
        [HttpGet]
        public async Task<JObject> Get(string type, string id)
        {
            var reference = new ReferenceObject(type, id);
            // The callbacks have to be set before GetReference is called.
            reference.SetClientServiceCallbacks(ServiceInteractions.ClientServiceProvider);
            // If the result is null or not a CxLegacyReferenceable, the response is null.
            return (await reference.GetReference(true) as Shared.Models.Model.CxLegacyReferenceable)?.Record.ToJson();
        }
    }
}
