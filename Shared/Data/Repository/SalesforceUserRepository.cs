using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Shared.Constants;
using Shared.Data.Repository.Interfaces;
using Shared.Data.Repository.Service;
using Shared.Data.Repository.Service.Resolvers;
using Shared.Data.Repository.Service.Resolvers.Model;
using Shared.Models.CoreModel;
using NorvoRo;
using Shared.Models.Model;

namespace Shared.Data.Repository
{
    /// <inheritdoc />
    /// <summary>
    /// Repos in VELRIRIX are used early on by the Framework to run sync, and once initialized, will remain in a cached state, running
    /// queries on the database only when required. If you allow this object to fall out of scope by accident, any further sync tasks
    /// will be unable to be completed, and background tasks may suffer synchronization errors in VELRIRIX.
    /// Library consumers should first attempt to fetch a shared copy of a repo from an API like 
    /// <see cref="RepoFactory.GetSalesforceUserRepository" /> instead of manually constructing this class.
    /// </summary>
    public abstract class SalesforceUserRepository : ISalesforceUserRepository
    {
        #region Z-definitions in the Entity Framework Core Model
        /// <summary>
        /// Column names of the user table. Each constant's value is its own name, so renaming one
        /// means changing both the name and the string.
        /// </summary>
        private const string ZCOMPANYNAME = "ZCOMPANYNAME";
        private const string ZDEFAULTCURRENCYISOCODE = "ZDEFAULTCURRENCYISOCODE";
        private const string ZFIRSTNAME = "ZFIRSTNAME";
        private const string ZIDENTIFIER = "ZIDENTIFIER";
        private const string ZISACTIVE = "ZISACTIVE";
        private const string ZISCURRENTUSER = "ZISCURRENTUSER";
        private const string ZISTOMBSTONED = "ZISTOMBSTONED";
        private const string ZLANGUAGELOCALE = "ZLANGUAGELOCALE";
        private const string ZLASTNAME = "ZLASTNAME";
        private const string ZLOCALMODIFIEDDATE = "ZLOCALMODIFIEDDATE";
        private const string ZNEEDSYNC = "ZNEEDSYNC";
        private const string ZPHOTOURL = "ZPHOTOURL";
        private const string ZSECTIONNAME = "ZSECTIONNAME";
        private const string ZSORTKEY = "ZSORTKEY";
        private const string ZSOURCE = "ZSOURCE";
        private const string ZVISITEDAT = "ZVISITEDAT";
        #endregion Z-definitions in the Entity Framework Core Model

        /// <summary>
        /// nameof keeps this lock name equal to the class name through a rename. The fields lock
        /// uses a separate name so the two never share one.
        /// </summary>
        protected const string DbLockName = nameof(SalesforceUserRepository);
        protected const string DbFieldsLockName = "SalesforceUserFieldsRepository";

