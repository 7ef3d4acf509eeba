/*
 * Returns the provider's current Sources array on GET api/sources, exactly as the provider holds
 * it.
 */
using static ServiceBridge.HttpBridge;
using Shared.Models;
using System.Web.Http;

namespace ServiceBridge
{
    public class SourcesController : ApiController
    {
        [Route("api/sources")]
        [HttpGet]
        public Source[] Get()
        {
            return ServiceInteractions.SourcesProvider.Sources;
        }
    }
}
