namespace Shared
{
    /// <summary>
    /// The repositories the older screens of the client window reach through <see cref="IServiceInteractions.RepoProvider"/>.
    /// </summary>
    public class RepoProvider : IRepoProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RepoProvider"/> class.
        /// </summary>
        /// <param name="serviceInteractions">service interactions.</param>
        public RepoProvider(IServiceInteractions serviceInteractions)
        {
            // One agent is created per provider and kept. The agent still fetches its repository
            // on each call.
            Opportunities = new OpportunitiesAgent(serviceInteractions);
        }

        /// <inheritdoc/>
        public IOpportunitiesAgent Opportunities { get; }
    }
}
