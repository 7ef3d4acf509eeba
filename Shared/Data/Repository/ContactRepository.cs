/*
 * Defines the shared base of a contact store that reads contacts through a database-context
 * factory. The constructor builds the shared pieces. A static list of child table names, a
 * column-to-field map and a search-field map go to a ContactResolver. A ChildTableDataSet gets a
 * per-table cache-state dictionary. Derived classes supply the storage operations. This base adds
 * type filters over GetAll and GetAllLite, and cache invalidation that empties the two in-memory
 * contact lists along with the child-table states. It also builds blank Lead, Company or Person
 * objects with fresh ids.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Entity;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Shared.Constants;
using Shared.Data.Repository.Interfaces;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Shared.Data.Repository.Service;
using Shared.Data.Repository.Service.Resolvers.Model;
using NorvoRo;

namespace Shared.Data.Repository
{
    /// <summary>
    /// Abstract, so only derived classes can be created; it serves as both the contact repository
    /// and the base repository.
    /// </summary>
    public abstract class ContactRepository : IContactRepository, IBaseRepository
    {
        /// <summary>
        /// Lock names that derived classes can reach, one for the contact table and one for each
        /// child table group. Two names stand for the same lock only if their strings match.
        /// </summary>
        protected const string DbLockName = "ContactsRepository";
        protected const string DbAddressLockName = "DbAddressLockName";
        protected const string DbEmailLockName = "DbEmailLockName";
        protected const string DbFieldsLockName = "DbFieldsLockName";
        protected const string DbPhoneLockName = "DbPhoneLockName";

        protected const string DbRelationsLockName = "DbRelationsLockName";

        /// <summary>
        /// Column names of the contact table. Each value equals its constant's name, and the names
        /// serve as keys of ColumnFieldMap below.
        /// </summary>
        private const string Z3_MERGEDCONTACT = "Z3_MERGEDCONTACT";
        private const string ZCOMPANY = "ZCOMPANY";
        private const string ZCOMPANYNAME = "ZCOMPANYNAME";
        private const string ZFIRSTNAME = "ZFIRSTNAME";
        private const string ZHASADDRESS = "ZHASADDRESS";
        private const string ZHASEMAIL = "ZHASEMAIL";
        private const string ZISFAVORITE = "ZISFAVORITE";
        private const string ZISHIDDEN = "ZISHIDDEN";
        private const string ZISTOMBSTONED = "ZISTOMBSTONED";
        private const string ZJOBTITLE = "ZJOBTITLE";
        private const string ZLASTNAME = "ZLASTNAME";
        private const string ZLOCALMODIFIEDDATE = "ZLOCALMODIFIEDDATE";
        private const string ZMERGEDCONTACT = "ZMERGEDCONTACT";
        private const string ZNAME = "ZNAME";
        private const string ZNEEDSYNC = "ZNEEDSYNC";
        private const string ZPHOTOURL = "ZPHOTOURL";
        private const string ZRECORDID = "ZRECORDID";
        private const string ZREMOTEID = "ZREMOTEID";
        private const string ZSECTIONNAME = "ZSECTIONNAME";
        private const string ZSORTKEY = "ZSORTKEY";
        private const string ZSOURCE = "ZSOURCE";
        private const string ZSYNCERRORCODE = "ZSYNCERRORCODE";
        private const string ZSYNCERRORFIELDS = "ZSYNCERRORFIELDS";
        private const string ZSYNCERRORMESSAGE = "ZSYNCERRORMESSAGE";
        private const string ZSYNCSTATUS = "ZSYNCSTATUS";
        private const string ZTYPE = "ZTYPE";
        private const string ZVERSION = "ZVERSION";
        private const string ZVISITEDAT = "ZVISITEDAT";

        /// <summary>
        /// Static, so every instance shares it. Each constructor call replaces it with a new list
        /// holding the same five names.
        /// </summary>
        private static ImmutableList<string> ChildTableNames;

        /// <summary>
        /// Maps each column to its names: the column itself first, then the model field, e.g.
        /// ZJOBTITLE to [ZJOBTITLE, "Title"] and ZPHOTOURL to [ZPHOTOURL, "SmallPhotoUrl"].
        /// ImmutableDictionary.Add throws on a repeated key, so every column may appear only once.
        /// Being a property initializer, it is built per instance before the constructor body runs,
        /// which lets the constructor pass it to the resolver.
        /// </summary>
        private ImmutableDictionary<string, List<string>> ColumnFieldMap { get; } = ImmutableDictionary<string, List<string>>.Empty
            .Add(Z3_MERGEDCONTACT, new List<string>() { Z3_MERGEDCONTACT, "Z3MergedContact" })
            .Add(ZCOMPANY, new List<string>() { ZCOMPANY, "Company" })
            .Add(ZCOMPANYNAME, new List<string>() { ZCOMPANYNAME, "CompanyName" })
            .Add(ZFIRSTNAME, new List<string>() { ZFIRSTNAME, "FirstName" })
            .Add(ZHASADDRESS, new List<string>() { ZHASADDRESS, "HasAddress" })
            .Add(ZHASEMAIL, new List<string>() { ZHASEMAIL, "HasEmail" })
            .Add(ZISFAVORITE, new List<string>() { ZISFAVORITE, "is_favorite" })
            .Add(ZISHIDDEN, new List<string>() { ZISHIDDEN, "is_hidden" })
            .Add(ZISTOMBSTONED, new List<string>() { ZISTOMBSTONED, "IsTombstoned" })
            .Add(ZJOBTITLE, new List<string>() { ZJOBTITLE, "Title" })
            .Add(ZLASTNAME, new List<string>() { ZLASTNAME, "LastName" })
            .Add(ZLOCALMODIFIEDDATE, new List<string>() { ZLOCALMODIFIEDDATE, "local_modified_date" })
            .Add(ZMERGEDCONTACT, new List<string>() { ZMERGEDCONTACT, "MergedContact" })
            .Add(ZNAME, new List<string>() { ZNAME, "Name" })
            .Add(ZPHOTOURL, new List<string>() { ZPHOTOURL, "SmallPhotoUrl" })
            .Add(ZRECORDID, new List<string>() { ZRECORDID, "Id" })
            .Add(ZREMOTEID, new List<string>() { ZREMOTEID, "remote_id" })
            .Add(ZSECTIONNAME, new List<string>() { ZSECTIONNAME, "SectionName" })
            .Add(ZSORTKEY, new List<string>() { ZSORTKEY, "SortKey" })
            .Add(ZSOURCE, new List<string>() { ZSOURCE, "source_id" })
            .Add(ZTYPE, new List<string>() { ZTYPE, "type" })
            .Add(ZVERSION, new List<string>() { ZVERSION, "version" })
            .Add(ZVISITEDAT, new List<string>() { ZVISITEDAT, "VisitedAt" });

        /// <summary>
        /// Maps a search field to the names it matches. Some keys differ from their targets, e.g.
        /// "Name" reads "CompanyName" and "objectType" reads "type"; the list entries also name a
        /// second field such as "Emails". The constructor passes this map to the resolver.
        /// </summary>
        private ImmutableDictionary<string, List<string>> SearchFields { get; } = ImmutableDictionary<string, List<string>>.Empty
            .Add("LastName", new List<string>() { "LastName", })
            .Add("FirstName", new List<string>() { "FirstName", })
            .Add("Name", new List<string>() { "CompanyName", })
            .Add("emails_velririx", new List<string>() { "emails_velririx", "Emails" })
            .Add("phones_velririx", new List<string>() { "phones_velririx", "Phones" })
            .Add("Title", new List<string>() { "Title" })
            .Add("Department", new List<string>() { "Department" })
            .Add("Description", new List<string>() { "Description" })
            .Add("addresses_velririx", new List<string>() { "addresses_velririx", "Addresses" })
            .Add("objectType", new List<string>() { "type" });

        /// <summary>
        /// Built once in the constructor from the child table names, both maps and the logger.
        /// </summary>
        protected readonly ContactResolver Resolver;

        /// <summary>
        /// Holds the child-table cache; the invalidate helpers below go through it.
        /// </summary>
        protected ChildTableDataSet ChildSet { get; }

        /// <summary>
        /// Factory kept so that a new database context can be made for each use, rather than
        /// holding one for the object's life.
        /// </summary>
        protected Func<IContentDbContext> DbContextGenerator { get; }

        protected IMetadataProvider MetadataProvider { get; }

        protected ISourcesProvider SourcesProvider { get; }

        protected IVelririxLogFactory LogFactory { get; }

        protected IVelririxLogger Logger { get; }

        protected IClientServiceProvider ServiceProvider { get; }

        /// <summary>
        /// Volatile, so a write by StopAllTasks on one thread is seen by reads on other threads
        /// without a lock.
        /// </summary>
        protected volatile bool isStop;

        /// <summary>
        /// Cached full and lite contacts; both start empty and are emptied together by
        /// InvalidateChildTableCache.
        /// </summary>
        protected List<IContact> _cachedContacts;

        protected List<IContactLite> _cachedLiteContacts;

        /// <summary>
        /// The client service provider is optional and is stored and handed to ChildTableDataSet as
        /// given, null included.
        /// </summary>
        protected ContactRepository(Func<IContentDbContext> dbContextGenerator,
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

            _cachedContacts = new List<IContact>();
            _cachedLiteContacts = new List<IContactLite>();
            // Writes the shared static field; every construction installs the same five names,
            // matching the five child tables marked false below.
            ChildTableNames = new List<string>() {
                                "addresses",
                                "emails",
                                "fields",
                                "phones",
                                "relationships"
                            }.ToImmutableList();

            // The logger must exist before the resolver is created on the next line, since the
            // resolver takes it.
            Logger = LogFactory.Create<ContactRepository>(this);
            Resolver = new ContactResolver(ChildTableNames, ColumnFieldMap, SearchFields, Logger);
            // Starting cache state per child table element: the five tables in ChildTableNames
            // start at false, and every other element, Invalid and Unknown included, is null.
            var cachedChildTableCacheSet = new Dictionary<SharedConstants.ChildTableCacheElements, bool?>
            {
                { SharedConstants.ChildTableCacheElements.Invalid, null },
                { SharedConstants.ChildTableCacheElements.AddressTable, false },
                { SharedConstants.ChildTableCacheElements.EmailTable, false },
                { SharedConstants.ChildTableCacheElements.FieldTable, false },
                { SharedConstants.ChildTableCacheElements.PhoneTable, false },
                { SharedConstants.ChildTableCacheElements.RelationshipsTable, false },
                { SharedConstants.ChildTableCacheElements.OpptyFields, null },
                { SharedConstants.ChildTableCacheElements.OpptyRoles, null },
                { SharedConstants.ChildTableCacheElements.SalesforceUserFields, null },
                { SharedConstants.ChildTableCacheElements.Unknown, null }
            };

            // Created last because it needs the cache-state dictionary and every injected
            // dependency set above.
            ChildSet = new ChildTableDataSet(DbContextGenerator, MetadataProvider, SourcesProvider, LogFactory, cachedChildTableCacheSet, ServiceProvider);
        }

        /// <summary>
        /// Only sets the flag and logs. Nothing in this class clears the flag again, so once set it
        /// stays set for the object's life.
        /// </summary>
        public void StopAllTasks()
        {
            isStop = true;
            Logger.Info("Stop all db tasks");
        }

        public abstract Task<bool> Create<T>(T amo) where T : IModelObject;

        public abstract Task<bool> Delete<T>(T amo) where T : IModelObject;

        public abstract Task<IList<T>> GetAll<T>(string whereClause = "",
                                                 IList<string> bindVars = null,
                                                 bool findHidden = true,
                                                 string sortClause = "",
                                                 int limit = 100) where T : IModelObject;

        /// <summary>
        /// Filters after GetAll has applied the limit. With limit 100, if 30 of the first 100 rows
        /// are leads, 30 come back even when more leads exist further on. The type match is
        /// case-sensitive, and an item with a null type is dropped without error.
        /// </summary>
        public async Task<IList<T>> GetAllLeads<T>(string whereClause = "",
                                                   IList<string> bindVars = null,
                                                   bool findHidden = true,
                                                   string sortClause = "",
                                                   int limit = 100) where T : IModelObject
        {
            return (await GetAll<T>(whereClause: whereClause, bindVars: bindVars, findHidden: findHidden, sortClause: sortClause, limit: limit))
                .Where(c => "Lead".Equals(c.GetSalesforceType())).ToList();
        }

        /// <summary>
        /// Same as GetAllLeads but keeps items whose type is "Contact". The filter runs after the
        /// limit, so the result can hold fewer than limit items.
        /// </summary>
        public async Task<IList<T>> GetAllPersons<T>(string whereClause = "",
                                                     IList<string> bindVars = null,
                                                     bool findHidden = true,
                                                     string sortClause = "",
                                                     int limit = 100) where T : IModelObject
        {
            return (await GetAll<T>(whereClause: whereClause, bindVars: bindVars, findHidden: findHidden, sortClause: sortClause, limit: limit))
                .Where(c => "Contact".Equals(c.GetSalesforceType())).ToList();
        }

        /// <summary>
        /// Keeps items whose type is "Account". The filter runs after the limit, as in the two
        /// methods above.
        /// </summary>
        public async Task<IList<T>> GetAllCompanies<T>(string whereClause = "",
                                                       IList<string> bindVars = null,
                                                       bool findHidden = true,
                                                       string sortClause = "",
                                                       int limit = 100) where T : IModelObject
        {
            return (await GetAll<T>(whereClause: whereClause, bindVars: bindVars, findHidden: findHidden, sortClause: sortClause, limit: limit)).
                Where(c => "Account".Equals(c.GetSalesforceType())).ToList();
        }

        public abstract Task<IList<T>> GetAllNonHidden<T>(string whereClause = "",
                                                          IList<string> bindVars = null,
                                                          string sortClause = "",
                                                          int limit = 100) where T : IModelObject;

        /// <summary>
        /// Unlike the overload below, this one defaults findHidden to false.
        /// </summary>
        public abstract Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) where T : IModelObject;

        /// <summary>
        /// Gets one contact, loading its addresses and fields only when asked (the reference picker).
        /// This base loads the whole contact.
        /// </summary>
        public virtual Task<T> GetByRecordId<T>(string recordId, bool withAddresses, bool withFields, bool findHidden = true) where T : IModelObject
        {
            // The arguments (string, bool, bool) match the abstract overload exactly, and C#
            // prefers it over this one, which would need a default filled in. The call therefore
            // does not recurse. withAddresses and withFields are ignored, and skipMarkAsVisited is
            // always true here.
            return GetByRecordId<T>(recordId, findHidden, true);
        }

        public abstract Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) where T : IModelObject;

        public abstract Task<IList<T>> GetMultiple<T>(IList<string> recordList) where T : IModelObject;

        public abstract Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100) where T : IModelObject;

        public abstract Task<IList<string>> GetRecentRecordsIdNonHidden(int limit = 10);

        public abstract Task<IDictionary<string, long>> GetRecentRecordsIdTimeNonHidden(int limit = 10);

        public abstract Task UpdateVisitedAt(AbstractContact ac, DateTime utcDateTime);

        public abstract Task UpdateVisitedAt(IDictionary<string, long> contactsVisitedAt);

        public abstract Task<IList<string>> GetFavoriteIds();

        /// <summary>
        /// The lite form of GetAll; the three lite filters below call it.
        /// </summary>
        public abstract Task<IList<T>> GetAllLite<T>(string whereClause = "",
                                                     IList<string> bindVars = null,
                                                     bool findHidden = true,
                                                     string sortClause = "",
                                                     int limit = 100) where T : IContactLite;

        /// <summary>
        /// Lite items name their types differently from full ones: "Lead" here, but "Person" and
        /// "Company" where the full filters use "Contact" and "Account". The filter runs after the
        /// limit, as in GetAllLeads.
        /// </summary>
        public async Task<IList<T>> GetLiteLeads<T>(string whereClause = "",
                                                    IList<string> bindVars = null,
                                                    bool findHidden = true,
                                                    string sortClause = "",
                                                    int limit = 100) where T : IContactLite
        {
            return (await GetAllLite<T>(whereClause: whereClause, bindVars: bindVars, findHidden: findHidden, sortClause: sortClause, limit: limit))
                .Where(c => "Lead".Equals(c.ContactType)).ToList();
        }

        /// <summary>
        /// Keeps lite items whose ContactType is "Person"; the match is case-sensitive.
        /// </summary>
        public async Task<IList<T>> GetLitePersons<T>(string whereClause = "",
                                                      IList<string> bindVars = null,
                                                      bool findHidden = true,
                                                      string sortClause = "",
                                                      int limit = 100) where T : IContactLite
        {
            return (await GetAllLite<T>(whereClause: whereClause, bindVars: bindVars, findHidden: findHidden, sortClause: sortClause, limit: limit))
                .Where(c => "Person".Equals(c.ContactType)).ToList();
        }

        /// <summary>
        /// Keeps lite items whose ContactType is "Company"; the match is case-sensitive.
        /// </summary>
        public async Task<IList<T>> GetLiteCompanies<T>(string whereClause = "",
                                                        IList<string> bindVars = null,
                                                        bool findHidden = true,
                                                        string sortClause = "",
                                                        int limit = 100) where T : IContactLite
        {
            return (await GetAllLite<T>(whereClause: whereClause, bindVars: bindVars, findHidden: findHidden, sortClause: sortClause, limit: limit))
                .Where(c => "Company".Equals(c.ContactType)).ToList();
        }

        public abstract Task<T> GetLiteContactByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true)
            where T : IContactLite;

        /// <summary>
        /// Gets the list item of one contact (the reference picker). A list item holds no address or field, so
        /// <paramref name="withAddress"/> and <paramref name="withFields"/> change nothing.
        /// </summary>
        public virtual Task<T> GetLiteContactByRecordId<T>(string recordId, bool withAddress, bool withFields, bool findHidden = true)
            where T : IContactLite
        {
            // As in the full-object overload, overload resolution picks the abstract
            // three-argument method, so there is no recursion, and the item is never marked
            // visited.
            return GetLiteContactByRecordId<T>(recordId, findHidden, true);
        }

        public abstract Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100) where T : IModelObject;

        public abstract Task<SearchIndexDetails> GetSearchIndexDetails();

        public abstract Task<bool> MergeToDb<T>(IList<T> amo) where T : IModelObject;

        public abstract Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) where T : IModelObject;

        public abstract Task<bool> Update<T>(T amo) where T : IModelObject;

        public abstract Task<bool> InsertNewItem<T>(T item) where T : AbstractModelObject, IContact;

        public abstract Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap);

        public abstract Task<IList<string>> DeleteUnusedMergedContacts(IList<string> recordIds);

        public abstract Task<Dictionary<string, string>> GetContactMap();

        public abstract Task<IList<T>> GetContactsBySourceIdNonHidden<T>(int sourceId) where T : IModelObject;

        public abstract Task<IList<T>> GetContactsByEmail<T>(string email) where T : IModelObject;

        public abstract Task<IList<T>> GetMergedContactsByTypes<T>(IList<string> contactTypes, bool withEmails) where T : IModelObject;

        public abstract Task<IList<T>> GetMergedFavoriteContacts<T>() where T : IModelObject;

        public abstract Task<IList<T>> GetMergedContactsByCompanyRecordId<T>(string companyId) where T : IModelObject;

        public abstract Task<IList<T>> GetOriginalContactsFullyLoaded<T>(string mergedContactId, bool findHidden) where T : IModelObject;

        public abstract Task<string> GetMergedContactId(string contactId);

        public abstract Task<JObject[]> GetSyncPendingItems();

        public abstract Task MarkPendingSyncsDone(IList<string> ids);

        public abstract Task UpdateFavorite<T>(T contact, bool isFavorite) where T : IModelObject;

        public abstract Task MakeFavorite(IList<string> contactIds);

        public abstract Task<bool> UpdateMergedContactRecordId(string recordId, string newMergedContactRecordId);

        public abstract Task<IList<T>> GetAccountRelatedContacts<T>(string accountId) where T : IModelObject;

        public abstract Task<IList<T>> GetAccountRelatedLiteContacts<T>(string accountId) where T : IContactLite;

        public abstract Task Replicate(int count, string suffix, string contactType);

        /// <summary>
        /// Returns the current shared static list through Task.Run. Because the list is immutable,
        /// callers cannot change the names other instances see.
        /// </summary>
        public virtual Task<ImmutableList<string>> GetChildTableNames()
        {
            return Task.Run(() => ChildTableNames);
        }

        /// <summary>
        /// Delegates to the child set; derived classes await this before relying on cached child
        /// tables.
        /// </summary>
        protected async Task AssureChildTableCacheSetIsInitialized()
        {
            await ChildSet.InitializeCachedChildTableSet();
        }

        /// <summary>
        /// Empties both contact lists and resets every child table state in one step. Call it when
        /// the cached child data can no longer match the stored rows.
        /// </summary>
        protected void InvalidateChildTableCache()
        {
            Logger.Info("InvalidateChildTableCache");
            _cachedContacts.Clear();
            _cachedLiteContacts.Clear();
            ChildSet.InvalidateChildTableCacheSet();
        }

        /// <summary>
        /// Resets a single child table's state only; the cached contact lists stay as they are.
        /// </summary>
        protected void InvalidateChildTableCacheSet(SharedConstants.ChildTableCacheElements table)
        {
            ChildSet.InvalidateChildTableCacheSet(table);
        }

        /// <summary>
        /// Builds an unsaved contact of the given type with new ids. The switch is case-sensitive
        /// and knows only the full type names "Lead", "Account" and "Contact". Any other value,
        /// including the lite names "Person" and "Company", returns null before any provider is
        /// touched.
        /// </summary>
        public AbstractModelObject GetEmptyItem(string contactType, IClientServiceProvider clientServicesProviders, string recordTypeId = null)
        {
            AbstractModelObject amo;
            switch (contactType)
            {
                case "Lead":
                    amo = new Lead();
                    break;
                case "Account":
                    amo = new Company();
                    break;
                case "Contact":
                    amo = new Person();
                    break;
                default:
                    return null;
            }

            // Set first, so the object holds its providers before the id and source setters run.
            amo.SetClientServicesProviders(clientServicesProviders);

            // A new GUID string serves as the remote id, so two empty items never share one.
            var remoteId = Guid.NewGuid().ToString();
            amo.SetRemoteId(remoteId);
            // Each step of the null-conditional chain stops at null. A missing provider, parent,
            // sources provider or source of that type gives source id 0.
            var sourceId = (int)(clientServicesProviders?.GetParent()?.SourcesProvider?.GetSourceByType(SharedConstants.SourceType.SyriVex)?.Id ?? 0);
            amo.SetSourceId(sourceId);
            // The record id is derived from the source id and remote id. A source id of 0 still
            // yields a record id, built with that 0.
            var recordId = ModelHelper.GenerateRecordId(sourceId, remoteId);
            amo.SetRecordId(recordId, true);
            // A new item starts at version 0.
            amo.SetProperty("version", 0);

            return amo;
        }
    }
}