        /// <summary>
        /// The one child table name, "fields", is what GetChildTableNames returns. The list is
        /// immutable, so every caller can share the same instance.
        /// </summary>
        private ImmutableList<string> ChildTableNames { get; }
        private ImmutableDictionary<string, List<string>> ColumnFieldMap { get; }
        private ImmutableDictionary<string, List<string>> SearchFields { get; }
        /// <summary>
        /// Only the user fields table is listed here, although ChildTableDataSet can hold eight
        /// kinds of child table.
        /// </summary>
        protected readonly List<SharedConstants.ChildTableCacheElements> _allChildTables = new List<SharedConstants.ChildTableCacheElements>
        {
            SharedConstants.ChildTableCacheElements.SalesforceUserFields
        };
        protected ChildTableDataSet ChildSet { get; }
        protected readonly SalesforceUserResolver Resolver;
        /// <summary>
        /// Created empty here and passed to ChildSet as the same instance, so keys added through
        /// this property are the ones ChildSet reads. A non-null value marks a table for caching
        /// and null leaves it out. Property initializers run before the constructor body, so this
        /// exists by the time ChildSet is built.
        /// </summary>
        protected Dictionary<SharedConstants.ChildTableCacheElements, bool?> CachedChildren { get; } = new Dictionary<SharedConstants.ChildTableCacheElements, bool?>();
        /// <summary>
        /// volatile so a loop reading this on another thread sees the write from StopAllTasks
        /// instead of a stale value. Nothing in this class sets it back to false, so once raised it
        /// stays raised for this instance.
        /// </summary>
        protected volatile bool isStop;
        protected Func<IContentDbContext> DbContextGenerator { get; }
        protected IMetadataProvider MetadataProvider { get; }
        protected ISourcesProvider SourcesProvider { get; }
        protected IVelririxLogFactory LogFactory { get; }
        protected IVelririxLogger Logger { get; }
        protected IClientServiceProvider ServiceProvider { get; }
        /// <summary>
        /// Prepares a cache of Salesforce user related objects and sync data (the local part of the SF-Local-Service) for quick 
        /// reads and writes. Calling this function at all on initialization is optional, and should be removed if a
        /// cached object is unnecessary, but this is generally done at start-up time for VELRIRIX device sync logic.
        /// </summary>
        /// <param name="dbContextGenerator">
        /// A delegate that should return a <see cref="NorvoRo.IContentDbContext" /> object. 
        /// This object is then used to interact with the Sqlite database provided on the device for writing and reading
        /// Salesforce data.
        /// </param>
        /// <param name="metadataProvider">
        /// Provider used to grab configured ATI mappings from the service side to the Salesforce describe data on the device.
        /// </param>
        /// <param name="sourcesProvider">
        /// Provider used to grab configured field name mappings between ATI definitions and Salesforce objects. This is required because, while ATI may want a field called 
        /// "StartDate", it could be mapped to Salesforce "start_date", or "startdate", or "start_date_2015", etc.
        /// </param>
        /// <param name="logFactory">
        /// The <see cref="IVelririxLogFactory"/> used to create <see cref="IVelririxLogger"/> instances 
        /// and set their levels to have an easily configurable logger for logging actions happening in the Repositories.
        /// </param>
        /// <param name="csp">
        /// The <see cref="IClientServiceProvider"></see> instance for this object. Used to determine which context you are in
        /// </param>
        protected SalesforceUserRepository(Func<IContentDbContext> dbContextGenerator,
            IMetadataProvider metadataProvider,
            ISourcesProvider sourcesProvider,
            IVelririxLogFactory logFactory,
            IClientServiceProvider csp = null)
        {
            DbContextGenerator = dbContextGenerator;
            MetadataProvider = metadataProvider;
            SourcesProvider = sourcesProvider;
            LogFactory = logFactory;
            ServiceProvider = csp;
            ChildTableNames = new List<string>
            {
              "fields"
            }.ToImmutableList();

            // Every column maps to a two-item list: an empty first entry and the model field name
            // second. For example, ZFIRSTNAME maps to "" and FIELD_USER_FIRST_NAME. Keep that
            // shape when adding a column, since the resolver receives this map unchanged.
            ColumnFieldMap = new Dictionary<string, List<string>>
            {
                {ZCOMPANYNAME ,new List<string>{"", "CompanyName" } },
                {ZDEFAULTCURRENCYISOCODE ,new List<string>{"", "DefaultCurrencyIsoCode" } },
                {ZFIRSTNAME ,new List<string>{"", SharedConstants.FIELD_USER_FIRST_NAME } },
                {ZIDENTIFIER ,new List<string>{"", "Id" } },
                {ZISACTIVE ,new List<string>{"", SharedConstants.FIELD_USER_IS_ACTIVE } },
                {ZISCURRENTUSER ,new List<string>{"", "IsCurrentUser" } },
                {ZISTOMBSTONED ,new List<string>{"", "IsTombstoned" } },
                {ZLANGUAGELOCALE ,new List<string>{"","Language"  } },
                {ZLASTNAME ,new List<string>{"", SharedConstants.FIELD_USER_LAST_NAME } },
                {ZLOCALMODIFIEDDATE ,new List<string>{"", "local_modified_date" } },
                {ZPHOTOURL ,new List<string>{"", "SmallPhotoUrl" } },
                {ZSECTIONNAME ,new List<string>{"", "SectionName" } },
                {ZSORTKEY ,new List<string>{"", "SortKey" } },
                {ZSOURCE ,new List<string>{"", "source_id" } },
                {ZVISITEDAT ,new List<string>{"", "VisitedAt" } },
            }.ToImmutableDictionary();

            // Keys are the names a search asks for, and values are the fields it matches on. Most
            // names map to themselves, but "objectType" maps to "type".
            SearchFields = new Dictionary<string, List<string>>
            {
                {"CompanyName", new List<string> {"CompanyName"}},
                { SharedConstants.FIELD_USER_FIRST_NAME, new List<string> {SharedConstants.FIELD_USER_FIRST_NAME} },
                { SharedConstants.FIELD_USER_LAST_NAME, new List<string> {SharedConstants.FIELD_USER_LAST_NAME} },
                {"SectionName", new List<string> {"SectionName"}},
                {"SortKey", new List<string> {"SortKey"}},
                {"objectType", new List<string> {"type"}}
            }.ToImmutableDictionary();

            // Logger is a get-only property that stays null until this line. It must be assigned
            // before the resolver is built, because the resolver takes it as an argument.
            Logger = LogFactory.Create(this);
            Resolver = new SalesforceUserResolver(ChildTableNames, ColumnFieldMap, SearchFields, Logger);
            // ChildSet keeps the CachedChildren reference, not a copy. Tables registered later are
            // therefore seen by the set without rebuilding it.
            ChildSet = new ChildTableDataSet(
                DbContextGenerator,
                MetadataProvider,
                SourcesProvider,
                LogFactory,
                CachedChildren,
                ServiceProvider);
            
        }

