/*
 * Stores and reads contact rows (ZCONTACT plus their field, phone, email, address and relationship
 * rows) through short-lived database contexts made by the injected generator, and turns them into
 * CxContact models. Contacts can be merged: a child row points to its parent through
 * ZMERGEDCONTACT. The list and search methods that group rows return only parents, with their
 * children ordered by the shared SourcePriority table and attached through AttachOriginalContacts.
 * Local changes go through Save, MarkVisited and MarkFavorite, which write rows and raise app
 * events. Incoming sync data goes through MergeSyncItems, which stores records, applies merges and
 * unlinks, and hides parents left without visible children, before it raises delete, create and
 * edit events in that order.
 */
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Models.Abstract;
using Shared.Models.Abstract.Components;
using Shared.Models.Concrete;
using Shared.Notification;
using Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NorvoRo;

namespace Shared.Repos
{
    /// <summary>
    /// Repository for contacts built on CxBaseRepo. Every method opens its own context and disposes
    /// it before returning, and each model it builds receives DbContextGenerator rather than the
    /// context used here.
    /// </summary>
    public class CxContactRepo : CxBaseRepo<CxContact>
    {
        /// <summary>
        /// Caps the recent lists at 100 rows. It is also the sort rank given to children whose
        /// source is missing or absent from SourcePriority, so they sort after sources ranked 0 to
        /// 3.
        /// </summary>
        const int RECENT_LIMIT                      = 100;

        /// <summary>
        /// Maps each source id to its rank, lower first. It is static, so every instance sorts with
        /// the table built by the most recently constructed repository.
        /// </summary>
        public static Dictionary<int, int> SourcePriority { get; private set; }

        // LOGGING ============================================================

        // LOCAL ==============================================================

        protected override IVelririxLogger CreateLogger()
        {
            // Creates the logger for this repository type through the shared log factory.
            return ServiceInteractions.LogFactory.Create<CxContactRepo>(this);
        }

        // PUBLIC =============================================================

        public CxContactRepo(IServiceInteractions serviceInteractions, Func<IContentDbContext> dbContextGenerator)
            : base(serviceInteractions, dbContextGenerator)
        {
            // Source types are ranked in the order listed, 0 to 3, and a lower rank sorts first.
            Dictionary<string, int>  sp =
                new Dictionary<string, int>
                {
                    { "salesforce", 0 },
                    { "evlevex", 1 },
                    { "syrivex", 2 },
                    { "device", 3 },
                };
            // Every known source id gets its type's rank, or RECENT_LIMIT when its type is not
            // listed. For example, a source of type "device" with id 7 maps 7 to 3, and a source
            // of an unlisted type maps to 100. ToDictionary throws if two sources share an id.
            SourcePriority =
                ServiceInteractions.SourcesProvider.Sources.ToDictionary(x => x.Id, x => sp.TryGetValue(x.SourceType, out int p) ? p : RECENT_LIMIT);
        }

        /// <summary>
        /// Returns null when no row has the id. Otherwise it returns the model of that row, with
        /// the rows whose ZMERGEDCONTACT equals the id attached as its children.
        /// </summary>
        public override async Task<CxContact> Get(string id)
        {
            using var dbContext = DbContextGenerator();

            // Loaded without change tracking because the row is only read and copied into a model.
            var record = dbContext.ZCONTACT.AsNoTracking().FirstOrDefault(x => x.ZRECORDID == id);
            if (record == null)
                return null;

            // Children are limited to the parent's division by the list query. The first ToArray
            // ends the database query, so the sort below, which reads the in-memory SourcePriority
            // dictionary, runs in memory.
            var children =
                CxContactRepoExtensions.CreateListQuery(dbContext, record.ZDIVISION, null)
                    .Where(x => x.ZMERGEDCONTACT == record.ZRECORDID)
                    .ToArray()
                    .OrderBy(x => {
                                 // A null source, or an id missing from SourcePriority, gives
                                 // RECENT_LIMIT; otherwise the child gets its rank. OrderBy is
                                 // stable, so equal ranks keep the database order. Example:
                                 // children ranked 2, none and 0 come out ranked 0, 2, 100.
                                 if (!x.ZSOURCE.HasValue)
                                     return RECENT_LIMIT;
                                 if (!SourcePriority.TryGetValue(x.ZSOURCE.Value, out int p))
                                     return RECENT_LIMIT;
                                 return p;
                             })
                    .ToArray();
            var model = new CxContact(DbContextGenerator).Init(record);
            // children is never null after ToArray. Only a non-empty set is attached, so a contact
            // without merges gets no attached list.
            if (children != null && children.Any())
                model.AttachOriginalContacts(children.Select(x => new CxContact(DbContextGenerator).Init(x)).ToArray());
            return model;
        }

        /// <summary>
        /// Delegates to the private List with the division's list query and no type filter.
        /// </summary>
        public override async Task<CxContact[]> List(string division)
        {
            using var dbContext = DbContextGenerator();
            // The query is bound to this context, so it must be enumerated before disposal; the
            // awaited private List does this with ToArray before returning.
            return await List(CxContactRepoExtensions.CreateListQuery(dbContext, division, null));
        }

        public async Task<CxContact[]> List(string division, string contactType)
        {
            using var dbContext = DbContextGenerator();
            // contactType is mapped to its stored form with ToDbZType before it filters the query.
            return await List(CxContactRepoExtensions.CreateListQuery(dbContext, division, contactType.ToDbZType()));
        }

        public async Task<CxContact[]> List(Metadata.ReferenceFilterNode node, string contactType)
        {
            using var dbContext = DbContextGenerator();
            // Builds SQL text from the filter tree for the given object type.
            string term = new CxQueryBuilder(ServiceInteractions)
                            .ForObject(contactType)
                            .Generate(node);

            // SqlQuery maps result columns onto ZCONTACTLIST by name; ToArray runs it while the
            // context is still open.
            var query = dbContext.Database.SqlQuery<ZCONTACTLIST>(term);
            var result = query.ToArray();
            // No children are attached here, so rows come back as separate models in whatever
            // order the generated SQL gives.
            return result.Select(x => new CxContact(DbContextGenerator).Init(x)).ToArray();
        }
        /// <summary>
        /// Searches all contact types within the division; the same context is passed on so the
        /// follow-up queries share it.
        /// </summary>
        public override async Task<CxContact[]> Search(string division, string term)
        {
            using var dbContext = DbContextGenerator();
            return await Search(CxContactRepoExtensions.CreateListQuery(dbContext, division, null), dbContext, term);
        }

        public async Task<CxContact[]> Search(string division, string term, string contactType)
        {
            using var dbContext = DbContextGenerator();
            // Same as the division search, with the type mapped through ToDbZType as an extra
            // filter.
            return await Search(CxContactRepoExtensions.CreateListQuery(dbContext, division, contactType.ToDbZType()), dbContext, term);
        }

