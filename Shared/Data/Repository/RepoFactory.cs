using System;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Data.Repository.Client;
using Shared.Data.Repository.Service;
using Shared.Models.CoreModel;

namespace Shared.Data.Repository
{
    /// <summary>
    /// Hands out repositories that share one context generator and one provider set. Seven
    /// repositories are cached per factory, while custom object and opportunity repositories are
    /// built new on every call.
    /// </summary>
    public class RepoFactory
    {
        private readonly Func<NorvoRo.IContentDbContext> _contextGenerator;
        private readonly IMetadataProvider _metadataProvider;
        private readonly ISourcesProvider _sourcesProvider;
        private readonly IVelririxLogFactory _logFactory;
        private readonly IClientServiceProvider _clientServiceProvider;

        // separate caches for each repo type in case we want different caches for each down the road
        private readonly Lazy<OpportunitiesLiteRepo> _opportunitiesLiteRepoCache;
        /// <summary>
        /// A Lazy built from a delegate is thread-safe by default, so each cached repository is
        /// constructed at most once per factory, even when several threads ask for it at the same
        /// time.
        /// </summary>
        private readonly Lazy<ActivityItemRepository> _activityItemRepositoryCache;
        private readonly Lazy<ContactRepository> _contactRepositoryCache;
        private readonly Lazy<SalesforceUserRepository> _salesforceUserRepositoryCache;
        private readonly Lazy<OrganizationRepository> _organizationRepositoryCache;
        private readonly Lazy<ProfileRepository> _profileRepositoryCache;
        private readonly Lazy<UserRoleRepository> _userRoleRepositoryCache;

