/*
 * Offers read and write HTTP endpoints for lightweight opportunity records. Every action gets a
 * new repository from RepoFactory and turns the results into JSON with ToAppJson, except Search,
 * which uses plain JObject serialization.
 */
using static ServiceBridge.HttpBridge;
using Newtonsoft.Json.Linq;
using Shared.Models.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace ServiceBridge
{
    public class OpportunitiesRepoController : ApiController
    {
        [Route("api/repo/opportunities")]
        [HttpGet]
        public async Task<JObject[]> List()
        {
            var list = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().ListAll();
            return list.Select(x => x.ToAppJson()).ToArray();
        }

        /// <summary>
        /// This action shares its route with List. Web API picks it only when the query supplies
        /// both relatedTo and id, because both parameters are required.
        /// </summary>
        [Route("api/repo/opportunities")]
        [HttpGet]
        public async Task<JObject[]> RelatedList(string relatedTo, string id)
        {
            IEnumerable<OpportunityLite> list;
            // An empty or missing id or relatedTo returns an empty array, and the repository is
            // never called.
            if(string.IsNullOrEmpty(id) || string.IsNullOrEmpty(relatedTo)) return new JObject[0];
            switch(relatedTo)
            {
                case "Account":
                    list = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().GetAccountRelatedOpportunities(id);
                    break;
                case "Contact":
                    list = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().GetContactRelatedOpportunities(id);
                    break;
                case "MasterAccount_AppOnly":
                    list = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().GetMasterAccountRelatedOpportunities(id);
                    break;
                // A relatedTo value that matches no case falls back to every record, so
                // relatedTo=Lead&id=5 returns the full list.
                default:
                    list = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().ListAll();
                    break;
            }
            return list.Select(x => x.ToAppJson()).ToArray();
        }

        /// <summary>
        /// The literal "search" segment takes priority over the {id} route, so this path never
        /// reaches Get.
        /// </summary>
        [Route("api/repo/opportunities/search")]
        [HttpGet]
        public async Task<JObject[]> Search()
        {
            var list = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().Search();
            // JObject.FromObject gives default serialization, so these objects may have a
            // different shape from the ToAppJson output of the other actions.
            return list.Select(JObject.FromObject).ToArray();
        }

        [Route("api/repo/opportunities/{id}")]
        [HttpGet]
        public async Task<JObject> Get(string id)
        {
            var item = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().Get(id);
            // A record that is not found gives a null response body.
            return item?.ToAppJson();
        }

        [Route("api/repo/opportunities/")]
        [HttpPatch]
        public async Task Update([FromBody] JObject json)
        {
            // The body is passed to the repository as it arrives, and nothing is returned to the
            // caller.
            await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().Update(json);
        }

        [Route("api/repo/opportunities/")]
        [HttpPost]
        public async Task<JObject> Add([FromBody] JObject json)
        {
            var item = await ServiceInteractions.RepoFactory.GetOpportunitiesLiteRepo().Create(json);
            // Returns the created record as JSON, or null when Create returns nothing.
            return item?.ToAppJson();
        }
    }
}