        /// <summary>
        /// Shared search core. It finds matching rows, lifts each match to its merge parent, loads
        /// those parents and their children, and returns the parents sorted by upper-cased sort key
        /// with their children attached.
        /// </summary>
        async Task<CxContact[]> Search(IQueryable<ZCONTACT> query, IContentDbContext dbContext, string term)
        {
            // The term is wrapped as a LIKE pattern that matches anywhere in company, first, last,
            // job title or name; "ann" becomes "%ann%", and any % or _ inside the term act as
            // wildcards. Each match is then replaced by its parent id, or by its own id when it
            // has no parent, and Distinct removes repeats.
            string  like = "%" + term + "%";

            // NOTE Fetch only MAIN IDs (merge parents)

            var ids =
                query
                    .Where(x => DbFunctions.Like(x.ZCOMPANYNAME, like) || DbFunctions.Like(x.ZFIRSTNAME, like) || DbFunctions.Like(x.ZLASTNAME, like) || DbFunctions.Like(x.ZJOBTITLE, like) || DbFunctions.Like(x.ZNAME, like))
                    .Select(x => string.IsNullOrEmpty(x.ZMERGEDCONTACT) ? x.ZRECORDID : x.ZMERGEDCONTACT)
                    .Distinct()
                    .ToArray();

            // NOTE Fetch all children of priorly selected parents
            //      We use ZCONTACT(original contact) because we need original address, contactfield and email entities
            var mergeMap =
                (CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                      .Where(x => ids.Contains(x.ZMERGEDCONTACT))
                      .ToArray())
                 .GroupBy(x => x.ZMERGEDCONTACT)
                 .ToDictionary(x => x.Key, m => m.OrderBy(x => {
                                                      // mergeMap is keyed by parent id. Its children come
                                                      // from CreateListQuery with null division and type
                                                      // arguments, not the caller's, and are ranked by
                                                      // source in memory as in Get.
                                                      if (!x.ZSOURCE.HasValue)
                                                          return RECENT_LIMIT;
                                                      if (!SourcePriority.TryGetValue(x.ZSOURCE.Value, out int p))
                                                          return RECENT_LIMIT;
                                                      return p;
                                                  })
                                                 .ToArray());

            // Parents are reloaded by id with ZMERGEDCONTACT null, so a match on a child surfaces
            // its parent once. For example, "smi" matching children A and B of parent P yields P
            // with both children attached, even when P's own names do not match. Sorting by
            // upper-cased sort key runs in SQL.
            var result =
                (CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                      .Where(x => x.ZMERGEDCONTACT == null)
                      .Where(x => ids.Contains(x.ZRECORDID))
                      .OrderBy(x => x.ZSORTKEY.ToUpper())
                      .SelectList()
                      .ToArray())
                .Select(x => {
                            // A parent absent from mergeMap has no stored children and is returned
                            // with none attached.
                            var model = new CxContact(DbContextGenerator).Init(x);
                            if (mergeMap.TryGetValue(x.ZRECORDID, out ZCONTACT[] children))
                                model.AttachOriginalContacts(children.Select(m => new CxContact(DbContextGenerator).Init(m)).ToArray());
                            return model; })
                .ToArray();

            return result;
        }

        /// <summary>
        /// Core of the list methods. It reads the whole filtered query once, then splits the rows
        /// into parents and children in memory.
        /// </summary>
        async Task<CxContact[]> List(IQueryable<ZCONTACT> query)
        {
            // SelectList projects the rows to ZCONTACTLIST. Sorting by upper-cased sort key
            // happens in SQL, and the parent order survives the in-memory filters below.
            var result = query
                                  .OrderBy(x => x.ZSORTKEY.ToUpper())
                                  .SelectList()
                                  .ToArray();

            // NOTE
            //  Folks say that 100 elements is like "mouse-ome".
            //  We can use linq-to-objects for that quantity.
            var mergeMap =
                result.Where(x => !string.IsNullOrEmpty(x.ZMERGEDCONTACT))
                      .GroupBy(x => x.ZMERGEDCONTACT)
                      .ToDictionary(x => x.Key, m => m.OrderBy(x => {
                                                           // Only children present in this same result are
                                                           // grouped. A child outside the division or type
                                                           // filter is never attached, and a child whose parent
                                                           // is outside the result does not appear in the
                                                           // output.
                                                           if (!x.ZSOURCE.HasValue)
                                                               return RECENT_LIMIT;
                                                           if (!SourcePriority.TryGetValue(x.ZSOURCE.Value, out int p))
                                                               return RECENT_LIMIT;
                                                           return p;
                                                       })
                                                      .ToArray());

            // Only rows with no parent and a non-null, non-empty id become models; a null id would
            // otherwise make the TryGetValue lookup below throw.
            var model = result.Where(x => string.IsNullOrEmpty(x.ZMERGEDCONTACT))
                              .Where(x => !string.IsNullOrEmpty(x.ZRECORDID))
                              .Select(x => {
                                          var contact = new CxContact(DbContextGenerator).Init(x);
                                          // Children are attached in rank order. For example,
                                          // parent P with children C1 (rank 3) and C2 (rank 0)
                                          // gets [C2, C1].
                                          if (mergeMap.TryGetValue(x.ZRECORDID, out ZCONTACTLIST[] copies))
                                              contact.AttachOriginalContacts(copies.Select(m => new CxContact(DbContextGenerator).Init(m)).ToArray());
                                          return contact;
                                      })
                              .ToArray();

            return model;
        }

        /// <summary>
        /// Returns up to RECENT_LIMIT parents that have a visit time, newest first, each with its
        /// children attached.
        /// </summary>
        public async Task<CxContact[]> ListRecent()
        {
            using var dbContext = DbContextGenerator();
            // Take runs after the descending sort, so it keeps the 100 most recently visited
            // parents. Children are filtered out here; MarkVisited also stamps the parent, so a
            // visit to a child still lists the parent.
            var result =
                CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                          .Where(x => x.ZMERGEDCONTACT == null)
                          .Where(x => x.ZVISITEDAT != null)
                          .OrderByDescending(x => x.ZVISITEDAT)
                          .SelectList()
                          .Take(RECENT_LIMIT)
                          .ToArray();

            // NOTE
            //  We have to fetch all merged contacts to understand if contacts are merged and populate the following fields:
            //   - Contact.OriginalContact
            //   - Contact.HasOriginalContacts
            //   For this purpose we need original Id for each contact
            var ids    = result.Select(x => x.ZRECORDID).Distinct().ToArray();
            // Children need a second query over all rows pointing at the listed parents, because
            // the first query excluded them. They are grouped by parent and ranked by source.
            var mergeMap =
                (CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                      .Where(x => ids.Contains(x.ZMERGEDCONTACT))
                      .ToArray())
                  .GroupBy(x => x.ZMERGEDCONTACT)
                  .ToDictionary(x => x.Key, m => m.OrderBy(x => {
                                                       // Same rank rule as elsewhere: a null or unknown
                                                       // source ranks 100.
                                                       if (!x.ZSOURCE.HasValue)
                                                           return RECENT_LIMIT;
                                                       if (!SourcePriority.TryGetValue(x.ZSOURCE.Value, out int p))
                                                           return RECENT_LIMIT;
                                                       return p;
                                                   })
                                                  .ToArray());

            // The output keeps the visit order of the first query.
            return result.Select(x => {
                                     var contact = new CxContact(DbContextGenerator).Init(x);
                                     if (mergeMap.TryGetValue(x.ZRECORDID, out var copies))
                                         contact.AttachOriginalContacts(copies.Select(m => new CxContact(DbContextGenerator).Init(m)).ToArray());
                                     return contact;
                                 })
                         .ToArray();
        }

