using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Models.Model;

namespace Shared
{
    /// <summary>
    /// Opportunity Agent Provider to abstract opportunity instance current user session.
    /// </summary>
    public interface IOpportunitiesAgent
    {
        /// <summary>
        /// List scoped opportunities.
        /// </summary>
        /// <returns>enumerable collection of opportunities.</returns>
        Task<IEnumerable<OpportunityLite>> List();

        /// <summary>
        /// Return a minimal set of opportunities using a search query.
        /// </summary>
        /// <returns>list of results.</returns>
        Task<IEnumerable<OpportunitySearchItem>> Search();

        /// <summary>
        /// Gets a scoped opportunity by id.
        /// </summary>
        /// <param name="id">opportunity id.</param>
        /// <returns>full opportunity instance.</returns>
        Task<OpportunityLite> Get(string id);

        /// <summary>
        /// Updates a scoped opportunity instance.
        /// </summary>
        /// <param name="opportunity">opportunity instance.</param>
        /// <returns>task.</returns>
        Task Update(OpportunityLite opportunity);

        /// <summary>
        /// Creates and returns a new scoped opportunity instance.
        /// </summary>
        /// <param name="opportunity">entity to create from.</param>
        /// <returns>new opportunity instance.</returns>
        Task<OpportunityLite> Create(OpportunityLite opportunity);

        /// <summary>
        /// Retrieves user opportunities related to an account record.
        /// </summary>
        /// <param name="id">account record id.</param>
        /// <returns>list if found.</returns>
        Task<IEnumerable<OpportunityLite>> GetAccountRelatedOpportunities(string id);

        /// <summary>
        /// Retrieves user opportunities related to a contact record.
        /// </summary>
        /// <param name="id">contact record id.</param>
        /// <returns>list if found.</returns>
        Task<IEnumerable<OpportunityLite>> GetContactRelatedOpportunities(string id);
    }
}
