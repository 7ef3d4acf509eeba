/*
 * Extends the base repository with opportunity listing, search and merging, each filtered by an
 * OpportunitiesShowType where one is taken, and with roles that tie a contact to an opportunity.
 */
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Data.Repository.Interfaces
{
    public interface IOpportunitiesRepository : IBaseRepository
    {
        /// <summary>
        /// A role is found by the triple of opportunity id, contact id and role string, which the
        /// method name calls its effective primary key.
        /// </summary>
        Task<OpportunityRole> GetOpportunityRoleByEffectivePrimaryKey(string opportunityId, string contactId, string roleString);

        Task<IEnumerable<Opportunity>> GetOpportunities(SharedConstants.OpportunitiesShowType opportunitiesShowType);

        Task<JObject[]> GetSyncPendingItems();

        Task<IEnumerable<Opportunity>> ListAll();

        Task MarkPendingSyncsDone(IList<string> ids);

        Task<bool> MergeToDb(Opportunity opportunity);

        Task<List<Opportunity>> SearchOpportunities(string term, SharedConstants.OpportunitiesShowType opportunitiesShowType);

        /// <summary>
        /// Takes initialPrimaryKeyValues alongside the edited role, so an implementation can locate
        /// the stored row by the key it had before the edit.
        /// </summary>
        Task UpdateOpportunityRole(Opportunity opportunity, List<string> initialPrimaryKeyValues, OpportunityRole opportunityRole);

        Task<IList<Opportunity>> GetContactRelatedOpportunities(string contactId);
    }
}
