/*
 * Serves metadata over HTTP GET, either one object type's metadata or the division map as a JSON
 * object.
 */
using System.Collections.Generic;
using static ServiceBridge.HttpBridge;
using Newtonsoft.Json.Linq;
using Shared.Metadata;
using System.Web.Http;

namespace ServiceBridge
{
    public class MetadataController : ApiController
    {
        [Route("api/metadata/{objectType}")]
        [HttpGet]
        public MetadataObject Get(string objectType)
        {
            return ServiceInteractions.MetadataProvider.GetObjectMetadata(objectType);
        }

        /// <summary>
        /// Web API gives the literal segment "divisionMap" priority over {objectType}, so this
        /// route wins for that path.
        /// </summary>
        [Route("api/metadata/divisionMap")]
        [HttpGet]
        public JObject Divisions()
        {
            // A null map is returned as an empty object {}, not as null.
            return JObject.FromObject(ServiceInteractions.MetadataProvider.DivisionMap ?? new Dictionary<string, int>());
        }
    }
}
