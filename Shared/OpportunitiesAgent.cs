namespace Shared
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Shared.Data.Repository;
    using Shared.Models.Model;

    /// <summary>
    /// The opportunities of the user's session, over the content database's opportunities repository.
    /// </summary>
    public class OpportunitiesAgent : IOpportunitiesAgent
    {
        private readonly IServiceInteractions _serviceInteractions;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpportunitiesAgent"/> class.
        /// </summary>
        /// <param name="serviceInteractions">service interactions whose repo factory holds the opportunities repository.</param>
        public OpportunitiesAgent(IServiceInteractions serviceInteractions)
        {
            _serviceInteractions = serviceInteractions;
        }

        /// <summary>
        /// The repository is fetched from the factory on every call and never cached. Whatever the
        /// factory returns at call time is used.
        /// </summary>
        private OpportunitiesLiteRepo Repo => _serviceInteractions.RepoFactory.GetOpportunitiesLiteRepo();

        /// <inheritdoc/>
        public Task<IEnumerable<OpportunityLite>> List()
        {
            return Repo.ListAll();
        }

        /// <inheritdoc/>
        public Task<IEnumerable<OpportunitySearchItem>> Search()
        {
            return Repo.Search();
        }

        /// <inheritdoc/>
        public Task<OpportunityLite> Get(string id)
        {
            return Repo.Get(id);
        }

        /// <inheritdoc/>
        public Task Update(OpportunityLite opportunity)
        {
            // A null opportunity is not rejected here; the repository receives null. The model is
            // converted to app JSON before it reaches the repository.
            return Repo.Update(opportunity?.ToAppJson());
        }

        /// <inheritdoc/>
        public Task<OpportunityLite> Create(OpportunityLite opportunity)
        {
            // Same conversion as Update; a null opportunity passes null on to the repository.
            return Repo.Create(opportunity?.ToAppJson());
        }

        /// <inheritdoc/>
        public Task<IEnumerable<OpportunityLite>> GetAccountRelatedOpportunities(string id)
        {
            return Repo.GetAccountRelatedOpportunities(id);
        }

        /// <inheritdoc/>
        public Task<IEnumerable<OpportunityLite>> GetContactRelatedOpportunities(string id)
        {
            return Repo.GetContactRelatedOpportunities(id);
        }
    }
}
