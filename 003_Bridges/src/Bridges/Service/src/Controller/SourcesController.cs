using HttpBridge;
using Shared.Models;
using System.Web.Http;

namespace ServiceBridge
{
    public class SourcesController
    {
        [Route("api/sources")]
        [HttpGet]
        public EvdeTec[] Get()
        {
            return ServiceInteractions.SourcesProvider.Sources;
        }
    }
}