        /// <summary>
        /// This function is meant to be called from <see cref="RepoFactory"/> only, and should
        /// never be called by library consumers directly. Calling this function means that any
        /// framework connections currently active during a web sync process will be stopped
        /// if they're stuck on static operations to the device database. 
        /// IMPORTANT: 
        /// For this to work, this repo (and all repos inheriting from this base)
        /// must only create an async task inside a while or foreach loop (and specifically not
        /// call the framework on a line right after awaiting resolution of an <see cref="Task"/>)
        /// so that this loop's condition will break this operation if <see cref="isStop"/> is set
        /// to true. 
        /// </summary>
        public void StopAllTasks()
        {
            // This only raises the flag. Running tasks end at their next check of isStop, not when
            // this method returns.
            isStop = true;
            Logger.Info("Stop all db tasks", nameof(StopAllTasks));
        }

        public virtual Task<ImmutableList<string>> GetChildTableNames()
        {
            // Task.Run only wraps the cached list; no database access happens here.
            return Task.Run(() => ChildTableNames);
        }

        public abstract Task<bool> Create<T>(T amo) where T : IModelObject;
        public abstract Task<bool> Delete<T>(T amo) where T : IModelObject;
        public abstract Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "",int limit = 100)
            where T : IModelObject;

        public abstract Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100) where T : IModelObject;
        public abstract Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IModelObject;

        /// <summary>
        /// Gets one user (the reference picker). A user has no address and is always loaded with its fields, so
        /// <paramref name="withAddresses"/> and <paramref name="withFields"/> change nothing.
        /// </summary>
        public virtual Task<T> GetByRecordId<T>(string recordId, bool withAddresses, bool withFields, bool findHidden = true) where T : IModelObject
        {
            // Always passes true for skipMarkAsVisited. findHidden defaults to true in this
            // overload but to false in the abstract one, so choosing an overload by dropping the
            // bool arguments changes which records can be found.
            return GetByRecordId<T>(recordId, findHidden, true);
        }

        public abstract Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject;
        public abstract Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject;

        public abstract Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100)
            where T : IModelObject;

        public abstract Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100) where T : IModelObject;

        public abstract Task<SearchIndexDetails> GetSearchIndexDetails();
        public abstract Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject;

        public abstract Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject;

        public abstract Task<List<T>> SearchByFirstNameLastName<T>(string searchText, int maxRes = 20) where T : IModelObject;

        public abstract Task<int> GetRecordsCount();

        public abstract Task<bool> Update<T>(T modelObject) where T : IModelObject;

        public abstract Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap);
        public abstract Task<SalesforceUser> GetCurrentUser();
        public abstract Task<IList<Email>> GetEmailsByRecordId(string userId);

        public abstract Task<IList<SalesforceUserField>> GetFieldsByRecordId(string id);
        public abstract Task<IList<Phone>> GetPhonesByRecordId(string userId);

        /// <summary>
        ///     Search users considering FirstName and LastName and not filtering IsActive, IsDeleted or job types. Useful for finding records you can't update.
        /// </summary>
        /// <param name="term">Term to search.</param>
        /// <returns>Users found.</returns>
        public abstract Task<IList<SalesforceUser>> SearchUsers(string term);
        public abstract Task<string> GetProfileName(string profileId);
       
    }
}
