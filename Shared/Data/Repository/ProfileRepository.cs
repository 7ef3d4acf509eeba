/*
 * Prepares the shared members of a profile repository while derived classes do the actual database
 * work. The constructor first stores the injected context factory and providers. It then builds a
 * single-entry child table list and a three-key column map, creates the logger, and passes the
 * list, the map and the logger into a ProfileResolver. It also creates a ChildTableDataSet over
 * the same factory, providers and CachedChildren dictionary. Derived classes supply
 * GetCurrentProfile and the generic create, query, search, merge and sync-marking methods, and
 * StopAllTasks sets the volatile stop flag.
 */
using Shared.Constants;
using Shared.Data.Repository.Interfaces;
using Shared.Data.Repository.Service;
using Shared.Data.Repository.Service.Resolvers;
using Shared.Data.Repository.Service.Resolvers.Model;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System;
using NorvoRo;

namespace Shared.Data.Repository
{
    /// <summary>
    /// This class abstracts functionality related to retrieving categorized Velririx objects from the database.
    /// </summary>
    public abstract class ProfileRepository : IProfileRepository
    {
        /// <summary>
        /// Two separate lock names, one for profile records and one for their fields table; they
        /// are protected constants available to derived classes.
        /// </summary>
        protected const string DbLockName = "ProfileRepository";
        protected const string DbFieldsLockName = "ProfileFieldsRepository";

        /// <summary>
        /// To let each function know to stop()
        /// </summary>
        protected volatile bool isStop = false;

        protected Func<IContentDbContext> DbContextGenerator { get; }
        protected IMetadataProvider MetadataProvider { get; }
        protected ISourcesProvider SourcesProvider { get; }
        protected IVelririxLogFactory LogFactory { get; }
        protected IClientServiceProvider ServiceProvider { get; }
        protected IVelririxLogger Logger { get; }
        protected readonly PropertyResolver Resolver;

        protected readonly List<SharedConstants.ChildTableCacheElements> _allChildTables =
            new List<SharedConstants.ChildTableCacheElements>
            {
                SharedConstants.ChildTableCacheElements.OrganizationFields
            };

        /// <summary>
        /// Starts empty and holds a nullable bool for each child-table key; the constructor passes
        /// this same instance to ChildSet.
        /// </summary>
        protected Dictionary<SharedConstants.ChildTableCacheElements, bool?> CachedChildren { get; } =
            new Dictionary<SharedConstants.ChildTableCacheElements, bool?>();

        protected ChildTableDataSet ChildSet { get; }

        private static readonly string ZSOURCE = "ZSOURCE";
        private static readonly string ZIDENTIFIER = "ZIDENTIFIER";
        private static readonly string ZNAME = "ZNAME";
        private ImmutableList<string> ChildTableNames { get; }
        private ImmutableDictionary<string, List<string>> ColumnFieldMap { get; }
        private ImmutableDictionary<string, List<string>> SearchFields { get; }


        /// <summary>
        /// Assignment order matters: ChildTableNames and ColumnFieldMap must be set before
        /// ProfileResolver is built, and Logger before it too, since each is read-only after
        /// construction.
        /// </summary>
        protected ProfileRepository(
            Func<IContentDbContext> dbContextGenerator,
            IMetadataProvider metadataProvider,
            ISourcesProvider sourcesProvider,
            IVelririxLogFactory logFactory,
            IClientServiceProvider csp)
        {
            DbContextGenerator = dbContextGenerator;
            MetadataProvider = metadataProvider;
            SourcesProvider = sourcesProvider;
            LogFactory = logFactory;
            ServiceProvider = csp;

            ChildTableNames = new List<string>
                {
                    "fields"
                }
                .ToImmutableList();

            // Every key maps to a list of two strings, an empty first entry and the model field
            // name second, such as ZIDENTIFIER to "Id"; unlike the organization map there is no
            // current-record column.
            ColumnFieldMap = new Dictionary<string, List<string>>
            {
                { ZIDENTIFIER, new List<string> { "", "Id" } },
                { ZNAME, new List<string> { "", "Name" } },
                { ZSOURCE, new List<string> { "", "source_id" } },
            }.ToImmutableDictionary();
            
            Logger = LogFactory.Create(this);
            Resolver = new ProfileResolver(
                ChildTableNames,
                ColumnFieldMap,
                SearchFields,
                Logger);
            
            // The child-table data set is built from the same dependencies as this repository, so
            // its database contexts come from the same factory.
            ChildSet = new ChildTableDataSet(
                DbContextGenerator,
                MetadataProvider,
                SourcesProvider,
                LogFactory,
                CachedChildren,
                ServiceProvider);
        }

        /// <summary>
        /// Stop all tasks
        /// </summary>
        public void StopAllTasks()
        {
            // A volatile write, so threads reading isStop see it at once; no member here resets
            // it, so the repository stays stopped.
            isStop = true;
            this.Logger.Info("Stop all db tasks", "StopAllTasks");
        }

        /// <summary>
        /// Unlike the generic lookups, this takes the record id as a plain string and returns the
        /// typed Profile.
        /// </summary>
        public abstract Task<Profile> GetCurrentProfile(string getRecordId);

        public abstract Task<bool> Create<T>(T amo)
            where T : IModelObject;

        public abstract Task<bool> Delete<T>(T amo)
            where T : IModelObject;

        /// <summary>
        /// Hidden records are included by default here, and at most 100 rows come back unless a
        /// limit is passed.
        /// </summary>
        public abstract Task<IList<T>> GetAll<T>(
            string whereClause = "",
            IList<string> bindVars = null,
            bool findHidden = true,
            string sortClause = "",
            int limit = 100)
            where T : IModelObject;

        public abstract Task<IList<T>> GetAllNonHidden<T>(
            string whereClause = "",
            IList<string> bindVars = null,
            string sortClause = "",
            int limit = 100)
            where T : IModelObject;

        public abstract Task<T> GetByRecordId<T>(
            string recordId,
            bool findHidden = false,
            bool skipMarkAsVisited = true)
            where T : IModelObject;

        public abstract Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited)
            where T : IModelObject;

        public abstract Task<IList<T>> GetMultiple<T>(IList<string> recordList)
            where T : IModelObject;

        public abstract Task<IList<T>> GetRecentRecordsNonHidden<T>(
            string whereClause, IList<string> bindVars, int limit = 100)
            where T : IModelObject;

        public abstract Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100)
            where T : IModelObject;

        public abstract Task<SearchIndexDetails> GetSearchIndexDetails();

        public abstract Task<bool> MergeToDb<T>(IList<T> amo)
            where T : IModelObject;

        public abstract Task<IList<T>> Search<T>(
            string term,
            IList<string> subtypes,
            string whereClause,
            IList<string> bindVars)
            where T : IModelObject;

        public abstract Task<List<T>> SearchByFirstNameLastName<T>(string searchText, int maxResults = 20)
            where T : IModelObject;

        public abstract Task<int> GetRecordsCount();

        public virtual Task<ImmutableList<string>> GetChildTableNames()
        {
            // The immutable list is returned by reference from a thread-pool task, so callers
            // share one instance that none of them can change.
            return Task.Run(() => this.ChildTableNames);
        }


        public abstract Task<bool> Update<T>(T modelObject)
            where T : IModelObject;

        public abstract Task UpdateRecordsAsSynced(
            Dictionary<string, long> recordIdToLocalModifiedDateMap);
    }
}
