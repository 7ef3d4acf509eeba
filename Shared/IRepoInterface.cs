namespace Shared
{
    /// <summary>
    /// RepoProvider
    /// </summary>
    public interface IRepoProvider
    {
        /// <summary>
        /// IOpportunities
        /// </summary>
        IOpportunitiesAgent Opportunities { get; }
    }
}