        /// <summary>
        ///     Because the mechanism for fetching a datacontext differs depending on where it's being called from,
        ///     we pass in an object to this constructor to abstract away access to it. Normally this delegate
        ///     will fetch a lazily loaded singleton object (<see cref="DataController" />) on the client side
        ///     and an async/task constructed anonymous DataContext inside a using block on the service side.
        /// </summary>
        /// <param name="contextGenerator">
        ///     A delegate that should return a <see cref="NorvoRo.IContentDbContext" /> object.
        ///     This object is then used to interact with the Sqlite database provided on the device for writing and
        ///     reading
        ///     Salesforce data.
        /// </param>
        /// <param name="metadataProvider">
        ///     Provider used to grab configured ATI mappings from the service side to the Salesforce describe data on the device.
        /// </param>
        /// <param name="sourcesProvider">
        ///     Provider used to grab configured field name mappings between ATI definitions and Salesforce objects. This is
        ///     required because, while ATI may want a field called
        ///     "StartDate", it could be mapped to Salesforce "start_date", or "startdate", or "start_date_2015", etc.
        /// </param>
        /// <param name="logFactory">
        ///     The <see cref="IVelririxLogFactory" /> used to create <see cref="IVelririxLogger" /> instances and set their
        ///     levels to have an easily configurable logger for logging actions happening in the Repositories.
        /// </param>
        /// <param name="csp">
        ///     The <see cref="IClientServiceProvider"></see> instance for this object. Used to determine which context you are in
        /// </param>
        public RepoFactory(Func<NorvoRo.IContentDbContext> contextGenerator,
            IMetadataProvider metadataProvider,
            ISourcesProvider sourcesProvider,
            IVelririxLogFactory logFactory,
            IClientServiceProvider csp)
        {
            _contextGenerator = contextGenerator;
            _metadataProvider = metadataProvider;
            _sourcesProvider = sourcesProvider;
            _logFactory = logFactory;
            _clientServiceProvider = csp;
            // GetParent() runs the first time the lite repo is requested, not here, so it sees
            // whatever the service provider returns at that moment.
            _opportunitiesLiteRepoCache = new Lazy<OpportunitiesLiteRepo>(() => new OpportunitiesLiteRepo(_clientServiceProvider.GetParent(), _contextGenerator, _metadataProvider, _sourcesProvider, _logFactory));
            _activityItemRepositoryCache = new Lazy<ActivityItemRepository>(() => new Service.ServiceActivityItemRepository(_contextGenerator, _metadataProvider, _sourcesProvider, _logFactory, _clientServiceProvider));
            _contactRepositoryCache = new Lazy<ContactRepository>(() => new ServiceContactRepository(_contextGenerator, _metadataProvider, _sourcesProvider, _logFactory, _clientServiceProvider));
            _salesforceUserRepositoryCache = new Lazy<SalesforceUserRepository>(() => new ServiceSalesforceUserRepository(_contextGenerator, _metadataProvider, _sourcesProvider, _logFactory, _clientServiceProvider));
            _organizationRepositoryCache = new Lazy<OrganizationRepository>(() => new ServiceOrganizationRepository(_contextGenerator, _metadataProvider, _sourcesProvider, _logFactory, _clientServiceProvider));
            _profileRepositoryCache = new Lazy<ProfileRepository>(() => new ServiceProfileRepository(_contextGenerator, _metadataProvider, _sourcesProvider, _logFactory, _clientServiceProvider));
            _userRoleRepositoryCache = new Lazy<UserRoleRepository>(() => new ServiceUserRoleRepository(_contextGenerator, _metadataProvider, _sourcesProvider, _logFactory, _clientServiceProvider));


        }
        public ActivityItemRepository GetActivityItemRepository()
        {
            return _activityItemRepositoryCache.Value;
        }
        public ActivityItemQueue GetActivityItemQueue()
        {
            // The queue is shared across the process. Only members that are still null get filled,
            // so the first factory to call this supplies them and later factories never replace
            // them.
            var singletonInstance = ActivityItemQueue.Instance;
            if (singletonInstance.DbContextGenerator == null)
                singletonInstance.DbContextGenerator = _contextGenerator;
            if (singletonInstance.MetadataProvider == null)
                singletonInstance.MetadataProvider = _metadataProvider;
            if (singletonInstance.SourceProvider == null)
                singletonInstance.SourceProvider = _sourcesProvider;
            if (singletonInstance.ServiceInteractions == null)
                singletonInstance.ServiceInteractions = _clientServiceProvider.GetParent();
            return singletonInstance;
        }
        public ContactRepository GetContactRepository()
        {
            return _contactRepositoryCache.Value;
        }
        public CustomObjectRepository GetCustomObjectRepository()
        {
            // A non-null generator selects the service-side repository. With a null generator, the
            // client repository is built and receives that null. Each call creates a new instance,
            // so StopAllRepoTasks never reaches it.
            return _contextGenerator != null
                ? (CustomObjectRepository)new Service.ServiceCustomObjectRepository(
                    _contextGenerator,
                    _metadataProvider,
                    _sourcesProvider,
                    _logFactory,
                    _clientServiceProvider)
                : new ClientCustomObjectRepository(_contextGenerator,
                    _metadataProvider,
                    _sourcesProvider,
                    _logFactory,
                   _clientServiceProvider);
        }
        public OpportunitiesRepository GetOpportunitiesRepository()
        {
            // Uses the same selection as custom objects: the service repository when a generator
            // exists, the client one otherwise, and it is never cached.
            return _contextGenerator != null
                ? (OpportunitiesRepository)new Service.ServiceOpportunitiesRepository(
                    _contextGenerator,
                    _metadataProvider,
                    _sourcesProvider,
                    _logFactory,
                    _clientServiceProvider)
                : new ClientOpportunitiesRepository(_contextGenerator,
                    _metadataProvider,
                    _sourcesProvider,
                    _logFactory,
                   _clientServiceProvider);
        }
        public SalesforceUserRepository GetSalesforceUserRepository()
        {
            return _salesforceUserRepositoryCache.Value;
        }

        public OpportunitiesLiteRepo GetOpportunitiesLiteRepo()
        {
            return _opportunitiesLiteRepoCache.Value;
        }