        /// <summary>
        /// Returns Person parents related to an account. Relationship rows with key FIELD_ACCOUNTID
        /// and an identifier equal to account are joined to their contacts, and each contact is
        /// lifted to its merge parent id.
        /// </summary>
        public async Task<CxContact[]> ListAccountRelated(string account)
        {
            using var dbContext = DbContextGenerator();

            // Distinct collapses several related children of one parent into one id. For example,
            // children C1 and C2 of P that are both linked to the account give the single id P.
            var relatedItems = dbContext.ZCONTACTRELATIONSHIP.AsNoTracking()
                .Where(x => x.ZKEY == SharedConstants.FIELD_ACCOUNTID && x.ZIDENTIFIER == account)
                .Join(dbContext.ZCONTACT, r => r.ZCONTACT, c => c.ZRECORDID, (r,c) => string.IsNullOrEmpty(c.ZMERGEDCONTACT) ? c.ZRECORDID : c.ZMERGEDCONTACT)
                .Distinct()
                .ToArray();

            // Children of every related parent are loaded from the list query and ranked by source
            // in memory.
            var mergeMap =
                (CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                      .Where(x => relatedItems.Contains(x.ZMERGEDCONTACT))
                      .ToArray())
                 .GroupBy(x => x.ZMERGEDCONTACT)
                 .ToDictionary(x => x.Key, m => m.OrderBy(x => {
                                                          if (!x.ZSOURCE.HasValue)
                                                              return RECENT_LIMIT;
                                                          if (!SourcePriority.TryGetValue(x.ZSOURCE.Value, out int p))
                                                              return RECENT_LIMIT;
                                                          return p;
                                                      })
                                                      .ToArray());

            // Only parents of type "Person" are returned, sorted by upper-cased sort key; related
            // rows of other types give nothing.
            return (CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                        .Where(x => x.ZTYPE == "Person")
                        .Where(x => x.ZMERGEDCONTACT == null)
                        .Where(x => relatedItems.Contains(x.ZRECORDID))
                        .OrderBy(x => x.ZSORTKEY.ToUpper())
                        .SelectList()
                        .ToArray())
                .Select(x => {
                            var model = new CxContact(DbContextGenerator).Init(x);
                            if (mergeMap.TryGetValue(x.ZRECORDID, out var children))
                                model.AttachOriginalContacts(children.Select(m => new CxContact(DbContextGenerator).Init(m)).ToArray());
                            return model;
                        })
                .ToArray();
        }

        /// <summary>
        /// Works like ListAccountRelated for any relationship key, identifier and object type, and
        /// returns the models typed as CruxObject.
        /// </summary>
        public async Task<CruxObject[]> ListRelatedItems(string model, string relationKey, string id)
        {
            // All three arguments must be non-empty; otherwise it throws before any context is
            // opened.
            if (string.IsNullOrEmpty(model) || string.IsNullOrEmpty(relationKey) || string.IsNullOrEmpty(id))
                throw new InvalidOperationException("Cannot get related items for null params");
            using var dbContext = DbContextGenerator();

            // Yields distinct parent ids, lifting related children to their parents as in
            // ListAccountRelated.
            var relatedItems = await dbContext.ZCONTACTRELATIONSHIP.AsNoTracking()
                .Where(x => x.ZKEY == relationKey && x.ZIDENTIFIER == id)
                    .Join(dbContext.ZCONTACT, r => r.ZCONTACT, c => c.ZRECORDID, (r,c) => string.IsNullOrEmpty(c.ZMERGEDCONTACT) ? c.ZRECORDID : c.ZMERGEDCONTACT)
                    .Distinct()
                    .ToArrayAsync();

            var mergeMap =
                (CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                      .Where(x => relatedItems.Contains(x.ZMERGEDCONTACT))
                      .ToArray())
                  .GroupBy(x => x.ZMERGEDCONTACT)
                  .ToDictionary(x => x.Key, m => m.OrderBy(x => {
                                                          // Ranks children by source; ties keep database
                                                          // order.
                                                          if (!x.ZSOURCE.HasValue)
                                                              return RECENT_LIMIT;
                                                          if (!SourcePriority.TryGetValue(x.ZSOURCE.Value, out int p))
                                                              return RECENT_LIMIT;
                                                          return p;
                                                      })
                                                  .ToArray());

            // model is mapped with ToDbZType and passed as the list query's type filter, and only
            // parents among the related ids are kept.
            return (CxContactRepoExtensions.CreateListQuery(dbContext, null, model.ToDbZType())
                        .Where(x => x.ZMERGEDCONTACT == null)
                        .Where(x => relatedItems.Contains(x.ZRECORDID))
                        .OrderBy(x => x.ZSORTKEY.ToUpper())
                        .SelectList()
                        .ToArray())
                .Select(x => {
                            var obj = new CxContact(DbContextGenerator).Init(x);
                            if (mergeMap.TryGetValue(x.ZRECORDID, out ZCONTACT[] copies))
                                obj.AttachOriginalContacts(copies.Select(m => new CxContact(DbContextGenerator).Init(m)).ToArray());
                            // The cast gives the array the CruxObject element type the signature
                            // returns.
                            return (CruxObject)obj;
                        })
                .ToArray();
        }

        /// <summary>
        /// Lists rows of the division whose sync status is "Error" as SyncErrorItem entries, sorted
        /// by upper-cased sort key.
        /// </summary>
        public override async Task<SyncErrorItem[]> ListSyncErrorItems(string division)
        {
            using var dbContext = DbContextGenerator();

            var data =
                CxContactRepoExtensions.CreateListQuery(dbContext, division, null)
                          .Where(x => "Error" == x.ZSYNCSTATUS)
                          .Where(x => !string.IsNullOrEmpty(x.ZRECORDID))
                          .OrderBy(x => x.ZSORTKEY.ToUpper())
                          .ToArray();
            // Collects the parent ids named by error rows in this set. For example, error rows C
            // (parent P) and P yield {P}.
            var mergedIds = new HashSet<string>(data.Where(x => !string.IsNullOrEmpty(x.ZMERGEDCONTACT)).Select(x => x.ZMERGEDCONTACT).Distinct());

            // Rows whose id is in that set are left out, so in the example P is dropped and only C
            // is reported. A parent whose children have no errors is kept.
            var result =
                data.Where(x => !mergedIds.Contains(x.ZRECORDID))
                    .Select(x => new CxContact(DbContextGenerator).Init(x))
                    .Select(x => new SyncErrorItem().Init(x))
                    .ToArray();

            return result;
        }

