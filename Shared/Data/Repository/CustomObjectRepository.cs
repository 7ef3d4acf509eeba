/*
 * Supplies the shared setup for custom-object repositories. The constructor stores the injected
 * database-context factory, metadata provider, sources provider, log factory and optional client
 * service provider. It then builds the child table list, the column-to-field map and the search
 * field map, and passes them with a logger to a CustomObjectResolver. Derived classes implement
 * every data operation declared abstract here and reach the resolver and providers through
 * protected members. StopAllTasks only raises a volatile stop flag and logs it; any reaction to
 * that flag rests with code that reads it.
 */
namespace Shared.Data.Repository
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Threading.Tasks;
	using Shared.Data.Repository.Interfaces;
	using Shared.Data.Repository.Service.Resolvers.Model;
	using Shared.Models.CoreModel;

	using NorvoRo;

	/// <summary>
	/// A custom object repository base class.
	/// </summary>
	public abstract class CustomObjectRepository : ICustomObjectRepository
	{
		/// <summary>
		/// Database column names. Each constant's value equals its own name except the ZPROPERTY_nn
		/// ones, which drop the underscore and the leading zero, so ZPROPERTY_01 holds
		/// "ZPROPERTY1".
		/// </summary>
		private const string ZIDENTIFIER = "ZIDENTIFIER";
		private const string ZISINLIST = "ZISINLIST";
		private const string ZISTOMBSTONED = "ZISTOMBSTONED";
		private const string ZPROPERTY_01 = "ZPROPERTY1";
		private const string ZPROPERTY_02 = "ZPROPERTY2";
		private const string ZPROPERTY_03 = "ZPROPERTY3";
		private const string ZPROPERTY_04 = "ZPROPERTY4";
		private const string ZPROPERTY_05 = "ZPROPERTY5";
		private const string ZPROPERTY_06 = "ZPROPERTY6";
		private const string ZPROPERTY_07 = "ZPROPERTY7";
		private const string ZPROPERTY_08 = "ZPROPERTY8";
		private const string ZPROPERTY_09 = "ZPROPERTY9";
		private const string ZPROPERTY_10 = "ZPROPERTY10";
		private const string ZSORTNUMBER = "ZSORTNUMBER";
		private const string ZSORTSTRING = "ZSORTSTRING";
		private const string ZSOURCE = "ZSOURCE";
		private const string ZRECORDTYPEID = "ZRECORDTYPEID";
		private const string ZREMOTEID = "ZREMOTEID";
		private const string ZSECTIONNAME = "ZSECTIONNAME";
		private const string ZSYNCERRORMESSAGE = "ZSYNCERRORMESSAGE";
		private const string ZSYNCERRORCODE = "ZSYNCERRORCODE";
		private const string ZSYNCERRORFIELDS = "ZSYNCERRORFIELDS";
		private const string ZSYNCSTATUS = "ZSYNCSTATUS";
		private const string ZTYPE = "ZTYPE";
		private const string ZVERSION = "ZVERSION";
		private const string ZVISITEDAT = "ZVISITEDAT";

		/// <summary>
		/// Holds "fields" and "relationships"; it is set once in the constructor and handed out
		/// unchanged by GetChildTableNames.
		/// </summary>
		private ImmutableList<string> ChildTableNames { get; }

		/// <summary>
		/// Keyed by column name. Each value is a two-item list: the column name again, then the
		/// model field it fills, so ZSOURCE gives [ZSOURCE, "source_id"].
		/// </summary>
		private ImmutableDictionary<string, List<string>> ColumnFieldMap { get; }

		/// <summary>
		/// Its only entry maps the search key "objectType" to the list ["objectType", "type"].
		/// </summary>
		private ImmutableDictionary<string, List<string>> SearchFields { get; }

		/// <summary>
		/// Built from the three maps and the logger at the end of the constructor; it is readonly,
		/// so it cannot be replaced after construction.
		/// </summary>
		protected readonly CustomObjectResolver Resolver;

		protected Func<IContentDbContext> DbContextGenerator { get; }

		protected IMetadataProvider MetadataProvider { get; }

		protected ISourcesProvider SourcesProvider { get; }

		protected IVelririxLogFactory LogFactory { get; }

		protected IClientServiceProvider ServiceProvider { get; }

		protected IVelririxLogger Logger { get; }

		/// <summary>
		/// Set by StopAllTasks and never cleared in this class. It is volatile, so a thread reading
		/// it sees a write made on another thread instead of a cached old value.
		/// </summary>
		protected volatile bool isStop;

		/// <summary>
		/// Constructor.
		/// </summary>
		protected CustomObjectRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null)
        {
			// csp is optional and defaults to null, so ServiceProvider is null in instances built
			// without it.
			DbContextGenerator = dbContextGenerator;
			MetadataProvider = metadataProvider;
			SourcesProvider = sourcesProvider;
			LogFactory = logFactory;
			ServiceProvider = csp;
			ChildTableNames = ImmutableList.ToImmutableList<string>(new List<string>{"fields", "relationships"});
			// Holds 25 columns. A duplicate key in this initializer throws ArgumentException when
			// the constructor runs.
			ColumnFieldMap = ImmutableDictionary.ToImmutableDictionary<string, List<string>>(new Dictionary<string, List<string>>{
				{ ZISTOMBSTONED, new List<string>{ ZISTOMBSTONED, "IsTombstoned" } },
				{ ZSOURCE, new List<string>{ ZSOURCE, "source_id" } },
				{ ZVISITEDAT, new List<string>{ ZVISITEDAT, "VisitedAt" } },
				{ ZSORTNUMBER, new List<string>{ ZSORTNUMBER, "SortNumber" } },
				{ ZIDENTIFIER, new List<string>{ ZIDENTIFIER, "Id" } },
				{ ZPROPERTY_01, new List<string>{ ZPROPERTY_01, "Property1" } },
				{ ZPROPERTY_02, new List<string>{ ZPROPERTY_02, "Property2" } },
				{ ZPROPERTY_03, new List<string>{ ZPROPERTY_03, "Property3" } },
				{ ZPROPERTY_04, new List<string>{ ZPROPERTY_04, "Property4" } },
				{ ZPROPERTY_05, new List<string>{ ZPROPERTY_05, "Property5" } },
				{ ZPROPERTY_06, new List<string>{ ZPROPERTY_06, "Property6" } },
				{ ZPROPERTY_07, new List<string>{ ZPROPERTY_07, "Property7" } },
				{ ZPROPERTY_08, new List<string>{ ZPROPERTY_08, "Property8" } },
				{ ZPROPERTY_09, new List<string>{ ZPROPERTY_09, "Property9" } },
				{ ZPROPERTY_10, new List<string>{ ZPROPERTY_10, "Property10" } },
				{ ZRECORDTYPEID, new List<string>{ ZRECORDTYPEID, "RecordTypeId" } },
				{ ZREMOTEID, new List<string>{ ZREMOTEID, "remote_id" } },
				{ ZSECTIONNAME, new List<string>{ ZSECTIONNAME, "SectionName" } },
				{ ZSORTSTRING, new List<string>{ ZSORTSTRING, "SortString" } },
				{ ZSYNCERRORCODE, new List<string>{ ZSYNCERRORCODE, "SyncErrorCode" } },
				{ ZSYNCERRORFIELDS, new List<string>{ ZSYNCERRORFIELDS, "SyncErrorFields" } },
				{ ZSYNCERRORMESSAGE, new List<string>{ ZSYNCERRORMESSAGE, "SyncErrorMessage" } },
				{ ZSYNCSTATUS, new List<string>{ ZSYNCSTATUS, "SyncStatus" } },
				{ ZTYPE, new List<string>{ ZTYPE, "type" } },
				{ ZVERSION, new List<string>{ ZVERSION, "version" } }});

            SearchFields = ImmutableDictionary.ToImmutableDictionary<string, List<string>>(new Dictionary<string, List<string>>
            {
                { "objectType", new List<string> { "objectType", "type" } },
            });

            // The logger must exist before the next line, which passes it to the resolver;
            // swapping the two lines would give the resolver a null logger.
            Logger = LogFactory.Create<CustomObjectRepository>(this);
			Resolver = new CustomObjectResolver(ChildTableNames, ColumnFieldMap, SearchFields, Logger);
		}

        /// <summary>
        /// Stops all tasks.
        /// </summary>
        public void StopAllTasks()
        {
            // Nothing here cancels or awaits running work; stopping depends on code that reads
            // isStop.
            this.isStop = true;
            this.Logger.Info("Stop all db tasks");
        }

		/// <summary>
		/// Derived classes implement the data operations below. GetAll and GetByRecordId each come
		/// in a short and a full overload: the full ones add findHidden, and GetByRecordId also
		/// adds skipMarkAsVisited.
		/// </summary>
		public abstract Task<bool> Create<T>(T amo) where T : IModelObject;

		public abstract Task<bool> Delete<T>(T amo) where T : IModelObject;

		public abstract Task<IList<T>> GetAll<T>() where T : IModelObject;

		public abstract Task<IList<T>> GetAll<T>(string whereClause, IList<string> bindVars, bool findHidden, string sortClause, int limit) where T : IModelObject;

		public abstract Task<IList<T>> GetAllNonHidden<T>(string whereClause, IList<string> bindVars, string sortClause, int limit) where T : IModelObject;

		public abstract Task<T> GetByRecordId<T>(string recordId) where T : IModelObject;

		public abstract Task<T> GetByRecordId<T>(string recordId, bool findHidden, bool skipMarkAsVisited) where T : IModelObject;

		public abstract Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject;

		public abstract Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject;

        public abstract Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit) where T : IModelObject;

		public abstract Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit) where T : IModelObject;

		public abstract Task<SearchIndexDetails> GetSearchIndexDetails();

		public abstract Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject;
		public abstract Task<bool> Update<T>(T amo) where T : IModelObject;

		public abstract Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject;

		/// <summary>
		/// Takes each record id mapped to its local modified date as a long.
		/// </summary>
		public abstract Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap);

        /// <inheritdoc />
        public virtual Task<ImmutableList<string>> GetChildTableNames()
        {
            // Task.Run queues thread-pool work just to return the stored list, so every caller
            // gets the same immutable instance.
            return Task.Run(() => this.ChildTableNames);
        }
    }
}
