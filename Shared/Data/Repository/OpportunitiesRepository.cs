/*
 * Supplies the shared setup for opportunity repositories. The constructor stores the injected
 * database-context factory, providers and log factory. It then fills a child table list of
 * "fields" and "roles", a column-to-field map for the opportunity columns and an empty search
 * field map, and passes them with a logger to an OpportunityResolver. Derived classes implement
 * the generic data operations and the opportunity-specific ones: role lookup and update, show-type
 * filtered listing and search, contact-related lookups and pending-sync handling. ListAll is the
 * only query implemented here, and it routes through GetAll.
 */
namespace Shared.Data.Repository
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Threading.Tasks;
	using Newtonsoft.Json.Linq;
	using Shared.Constants;
	using Shared.Data.Repository.Interfaces;
	using Shared.Data.Repository.Service.Resolvers.Model;
	using Shared.Models.CoreModel;
	using Shared.Models.Model;
	using NorvoRo;

	public abstract class OpportunitiesRepository : IOpportunitiesRepository
	{
		/// <summary>
		/// Column names for the opportunity table; each value equals its constant name. ZISINLIST1
		/// through ZISINLIST10 map to IsInList1 through IsInList10 in ColumnFieldMap.
		/// </summary>
		private const string ZAMOUNT = "ZAMOUNT";
		private const string ZCLOSEDATE = "ZCLOSEDATE";
		private const string ZCOMPANY = "ZCOMPANY";
		private const string ZEXPECTEDREVENUE = "ZEXPECTEDREVENUE";
		private const string ZFORECASTCATEGORY = "ZFORECASTCATEGORY";
		private const string ZIDENTIFIER = "ZIDENTIFIER";
		private const string ZISCLOSED = "ZISCLOSED";
		private const string ZISINLIST1 = "ZISINLIST1";
		private const string ZISINLIST2 = "ZISINLIST2";
		private const string ZISINLIST3 = "ZISINLIST3";
		private const string ZISINLIST4 = "ZISINLIST4";
		private const string ZISINLIST5 = "ZISINLIST5";
		private const string ZISINLIST6 = "ZISINLIST6";
		private const string ZISINLIST7 = "ZISINLIST7";
		private const string ZISINLIST8 = "ZISINLIST8";
		private const string ZISINLIST9 = "ZISINLIST9";
		private const string ZISINLIST10 = "ZISINLIST10";
		private const string ZISTOMBSTONED = "ZISTOMBSTONED";
		private const string ZISWON = "ZISWON";
		private const string ZLEADSOURCE = "ZLEADSOURCE";
		private const string ZLOCALMODIFIEDDATE = "ZLOCALMODIFIEDDATE";
		private const string ZNAME = "ZNAME";
		private const string ZNEEDSYNC = "ZNEEDSYNC";
		private const string ZNEXTSTEP = "ZNEXTSTEP";
		private const string ZOPPORTUNITYDESCRIPTION = "ZOPPORTUNITYDESCRIPTION";
		private const string ZPROBABILITY = "ZPROBABILITY";
		private const string ZQUANTITY = "ZQUANTITY";
		private const string ZRECORDTYPEID = "ZRECORDTYPEID";
		private const string ZSOURCE = "ZSOURCE";
		private const string ZSTAGENAME = "ZSTAGENAME";
		private const string ZSYNCERRORMESSAGE = "ZSYNCERRORMESSAGE";
		private const string ZSYNCERRORCODE = "ZSYNCERRORCODE";
		private const string ZSYNCERRORFIELDS = "ZSYNCERRORFIELDS";
		private const string ZSYNCSTATUS = "ZSYNCSTATUS";
		private const string ZTYPE = "ZTYPE";
		private const string ZVERSION = "ZVERSION";

		/// <summary>
		/// This field is static, so all instances share one list. Each constructor call replaces it
		/// with a new list holding "fields" and "roles".
		/// </summary>
		private static ImmutableList<string> ChildTableNames;

		/// <summary>
		/// Keyed by column name. The second item of each value list is the model field the column
		/// fills: ZQUANTITY gives "TotalOpportunityQuantity" and ZOPPORTUNITYDESCRIPTION gives
		/// "Description".
		/// </summary>
		private ImmutableDictionary<string, List<string>> ColumnFieldMap { get; }

		/// <summary>
		/// Built empty, so the resolver gets no search field mappings for opportunities.
		/// </summary>
		private ImmutableDictionary<string, List<string>> SearchFields { get; }

		/// <summary>
		/// Get-only and assigned once, at the end of the constructor.
		/// </summary>
		protected OpportunityResolver Resolver { get; }

		protected Func<IContentDbContext> DbContextGenerator { get; }

		protected IMetadataProvider MetadataProvider { get; }

		protected ISourcesProvider SourcesProvider { get; }

		protected IVelririxLogFactory LogFactory { get; }

		protected IClientServiceProvider ServiceProvider { get; }

		protected IVelririxLogger Logger { get; }

		/// <summary>
		/// Set by StopAllTasks and never cleared in this class. It is volatile, so a write on one
		/// thread is seen by reads on others.
		/// </summary>
		protected volatile bool isStop;

		/// <summary>
		/// Lock names open to derived classes. The three distinct strings keep the main, fields and
		/// roles locks apart from one another.
		/// </summary>
		protected const string DbLockName = "OpportunitiesRepository";

		protected const string DbFieldsLockName = "OpportunityFieldsRepository";

		protected const string DbRolesLockName = "OpportunityRolesRepository";

		/// <summary>
		/// csp is optional and defaults to null, so ServiceProvider is null in instances built
		/// without it.
		/// </summary>
		protected OpportunitiesRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null)
		{
			DbContextGenerator = dbContextGenerator;
			MetadataProvider = metadataProvider;
			SourcesProvider = sourcesProvider;
			LogFactory = logFactory;
			ServiceProvider = csp;
			ChildTableNames = ImmutableList.ToImmutableList<string>(new List<string> { "fields", "roles" });
			// Holds 31 columns. ZSTAGENAME takes its field name from
			// SharedConstants.FIELD_STAGE_NAME rather than a literal, so changing that constant
			// changes this mapping too. A duplicate key here throws ArgumentException at
			// construction.
			ColumnFieldMap = ImmutableDictionary.ToImmutableDictionary<string, List<string>>(new Dictionary<string, List<string>>
			{
				{ ZAMOUNT, new List<string>{ "", "Amount" } },
				{ ZCLOSEDATE, new List<string>{ "", "CloseDate" } },
				{ ZCOMPANY, new List<string>{ "", "Company" } },
				{ ZEXPECTEDREVENUE, new List<string>{ "", "ExpectedRevenue" } },
				{ ZFORECASTCATEGORY, new List<string>{ "", "ForecastCategory" } },
				{ ZIDENTIFIER, new List<string>{ "", "Id" } },
				{ ZISCLOSED, new List<string>{ "", "IsClosed" } },
				{ ZISTOMBSTONED, new List<string>{ "", "IsTombstoned" } },
				{ ZISWON, new List<string>{ "", "IsWon" } },
				{ ZLEADSOURCE, new List<string>{ "", "LeadSource" } },
				{ ZLOCALMODIFIEDDATE, new List<string>{ "", "local_modified_date" } },
				{ ZNAME, new List<string>{ "", "Name" } },
				{ ZNEXTSTEP, new List<string>{ "", "NextStep" } },
				{ ZOPPORTUNITYDESCRIPTION, new List<string>{ "", "Description" } },
				{ ZPROBABILITY, new List<string>{ "", "Probability" } },
				{ ZQUANTITY, new List<string>{ "", "TotalOpportunityQuantity" } },
				{ ZISINLIST1, new List<string>{ "", "IsInList1" } },
				{ ZISINLIST2, new List<string>{ "", "IsInList2" } },
				{ ZISINLIST3, new List<string>{ "", "IsInList3" } },
				{ ZISINLIST4, new List<string>{ "", "IsInList4" } },
				{ ZISINLIST5, new List<string>{ "", "IsInList5" } },
				{ ZISINLIST6, new List<string>{ "", "IsInList6" } },
				{ ZISINLIST7, new List<string>{ "", "IsInList7" } },
				{ ZISINLIST8, new List<string>{ "", "IsInList8" } },
				{ ZISINLIST9, new List<string>{ "", "IsInList9" } },
				{ ZISINLIST10, new List<string>{ "", "IsInList10" } },
				{ ZRECORDTYPEID, new List<string>{ "", "RecordTypeId" } },
				{ ZSOURCE, new List<string>{ "", "source_id" } },
				{ ZSTAGENAME, new List<string>{ "", SharedConstants.FIELD_STAGE_NAME } },
				{ ZTYPE, new List<string>{ "", "type" } },
				{ ZVERSION, new List<string>{ "", "version" } }
			});
			SearchFields = ImmutableDictionary.ToImmutableDictionary<string, List<string>>(new Dictionary<string, List<string>>());

			// The logger is created before the resolver because the next line passes it into the
			// resolver's constructor.
			this.Logger = LogFactory.Create<OpportunitiesRepository>(this);
			Resolver = new OpportunityResolver(ChildTableNames, ColumnFieldMap, SearchFields, Logger);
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

		public abstract Task<bool> Create<T>(T amo) where T : IModelObject;

		public abstract Task<bool> Delete<T>(T amo) where T : IModelObject;

		/// <summary>
		/// C# takes default values from the declared type at the call site, so these defaults apply
		/// to calls made through an OpportunitiesRepository reference. GetAll&lt;T&gt;() with no
		/// arguments thus asks for up to 100 records with hidden ones included. An override's own
		/// defaults apply only to calls made through the derived type.
		/// </summary>
		public abstract Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100) where T : IModelObject;
		public abstract Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100) where T : IModelObject;
		public abstract Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IModelObject;
		
		/// <summary>
		/// Unlike GetByRecordId, skipMarkAsVisited has no default here, so callers must always pass
		/// it.
		/// </summary>
		public abstract Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject;
		public abstract Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject;
		public abstract Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100) where T : IModelObject;
		public abstract Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100) where T : IModelObject;

		public abstract Task<SearchIndexDetails> GetSearchIndexDetails();

		public abstract Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject;
		public abstract Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject;
		public abstract Task<bool> Update<T>(T amo) where T : IModelObject;

		/// <summary>
		/// Takes each record id mapped to its local modified date as a long.
		/// </summary>
		public abstract Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap);

		#region Opportunity

		/// <inheritdoc />
		public virtual Task<ImmutableList<string>> GetChildTableNames()
		{
			// Returns the shared static list on a thread-pool task; all instances see whichever
			// list the latest constructor stored.
			return Task.Run(() => ChildTableNames);
		}

		public virtual async Task<IEnumerable<Opportunity>> ListAll()
		{
            // Passes every argument explicitly: no filter, no bind variables, hidden records
            // included, no sort and a cap of 10000. A table with more rows than that comes back
            // cut at 10000.
            return await GetAll<Opportunity>("", null, true, "", 10000);
		}

		/// <summary>
		/// Finds a role by the opportunity id, contact id and role string taken together.
		/// </summary>
		public abstract Task<OpportunityRole> GetOpportunityRoleByEffectivePrimaryKey(string opportunityId, string contactId, string roleString);

		public abstract Task<IEnumerable<Opportunity>> GetOpportunities(Shared.Constants.SharedConstants.OpportunitiesShowType opportunitiesShowType);

		/// <summary>
		/// Pending items come back as raw JSON objects. MarkPendingSyncsDone then takes the ids of
		/// the items to clear.
		/// </summary>
		public abstract Task<JObject[]> GetSyncPendingItems();

		public abstract Task MarkPendingSyncsDone(IList<string> ids);

		/// <summary>
		/// Sits beside the generic list MergeToDb. A single Opportunity argument binds to this
		/// overload because an Opportunity is not an IList.
		/// </summary>
		public abstract Task<bool> MergeToDb(Opportunity opportunity);

		/// <summary>
		/// Filtered by the same show type that GetOpportunities takes.
		/// </summary>
		public abstract Task<List<Opportunity>> SearchOpportunities(string term, SharedConstants.OpportunitiesShowType opportunitiesShowType);

		/// <summary>
		/// initialPrimaryKeyValues carries the role's key values from before the change, beside the
		/// updated role.
		/// </summary>
		public abstract Task UpdateOpportunityRole(Opportunity opportunity, List<string> initialPrimaryKeyValues, OpportunityRole opportunityRole);
        
		public abstract Task<IList<Opportunity>> GetContactRelatedOpportunities(string contactId);
		#endregion

	}
}
