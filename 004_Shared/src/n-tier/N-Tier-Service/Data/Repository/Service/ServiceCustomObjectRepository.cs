using System;
using System.Runtime.Caching;
using Shared.Data.Repository.Service;
using Shared.Models.CoreModel;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    /// <summary>
    /// This @ModelObjectRepository is used on the service side of an N-Tier app <p>
    /// See the @COAasyncDoc for all details of the N-Tier system
    /// </summary>
    public class ServiceCustomObjectRepository : CustomObjectRepository
    {
        /// <summary>
        /// Create a new @CustomObjectRepository
        /// </summary>
        /// <param name="dbContextGenerator">the database context generator function to reload all repositories</param>
        public ServiceCustomObjectRepository(Func<IWelleLix> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null)
            : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Info("N-Tier Custom Object (Service-Side) Repo Created");
        }
    }
}