        /// <summary>
        ///     Whenever a Client goes through the Login -> RemotePage path, this function should be called
        ///     after logout so that any memory and db leaks which may occur during this process are minimized.
        ///     This function will destroy all cached queries and any pending framework connections.
        ///     To restart these, simply call an API from the appropriate repo to re-prime the cached use.
        ///     -----------------------------------------------------------------
        ///     IMPORTANT!
        ///     It is strongly recommended that any call which stops all repo tasks should also clean the cached connection
        ///     objects
        ///     in <see cref="SQLiteDataContext.DataController"></see>.
        /// </summary>
        public void StopAllRepoTasks()
        {
            // Reading Value builds any repository not yet created, so this constructs all seven
            // before stopping them. Opportunity and custom object repositories are not stopped
            // here.
            _contactRepositoryCache.Value?.StopAllTasks();
            _opportunitiesLiteRepoCache.Value?.StopAllTasks();
            _activityItemRepositoryCache.Value?.StopAllTasks();
            _salesforceUserRepositoryCache.Value?.StopAllTasks();
            _organizationRepositoryCache.Value?.StopAllTasks();
            _userRoleRepositoryCache.Value?.StopAllTasks();
            _profileRepositoryCache.Value?.StopAllTasks();
        }

        /// <summary>
        /// For any other name this returns null itself, not a task of null, so callers must check
        /// the result before awaiting it.
        /// </summary>
        public System.Threading.Tasks.Task<AbstractModelObject> GetCurrentSystemObject(string systemObject)
        {
            if (systemObject == "User")
            {
                // Task.Run keeps the blocking .Result off the caller's thread. A failure surfaces
                // wrapped in an AggregateException.
                return System.Threading.Tasks.Task.Run<AbstractModelObject>(() => _salesforceUserRepositoryCache.Value.GetCurrentUser().Result);
            }
            if (systemObject == "Organization")
            {
                return System.Threading.Tasks.Task.Run<AbstractModelObject>(() => _organizationRepositoryCache.Value.GetCurrentOrganization().Result);
            }
            if (systemObject == SharedConstants.TYPE_USER_ROLE)
            {                
                return System.Threading.Tasks.Task.Run<AbstractModelObject>(() =>
                {
                    // GetAwaiter().GetResult() rethrows the original exception. The .Result used
                    // below wraps it in an AggregateException instead.
                    var user = _salesforceUserRepositoryCache.Value.GetCurrentUser().GetAwaiter().GetResult();
                    // The property holds JSON text. When the property is missing, the task's
                    // result is null rather than an error.
                    var roleFieldAsJsonID = user.GetProperty("UserRole_velririx");
                    if (roleFieldAsJsonID == null)
                    {
                        return null;
                    }
                    // When the JSON has no "identifier" key, id is null and is still passed to
                    // GetCurrentUserRole.
                    var id = JObject.Parse(roleFieldAsJsonID.ToString())["identifier"]?.ToString();
                    var roleObj = _userRoleRepositoryCache.Value.GetCurrentUserRole(id).Result;
                    return roleObj;
                });
            }
            if (systemObject == SharedConstants.TYPE_USER_PROFILE)
            {
                return System.Threading.Tasks.Task.Run<AbstractModelObject>(() =>
                {
                    var user = _salesforceUserRepositoryCache.Value.GetCurrentUser().GetAwaiter().GetResult();
                    // Same JSON lookup as the role branch, but on ProfileId_velririx.
                    var roleFieldAsJsonID = user.GetProperty("ProfileId_velririx");
                    if (roleFieldAsJsonID == null)
                    {
                        return null;
                    }
                    // A missing "identifier" key gives a null id, which is still passed to
                    // GetCurrentProfile.
                    var id = JObject.Parse(roleFieldAsJsonID.ToString())["identifier"]?.ToString();
                    var roleObj = _profileRepositoryCache.Value.GetCurrentProfile(id).Result;
                    return roleObj;
                });
            }
            return null;

        }
    }

}