        /// <summary>
        /// Stamps the current UTC time, as CrmDateTime ticks, on the row and on its parent when it
        /// is merged, then raises RecordViewedEvent. An unknown id returns without saving or
        /// raising anything.
        /// </summary>
        public async Task MarkVisited(string id)
        {
            using var dbContext = DbContextGenerator();
            // Tracked query, so the assignment below is written by SaveChangesAsync.
            var record = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == id);
            if (record == null)
                return;
            var visitedAt = new CrmDateTime(DateTime.UtcNow).Ticks();
            record.ZVISITEDAT = visitedAt;

            // When the row has a parent, the parent gets the same ticks and becomes the row named
            // in the event. If the parent is missing, the event names the row itself.
            var parent = record.ZMERGEDCONTACT;
            if (!string.IsNullOrEmpty(parent))
            {
                var p = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == parent);
                if (p != null)
                {
                    record = p;
                    record.ZVISITEDAT = visitedAt;
                }
            }

            // The save comes before the event, so listeners that read the database see the new
            // visit time.
            await dbContext.SaveChangesAsync();
            ServiceInteractions.AppEvents.NotifyEvent(new RecordViewedEvent(record.ZRECORDID, record.ZTYPE.ToAppType()));
        }

        /// <summary>
        /// Sets the favourite flag to 1 or 0 on the row and on every row merged into it, then
        /// raises one FavoriteEvent listing the affected ids.
        /// </summary>
        public async Task MarkFavorite(string id, bool fav)
        {
            using var dbContext = DbContextGenerator();
            var record = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == id);
            if (record == null)
                return;

            int f = fav ? 1 : 0;
            record.ZISFAVORITE = f;

            // Children are rows whose parent is the given id; when id names a child, none are
            // found.
            var children = dbContext.ZCONTACT.Where(x => x.ZMERGEDCONTACT == id).ToArray();
            if (children.Any())
            {
                foreach (var c in children)
                    c.ZISFAVORITE = f;
            }

            await dbContext.SaveChangesAsync();

            // The event lists the given id plus its children. When there are no children and the
            // row is itself merged, it lists the parent id instead. For example, favouriting
            // parent P with children C1 and C2 gives [P, C1, C2], and favouriting child C1 gives
            // [C1, P]. The parent's stored flag is not changed in that second case.
            var ids = new List<string> { id };
            if (children.Any())
                ids.AddRange(children.Select(x => x.ZRECORDID).ToArray());
            else if (!string.IsNullOrEmpty(record.ZMERGEDCONTACT))
                ids.Add(record.ZMERGEDCONTACT);

            ServiceInteractions.AppEvents.NotifyEvent(new FavoriteEvent(fav, ids.ToArray()));
        }

        /// <summary>
        /// Copies visit times and favourite flags into settings so RestoreRecentFavorites can later
        /// write them back onto the rows.
        /// </summary>
        public async Task BackupRecentFavorites()
        {
            using var dbContext = DbContextGenerator();

            // Reads up to RECENT_LIMIT rows with visit times, newest first, children included.
            // Only id and ticks are read, and the filter guarantees ZVISITEDAT is set, so .Value
            // below cannot fail.
            var recent =
                CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                               .Where(x => x.ZVISITEDAT != null)
                               .OrderByDescending(x => x.ZVISITEDAT)
                               .Take(RECENT_LIMIT)
                               .Select(x => new { x.ZRECORDID, x.ZVISITEDAT })
                               .ToArray();

            await ServiceInteractions.SettingsProvider.SaveRecentContacts(recent.Select(x => new KeyValuePair<string, long>(x.ZRECORDID, x.ZVISITEDAT.Value)).ToArray());

            // Ids of every row flagged favourite, parents and children alike, with no limit.
            var ids =
                CxContactRepoExtensions.CreateListQuery(dbContext, null, null)
                               .Where(x => x.ZISFAVORITE == 1)
                               .Select(x => x.ZRECORDID)
                               .Distinct()
                               .ToArray();

            await ServiceInteractions.SettingsProvider.SaveFavoriteContacts(ids);
        }

        /// <summary>
        /// Reverse of BackupRecentFavorites: reads both lists from settings and writes them onto
        /// matching rows. It returns without opening a context when both lists are null or empty.
        /// </summary>
        public async Task RestoreRecentFavorites()
        {
            var recent = await ServiceInteractions.SettingsProvider.GetRecentContacts();
            var fav = await ServiceInteractions.SettingsProvider.GetFavoriteContacts();
            // Comparing with true makes a null list count as empty.
            bool isRecent = recent?.Any() == true;
            bool isFav    = fav?.Any() == true;

            if (!isFav && !isRecent)
                return;

            using (var dbContext = DbContextGenerator())
            {
                if (isRecent)
                {
                    // ToDictionary throws on a duplicated id in the saved list, which ends the
                    // restore before anything is saved.
                    var rDict = recent.ToDictionary(x => x.Key, x => x.Value);
                    var recentIds = recent.Select(x => x.Key).Distinct().ToArray();
                    // Ids with no local row are ignored; each row found gets its stored ticks.
                    var items = dbContext.ZCONTACT.Where(x => recentIds.Contains(x.ZRECORDID)).ToArray();
                    foreach (var e in items)
                        e.ZVISITEDAT = rDict[e.ZRECORDID];
                }

                if (isFav)
                {
                    // Favourites are only ever set to 1, so rows already flagged but absent from
                    // the saved list keep their flag.
                    foreach (var item in dbContext.ZCONTACT.Where(x => fav.Contains(x.ZRECORDID)).ToArray())
                        item.ZISFAVORITE = 1;
                }

                // One save writes both kinds of update together.
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Builds an unsaved contact of the given type, with an id made by CreateId from the id of
        /// SourcesProvider.SyriVexSource. Nothing is written until Save.
        /// </summary>
        public async Task<CxContact> CreateEmpty(string type)
        {
            var result = new CxContact(DbContextGenerator);
            result.Init(new ZCONTACTLIST { ZTYPE = type.ToDbZType() });
            result.CreateId(ServiceInteractions.SourcesProvider.SyriVexSource.Id);
            return result;
        }

        /// <summary>
        /// Saves the model, marks it visited and raises DataModifiedEvent. The event's shape
        /// depends on whether the contact is a lead or company, is new, or has moved between merge
        /// parents.
        /// </summary>
        public async Task Save(CxContact contact, bool needsSync)
        {
            // MergedParent is read before saving so a change made during contact.Save can be
            // detected below.
            string mergeParent = contact.MergedParent;
            await contact.Save(needsSync);
            // The parent id is passed when there is one, so the parent row gets the visit time.
            await MarkVisited(contact.MergedParent ?? contact.Id);
            // Leads and companies raise one create or edit event under their metadata type, keyed
            // by their own id.
            if (contact.IsLead || contact.IsCompany)
            {
                ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(new DataModifiedEvent.ModifiedItem {
                                                                                    Type         = contact.GetAppMetadataType(),
                                                                                    Modification = contact.IsNew ? DataModifiedEvent.ModificationType.Create : DataModifiedEvent.ModificationType.Edit,
                                                                                    Id           = contact.Id
                                                                                }));
            }
            else
            {
                // Compares the parent before and after saving. For example, P before and Q after
                // gives true.
                bool mergesChanged = contact.MergedParent != mergeParent;

                if (contact.IsNew)
                {
                    // A new contact is announced under its parent's id when merged, and under its
                    // own id otherwise.
                    ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(new DataModifiedEvent.ModifiedItem {
                                                                                        Type         = "Contact",
                                                                                        Modification = DataModifiedEvent.ModificationType.Create,
                                                                                        Id           = contact.MergedParent ?? contact.Id
                                                                                    }));
                }
                else if (!mergesChanged)
                {
                    // When the parent is unchanged, one edit is raised, keyed by the parent (or
                    // own id), with the saved contact's id as OriginalContactId.
                    ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(new DataModifiedEvent.ModifiedItem {
                                                                                        Type         = "Contact",
                                                                                        Modification = DataModifiedEvent.ModificationType.Edit,
                                                                                        Id           = contact.MergedParent ?? contact.Id,
                                                                                        OriginalContactId = contact.Id
                                                                                    }));
                }
                else
                {
                    // When the parent changed, the contact's own entry is deleted with NewId set
                    // to the new parent, and the new parent is announced as created. In the
                    // example above, that is a delete of the contact with NewId Q, followed by a
                    // create of Q.
                    ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(new DataModifiedEvent.ModifiedItem {
                                                                                        Type         = "Contact",
                                                                                        Modification = DataModifiedEvent.ModificationType.Delete,
                                                                                        NewId        = contact.MergedParent,
                                                                                        Id           = contact.Id
                                                                                    },
                                                                                    new DataModifiedEvent.ModifiedItem {
                                                                                        Type         = "Contact",
                                                                                        Modification = DataModifiedEvent.ModificationType.Create,
                                                                                        Id           = contact.MergedParent,
                                                                                    }));
                }
            }
        }

        /// <summary>
        /// Serializes every row awaiting upload (ZNEEDSYNC 1), parents and children alike, to JSON
        /// through CxContact.ToJson.
        /// </summary>
        public async Task<JObject[]> GetSyncPendingItems()
        {
            using var dbContext = DbContextGenerator();

            return
                (dbContext.ZCONTACT.AsNoTracking().Where(x => x.ZNEEDSYNC == 1).ToArray())
                .Select(x => new CxContact(DbContextGenerator).Init(x).ToJson())
                .ToArray();
        }

        public async Task UnMarkPending(string[] ids)
        {
            using var dbContext = DbContextGenerator();

            // Loads all pending rows and clears the flag only on those listed in ids. ids must be
            // non-null whenever a pending row exists, because Contains is then called on it.
            // Listed ids that are not pending are left alone.
            foreach (var i in dbContext.ZCONTACT.Where(x => x.ZNEEDSYNC == 1).ToArray())
            {
                if (ids.Contains(i.ZRECORDID))
                    i.ZNEEDSYNC = 0;
            }

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Applies a sync batch in four phases. Each phase uses its own context and saves before
        /// the next opens, so later phases query what earlier ones wrote. It returns false with
        /// nothing written when any incoming id still awaits local upload; otherwise it returns
        /// true after raising the collected events.
        /// </summary>
        public async Task<bool> MergeSyncItems(JObject[] jsonObjects, Dictionary<string, string[]> merges, Dictionary<string, string> unlinks)
        {
            // Events are collected across all phases and raised only at the end.
            var adds    = new List<DataModifiedEvent.ModifiedItem>();
            var edits   = new List<DataModifiedEvent.ModifiedItem>();
            var deletes = new List<DataModifiedEvent.ModifiedItem>();

            using (var dbContext = DbContextGenerator())
            {
                #region Store ModifiedContact[]

                // A null jsonObjects skips record storage; merges and unlinks still run.
                if (jsonObjects != null)
                {
                    // Ids of rows with unsent local changes, read once before any write.
                    var pending =
                        dbContext.ZCONTACT.AsNoTracking()
                                .Where(x => x.ZNEEDSYNC == 1)
                                .Select(x => x.ZRECORDID)
                                .Distinct()
                                .ToHashSet();

                    // A single pending id rejects the whole batch, so unsent local edits are not
                    // overwritten; the caller sees false.
                    if (jsonObjects.Select(x => JUtils.JGetString("id", x)).Any(x => pending.Contains(x)))
                        return false;

                    foreach (var jsonObject in jsonObjects)
                    {
                        // Every object needs "data" and "metadata" objects; both are dereferenced
                        // below without a null check, so a missing one throws.
                        string   id              = JUtils.JGetString("id", jsonObject);
                        JObject  jsonData        = jsonObject["data"]     as JObject;
                        JObject  jsonMetadata    = jsonObject["metadata"] as JObject;
                        bool     isPending       = "Pending" == jsonMetadata["sync_status"]?.ToString();

                        #region Process

                        // Tracked lookup, so changes to an existing row are saved with the batch.
                        var item      = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == id);
                        // An incoming record marked "Pending" does not replace an existing row; it
                        // is stored only when the row is new.
                        if (isPending && item != null)
                            continue;

                        // A record counts as deleted when its "feed_tombstone" metadata equals its
                        // own id. An existing row is then only flagged tombstoned, leaving its
                        // fields and children untouched, and an unknown id is ignored. No event is
                        // queued for either case.
                        bool isDeleted = jsonMetadata["feed_tombstone"]?.ToString() == id;
                        if (isDeleted)
                        {
                            if (item != null)
                                item.ZISTOMBSTONED = 1;
                            continue;
                        }

                        // The tracked row is reused when present; otherwise a new one is started
                        // and added below. The same object is filled either way.
                        var c = item ?? new ZCONTACT();
                        c.ZRECORDID   = id;
                        c.ZREMOTEID   = JUtils.JGetString("remote_id", jsonObject);
                        // A missing version or source id defaults to 0; when ranking children,
                        // source 0 ranks 100 unless some source has id 0.
                        c.ZVERSION    = JUtils.JGetInt("version", jsonObject) ?? 0;
                        c.ZSOURCE     = JUtils.JGetInt("source_id", jsonObject) ?? 0;

                        c.ZDIVISION         = JUtils.JGetString("Division__s", jsonData);
                        c.ZNAME             = JUtils.JGetString("Name", jsonData);
                        c.ZFIRSTNAME        = JUtils.JGetString("FirstName", jsonData);
                        c.ZLASTNAME         = JUtils.JGetString("LastName", jsonData);
                        // Flags become 1 or 0, and a missing flag is read as false.
                        c.ZISFAVORITE       = (JUtils.JGetBool("is_favorite", jsonData) ?? false) ? 1 : 0;
                        c.ZISHIDDEN         = (JUtils.JGetBool("is_hidden", jsonData) ?? false) ? 1 : 0;
                        c.ZCOMPANYNAME      = JUtils.JGetString("Company", jsonData);
                        c.ZJOBTITLE         = JUtils.JGetString("Title", jsonData);
                        c.ZPHOTOURL         = JUtils.JGetString("SmallPhotoUrl", jsonData);
                        c.ZSECTIONNAME      = JUtils.JGetString("SectionName", jsonData);
                        c.ZSORTKEY          = JUtils.JGetString("SortKey", jsonData);

                        // The tombstone flag and the type come from metadata, not data.
                        c.ZISTOMBSTONED     = JUtils.JGetInt("IsTombstoned", jsonMetadata) ?? 0;
                        c.ZTYPE             = JUtils.JGetString("type", jsonMetadata);

                        // When either the section name or the sort key is missing, both are
                        // rebuilt from the names. Non-company rows use the last name, else the
                        // first name, else "-". For example, LastName "smith" and FirstName "Ann"
                        // give section "S" and sort key "SSMITH ANN"; with both names missing the
                        // key is "- ".
                        if (string.IsNullOrEmpty(c.ZSECTIONNAME) || string.IsNullOrEmpty(c.ZSORTKEY))
                        {
                            if (c.ZTYPE != "Company")
                            {
                                string fn = c.ZFIRSTNAME;
                                string ln = c.ZLASTNAME;
                                char first = (!string.IsNullOrEmpty(ln) ? ln : !string.IsNullOrEmpty(fn) ? fn : "-")[0];
                                string prefix = first.ToString().ToUpperInvariant();
                                c.ZSECTIONNAME = prefix;
                                c.ZSORTKEY     = $"{prefix}{ln} {fn}".ToUpperInvariant();
                            }
                            else
                            {
                                // Companies use ZNAME: "Acme" gives section "A" and key "AACME",
                                // and a missing name gives "-" for both.
                                char first = (string.IsNullOrEmpty(c.ZNAME) ? "-" : c.ZNAME)[0];
                                string prefix = first.ToString().ToUpperInvariant();
                                c.ZSECTIONNAME = prefix;
                                c.ZSORTKEY     = $"{prefix}{c.ZNAME}".ToUpperInvariant();
                            }
                        }

                        // Incoming rows are never flagged for upload, and the sync status defaults
                        // to "Success" when metadata has none.
                        c.ZNEEDSYNC              = 0;
                        c.ZSYNCSTATUS            = JUtils.JGetString("sync_status", jsonMetadata) ?? "Success";
                        c.ZSYNCERRORCODE         = JUtils.JGetString("sync_error_code", jsonMetadata);
                        c.ZSYNCERRORMESSAGE      = JUtils.JGetString("sync_error_message", jsonMetadata);
                        // The error-fields token is stored as its JSON text, whatever its shape.
                        c.ZSYNCERRORFIELDS       = jsonMetadata["sync_error_fields"]?.ToString();

                        c.ZNEEDSYNC              = 0;

                        // When metadata names a "syrivex_record_id", a delete for that id is
                        // queued with NewId set to the incoming id, pairing the old entry with the
                        // synced one for listeners.
                        if (jsonMetadata["syrivex_record_id"]?.ToString() is string velririxId && !string.IsNullOrEmpty(velririxId))
                        {
                            deletes.Add(new DataModifiedEvent.ModifiedItem {
                                            Type         = c.ZTYPE.ToAppType(),
                                            Modification = DataModifiedEvent.ModificationType.Delete,
                                            Id           = velririxId,
                                            NewId        = id,
                                            SyncStatus   = c.ZSYNCSTATUS
                                        });
                        }

                        #region LOCAL === WRITE ===

                        // New rows are added to the context and announced as created.
                        if (item == null)
                        {
                            dbContext.ZCONTACT.Add(c);
                            adds.Add(new DataModifiedEvent.ModifiedItem {
                                        Type         = c.ZTYPE.ToAppType(),
                                        Modification = DataModifiedEvent.ModificationType.Create,
                                        Id           = c.ZRECORDID,
                                        SyncStatus   = c.ZSYNCSTATUS
                                    });
                        }
                        else
                        {
                            // All child rows of an existing row are removed before the incoming
                            // ones are added below. After saving, only the payload's children
                            // remain; without this, each sync would add duplicates.
                            dbContext.ZCONTACTFIELD.RemoveRange(dbContext.ZCONTACTFIELD.Where(x => x.ZCONTACT == id));
                            dbContext.ZCONTACTRELATIONSHIP.RemoveRange(dbContext.ZCONTACTRELATIONSHIP.Where(x => x.ZCONTACT == id));
                            dbContext.ZCONTACTPHONE.RemoveRange(dbContext.ZCONTACTPHONE.Where(x => x.ZCONTACT == id));
                            dbContext.ZCONTACTEMAIL.RemoveRange(dbContext.ZCONTACTEMAIL.Where(x => x.ZCONTACT == id));
                            dbContext.ZADDRESS.RemoveRange(dbContext.ZADDRESS.Where(x => x.ZCONTACT == id));

                            // item and c are the same object, so these are the flags just copied
                            // from the payload. A row that is now tombstoned or hidden is
                            // announced as deleted rather than edited.
                            if (item.ZISTOMBSTONED == 1 || item.ZISHIDDEN == 1)
                            {
                                deletes.Add(new DataModifiedEvent.ModifiedItem {
                                                Type         = c.ZTYPE.ToAppType(),
                                                Modification = DataModifiedEvent.ModificationType.Delete,
                                                Id           = c.ZRECORDID
                                            });
                            }
                            else
                            {
                                edits.Add(new DataModifiedEvent.ModifiedItem {
                                        Type         = c.ZTYPE.ToAppType(),
                                        Modification = DataModifiedEvent.ModificationType.Edit,
                                        Id           = c.ZRECORDID,
                                        SyncStatus   = c.ZSYNCSTATUS
                                    });
                            }

                            // Sync data never sets ZMERGEDCONTACT, so this is the row's stored
                            // parent, and that parent is queued for an edit as well.
                            if (c.ZMERGEDCONTACT != null)
                            {
                                edits.Add(new DataModifiedEvent.ModifiedItem {
                                                Type         = c.ZTYPE.ToAppType(),
                                                Modification = DataModifiedEvent.ModificationType.Edit,
                                                Id           = c.ZMERGEDCONTACT
                                            });
                            }
                        }

                        // Keys to skip when copying generic fields. The set starts with the three
                        // array keys and grows below with every address component key and each
                        // email and phone key (or label when the key is null).
                        var  mainKeys = new HashSet<string> { "addresses_velririx", "emails_velririx", "phones_velririx" };

                        if (jsonData["addresses_velririx"] is JArray jAddresses)
                        {
                            // Each address becomes one row keyed by the contact id.
                            var  addresses = jAddresses.ToObject<AmoAddress[]>();
                            mainKeys.UnionWith(new AddressComponent(() => new Dictionary<string, AmoAddress>()).AllKeys);
                            dbContext.ZADDRESS.AddRange(addresses.Select(x => new ZADDRESS {
                                                                             ZCONTACT = id,
                                                                             ZKEY = x.Key,
                                                                             ZSTREET1 = x.Street,
                                                                             ZCITY = x.City,
                                                                             ZSTATE = x.State,
                                                                             ZPOSTALCODE = x.PostalCode,
                                                                             ZCOUNTRY = x.Country,
                                                                             ZLATITUDE = x.Latitude,
                                                                             ZLONGITUDE = x.Longitude
                                                                         })
                                                                         .ToArray());
                        }

                        if (jsonData["emails_velririx"] is JArray jEmails)
                        {
                            var emails = jEmails.ToObject<AmoEmail[]>();
                            // A null key falls back to the label, so the matching generic field is
                            // still skipped.
                            foreach (var e in emails)
                                mainKeys.Add(e.Key ?? e.Label);
                            dbContext.ZCONTACTEMAIL.AddRange(emails.Select(x => new ZCONTACTEMAIL {
                                                                               ZCONTACT = id,
                                                                               ZKEY = x.Key,
                                                                               ZLABEL = x.Label,
                                                                               ZEMAIL = x.Value,
                                                                               ZNORMALIZEDEMAIL = x.Normalized
                                                                           })
                                                                           .ToArray());
                        }

                        if (jsonData["phones_velririx"] is JArray jPhones)
                        {
                            var phones = jPhones.ToObject<AmoPhone[]>();
                            foreach (var p in phones)
                                mainKeys.Add(p.Key ?? p.Label);
                            dbContext.ZCONTACTPHONE.AddRange(phones.Select(x => new ZCONTACTPHONE {
                                                                               ZCONTACT = id,
                                                                               ZKEY = x.Key,
                                                                               ZLABEL = x.Label,
                                                                               ZPHONENUMBER = x.Value,
                                                                               ZNORMALIZEDPHONENUMBER = x.Normalized
                                                                           })
                                                                           .ToArray());
                        }

                        // Remaining data keys become either relationship rows or generic field
                        // rows; known main keys and the keys collected above are skipped.
                        foreach (var kvp in jsonData)
                        {
                            string  key       = kvp.Key;
                            if (CxContact.MainKeys.Contains(key) || mainKeys.Contains(key))
                                continue;
                            JToken  value     = kvp.Value;

                            // Keys ending in "_velririx" hold references. Only those with both an
                            // identifier and a type are stored, under the key left after
                            // RemoveSuffix.
                            if (key.EndsWith("_velririx"))
                            {
                                var amo = value.ToObject<AmoReference>();
                                if (amo != null && !string.IsNullOrEmpty(amo.Identifier) && !string.IsNullOrEmpty(amo.Type))
                                {
                                    dbContext.ZCONTACTRELATIONSHIP.Add(new ZCONTACTRELATIONSHIP {
                                                                          ZIDENTIFIER = amo.Identifier,
                                                                          ZTYPE = amo.Type,
                                                                          ZCONTACT = id,
                                                                          ZKEY = key.RemoveSuffix("_velririx")
                                                                      });
                                }
                            }
                            else
                            {
                                // Strings go through EnQuote. Booleans are lower-cased because
                                // JValue prints them as "True" or "False". Numbers, objects and
                                // arrays keep their JToken.ToString text.
                                string  str   = value.Type == JTokenType.String // non-string values are serialized as JSON
                                              ? value.ToString().EnQuote()
                                              : value.Type == JTokenType.Boolean
                                              ? value.ToString().ToLower()
                                              : value.ToString();

                                dbContext.ZCONTACTFIELD.Add(new ZCONTACTFIELD {
                                                                ZCONTACT = id,
                                                                ZKEY = key,
                                                                ZVALUE = str
                                                            });
                            }
                        }

                        // The three source-id lists from metadata are kept as field rows under
                        // "_meta::" keys, each only when it is not blank.
                        string psids = jsonMetadata["push_to_source_ids"]?.ToString();
                        if (!string.IsNullOrWhiteSpace(psids))
                        {
                            dbContext.ZCONTACTFIELD.Add(new ZCONTACTFIELD {
                                                            ZCONTACT = id,
                                                            ZKEY = "_meta::push_to_source_ids",
                                                            ZVALUE = psids,
                                                        });
                        }

                        string ids = jsonMetadata["pushed_source_ids"]?.ToString();
                        if (!string.IsNullOrWhiteSpace(ids))
                        {
                            dbContext.ZCONTACTFIELD.Add(new ZCONTACTFIELD {
                                                            ZCONTACT = id,
                                                            ZKEY = "_meta::pushed_source_ids",
                                                            ZVALUE = ids,
                                                        });
                        }

                        string fids = jsonMetadata["unpush_from_source_ids"]?.ToString();
                        if (!string.IsNullOrWhiteSpace(fids))
                        {
                            dbContext.ZCONTACTFIELD.Add(new ZCONTACTFIELD {
                                                            ZCONTACT = id,
                                                            ZKEY = "_meta::unpush_from_source_ids",
                                                            ZVALUE = fids,
                                                        });
                        }

                        #endregion
                        #endregion
                    }

                    // One save stores all records and their children from this phase.
                    await dbContext.SaveChangesAsync();
                }

                #endregion
            }

            #region Store Merges

            // Parents that lost a child through a merge or an unlink; the last phase checks each
            // one.
            var    oldParents = new List<string>();

            using (var dbContext = DbContextGenerator())
            {
                if (merges != null)
                {
                    // Each entry maps a parent id to its child ids, and the first child supplies
                    // the parent's copied fields.
                    foreach (var item in merges)
                    {
                        #region Copy Child Contact

                        // Tracked lookup of the parent, which may already exist; otherwise a new
                        // row is created.
                        ZCONTACT p = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == item.Key);

                        var contact    = p ?? new ZCONTACT();
                        string childId = item.Value.FirstOrDefault();
                        var    child   = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == childId);
                        // When the first child is not stored locally, the whole entry is skipped
                        // and none of its children are re-pointed.
                        if (child == null)
                            continue;

                        // The parent is tagged with the SyriVexSource id and copies version,
                        // division, names, sort data, job title, company and type from the first
                        // child.
                        contact.ZRECORDID   = item.Key;
                        contact.ZSOURCE     = ServiceInteractions.SourcesProvider.SyriVexSource.Id;
                        contact.ZVERSION    = child.ZVERSION;
                        contact.ZDIVISION   = child.ZDIVISION;

                        contact.ZFIRSTNAME  = child.ZFIRSTNAME;
                        contact.ZLASTNAME   = child.ZLASTNAME;
                        contact.ZNAME       = child.ZNAME;
                        contact.ZSORTKEY    = child.ZSORTKEY;
                        contact.ZSECTIONNAME = child.ZSECTIONNAME;
                        contact.ZJOBTITLE   = child.ZJOBTITLE;
                        contact.ZCOMPANYNAME = child.ZCOMPANYNAME;

                        contact.ZTYPE       = child.ZTYPE;

                        // New parents are added and announced as created; existing ones are
                        // announced as edited.
                        if (p == null)
                        {
                            dbContext.ZCONTACT.Add(contact);
                            adds.Add(new DataModifiedEvent.ModifiedItem {
                                            Type         = "Contact",
                                            Id           = item.Key,
                                            Modification = DataModifiedEvent.ModificationType.Create,
                                        });
                        }
                        else
                        {
                            edits.Add(new DataModifiedEvent.ModifiedItem {
                                            Type         = "Contact",
                                            Id           = item.Key,
                                            Modification = DataModifiedEvent.ModificationType.Edit,
                                        });
                        }

                        #endregion
                        #region Update Original Contacts

                        // Every listed child found locally now points at this parent.
                        foreach (var c in dbContext.ZCONTACT
                                                         .Where(x => item.Value.Contains(x.ZRECORDID))
                                                         .ToArray())
                        {
                            var old     = c.ZMERGEDCONTACT;
                            c.ZMERGEDCONTACT = item.Key;

                            // A child moved from a different non-empty parent leaves that parent
                            // in oldParents. For example, C moving from P to Q records P.
                            if (old != item.Key && !string.IsNullOrEmpty(old))
                                oldParents.Add(old);

                            // A child that had no parent is queued as deleted with NewId set to
                            // the parent. A child that already had one gets an edit.
                            if (old == null)
                            {
                                deletes.Add(new DataModifiedEvent.ModifiedItem
                                {
                                    Type = "Contact",
                                    Id = c.ZRECORDID,
                                    NewId = item.Key,
                                    Modification = DataModifiedEvent.ModificationType.Delete,
                                });
                            }
                            else
                            {
                                edits.Add(new DataModifiedEvent.ModifiedItem
                                {
                                    Type = "Contact",
                                    Id = c.ZRECORDID,
                                    Modification = DataModifiedEvent.ModificationType.Edit,
                                });
                            }
                        }

                        #endregion
                    }

                    // Saved before the unlink phase opens its own context.
                    await dbContext.SaveChangesAsync();
                }
            }

            #endregion

            #region Store Unlinks

            // Unlinks map a child id to the parent it should be detached from.
            using (var dbContext = DbContextGenerator())
            {
                if (unlinks != null)
                {
                    string[] ids = unlinks.Select(x => x.Key).ToArray();
                    // Loads the listed rows tracked and keyed by id; ToDictionary throws if two
                    // rows share an id.
                    var items = dbContext.ZCONTACT.Where(x => ids.Contains(x.ZRECORDID)).ToDictionary(x => x.ZRECORDID, x => x);

                    foreach (var item in unlinks)
                    {
                        if (!items.TryGetValue(item.Key, out ZCONTACT c))
                            continue;

                        // A child is detached only when its stored parent equals the expected one;
                        // a child under another parent is left alone.
                        if (c.ZMERGEDCONTACT != item.Value)
                            continue;

                        c.ZMERGEDCONTACT = null;

                        // The detached child reappears as its own entry and is announced as
                        // created, and its former parent joins oldParents.
                        adds.Add(new DataModifiedEvent.ModifiedItem {
                                    Type         = "Contact",
                                    Modification = DataModifiedEvent.ModificationType.Create,
                                    Id           = c.ZRECORDID
                                });

                        oldParents.Add(item.Value);
                    }

                    await dbContext.SaveChangesAsync();
                }
            }

            #endregion

            #region Clean Merge Parents

            // Final phase: hides each former parent that no longer has a visible child.
            using (var dbContext = DbContextGenerator())
            {
                // levelUps holds every parent id still referenced by a row that is neither
                // tombstoned nor hidden, read after the earlier phases saved.
                var tmp = dbContext.ZCONTACT.AsNoTracking()
                                .Where(x => x.ZISTOMBSTONED != 1 && x.ZISHIDDEN != 1)
                                .Select(x => x.ZMERGEDCONTACT)
                                .Distinct()
                                .ToArray();
                var levelUps = new HashSet<string>(tmp);

                if (oldParents.Any())
                {
                    foreach (var id in oldParents)
                    {
                        // Example: parent P lost child C but still has visible child D, so P is in
                        // levelUps and only an edit is queued. If C was its last child, P's row is
                        // hidden and a delete is queued even if the row is not found. An id listed
                        // twice in oldParents queues two events.
                        if (levelUps.Contains(id))
                        {
                            edits.Add(new DataModifiedEvent.ModifiedItem {
                                                             Type         = "Contact",
                                                             Modification = DataModifiedEvent.ModificationType.Edit,
                                                             Id           = id
                                                         });
                        }
                        else
                        {
                            var parent = dbContext.ZCONTACT.FirstOrDefault(p => p.ZRECORDID == id);
                            if (parent != null)
                                parent.ZISHIDDEN = 1;

                            deletes.Add(new DataModifiedEvent.ModifiedItem {
                                            Type         = "Contact",
                                            Modification = DataModifiedEvent.ModificationType.Delete,
                                            Id           = id
                                        });
                        }
                    }
                }

                // Saves the hidden flags; when oldParents is empty, there is nothing to write.
                await dbContext.SaveChangesAsync();
            }

            #endregion

            #region NOTIFY UI

            // Up to three DataModifiedEvent calls go out: deletes first, then creates, then edits.
            // An empty list raises nothing.
            if (deletes.Any())
                ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(deletes.ToArray()));
            if (adds.Any())
                ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(adds.ToArray()));
            if (edits.Any())
                ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(edits.ToArray()));

            #endregion

            // Reached only after every phase has saved.
            return true;
        }
    }
}
