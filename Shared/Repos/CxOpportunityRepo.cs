/*
 * Reads and writes opportunity rows in the local content database, turns them into CxOpportunity
 * objects, and merges opportunity JSON received from sync back into the opportunity, field,
 * relationship and role tables. Each public method that reads or writes rows here opens its own
 * context from DbContextGenerator and disposes it before returning, and the same factory is handed
 * to every CxOpportunity it builds. The related-item lists first collect opportunity identifiers
 * from the relationship or role table and then load the matching rows. Save and MergeSyncItems
 * both evaluate the configured list filters, write the resulting flags through UpdateInList, and
 * raise a DataModifiedEvent. Local edits set ZNEEDSYNC; GetSyncPendingItems reads those rows,
 * UnMarkPending clears the flag, and MergeSyncItems rejects a whole batch that touches any row
 * still pending.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Notification;
using Shared.Pioneer;
using NorvoRo;
using DataUtils = Shared.Models.Abstract.DataUtils;

namespace Shared.Repos
{
    /// <summary>
    /// Declares no fields of its own; every method works through ServiceInteractions,
    /// DbContextGenerator and Source inherited from CxBaseRepo.
    /// </summary>
    public class CxOpportunityRepo : CxBaseRepo<CxOpportunity>
    {
        /// <inheritdoc />
        protected override IVelririxLogger CreateLogger()
        {
            // The logger is created for this repository type and bound to this instance.
            return ServiceInteractions.LogFactory.Create<CxOpportunityRepo>(this);
        }


        /// <inheritdoc />
        public CxOpportunityRepo(IServiceInteractions serviceInteractions, Func<IContentDbContext> dbContextGenerator) : base(serviceInteractions, dbContextGenerator) { }

        /// <inheritdoc />
        public override async Task<CxOpportunity> Get(string id)
        {
            // Matches on the exact identifier with no ZISTOMBSTONED filter, so a tombstoned row is
            // still returned; null is returned only when no row has that identifier.
            using (var dbContext = DbContextGenerator())
            {
                var item = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == id);
                if (item == null)
                    return null;

                // Init copies the row into the object while the context is still open; the object
                // keeps the factory so it can open contexts of its own later.
                return new CxOpportunity(DbContextGenerator).Init(item);
            }
        }


        /// <inheritdoc />
        public override async Task<CxOpportunity[]> List(string division)
        {
            // Rows come from CreateListQuery for the given division and are sorted by ascending
            // close date, whereas the related-item lists below sort newest close date first.
            using (var dbContext = DbContextGenerator())
            {
                // ToArray runs the query before the context is disposed; the mapping to
                // CxOpportunity then happens in memory.
                var list = dbContext.CreateListQuery(division)
                    .OrderBy(x => x.ZCLOSEDATE)
                    .SelectList()
                    .ToArray();

                return list
                    .Select(x => new CxOpportunity(DbContextGenerator).Init(x))
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public async Task<CxOpportunity[]> List(ReferenceFilterNode node)
        {
            // Builds SQL text for the Opportunity object from the filter tree and runs it as a raw
            // query, so the generated statement must return columns that map onto
            // ZOPPORTUNITYLIST.
            using (var dbContext = DbContextGenerator())
            {
                var query = new CxQueryBuilder(ServiceInteractions).ForObject("Opportunity").Generate(node);
                // Unlike the other list methods, this read is awaited asynchronously.
                var list = await dbContext.Database.SqlQuery<NorvoRo.ZOPPORTUNITYLIST>(query).ToArrayAsync();
                return list
                    .Select(x => new CxOpportunity(DbContextGenerator).Init(x))
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public async Task<CxOpportunity[]> ListAccountRelated(string accountId, string division = null)
        {
            // Two round trips: first the identifiers of opportunities whose relationship row uses
            // the FIELD_ACCOUNTID key and points at accountId, then the list rows whose identifier
            // is in that array, which Entity Framework sends as an IN list. When the first query
            // finds nothing, the result is an empty array.
            using (var dbContext = DbContextGenerator())
            {
                var relatedItems = dbContext.ZOPPORTUNITYRELATIONSHIP
                    .AsNoTracking()
                    .Where(x => x.ZKEY == SharedConstants.FIELD_ACCOUNTID && x.ZIDENTIFIER == accountId)
                    .Select(x => x.ZOPPORTUNITY)
                    .ToArray();

                // division defaults to null and is passed to CreateListQuery as given.
                var list = dbContext.CreateListQuery(division)
                    .Where(x => relatedItems.Contains(x.ZIDENTIFIER))
                    .OrderByDescending(x => x.ZCLOSEDATE)
                    .SelectList()
                    .ToArray();

                return list
                    .Select(x =>
                        new CxOpportunity(DbContextGenerator)
                            .Init(x)
                    )
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public async Task<CxOpportunity[]> ListMasterAccountRelated(string accountId)
        {
            // Same two-step lookup as ListAccountRelated but with the literal relationship key
            // MasterAccount and no division argument, and the rows go to Init without the
            // SelectList projection.
            using (var dbContext = DbContextGenerator())
            {
                var relatedItems = dbContext.ZOPPORTUNITYRELATIONSHIP
                    .AsNoTracking()
                    .Where(x => x.ZKEY == "MasterAccount" && x.ZIDENTIFIER == accountId)
                    .Select(x => x.ZOPPORTUNITY)
                    .ToArray();

                var list = dbContext.CreateListQuery()
                    .Where(x => relatedItems.Contains(x.ZIDENTIFIER))
                    .OrderByDescending(x => x.ZCLOSEDATE)
                    .ToArray();

                return list
                    .Select(x =>
                        new CxOpportunity(DbContextGenerator).Init(x)
                    )
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public async Task<CxOpportunity[]> ListContactRelated(string contactId)
        {
            // Contact links come from the role table rather than the relationship table. A contact
            // holding two roles on one opportunity yields its identifier twice, but the Contains
            // filter still returns that opportunity once.
            using (var dbContext = DbContextGenerator())
            {
                var relatedItems = dbContext.ZOPPORTUNITYROLE
                    .AsNoTracking()
                    .Where(x => x.ZCONTACT == contactId)
                    .Select(x => x.ZOPPORTUNITY)
                    .ToArray();

                var list = dbContext.CreateListQuery()
                    .Where(x => relatedItems.Contains(x.ZIDENTIFIER))
                    .OrderByDescending(x => x.ZCLOSEDATE)
                    .SelectList()
                    .ToArray();

                return list
                    .Select(x =>
                        new CxOpportunity(DbContextGenerator).Init(x)
                    )
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public async Task<CruxObject[]> ListRelatedItems(string relationKey, string id)
        {
            // Both arguments are required; null or empty throws before any context is opened.
            if (string.IsNullOrEmpty(relationKey) || string.IsNullOrEmpty(id))
                throw new InvalidOperationException("Cannot get related items for null params");

            using (var dbContext = DbContextGenerator())
            {
                // relationKey is matched exactly against ZKEY, the name stored by MergeSyncItems
                // after removing the _velririx suffix.
                var relatedItems = dbContext.ZOPPORTUNITYRELATIONSHIP
                    .AsNoTracking()
                    .Where(x => x.ZKEY == relationKey && x.ZIDENTIFIER == id)
                    .Select(x => x.ZOPPORTUNITY)
                    .ToArray();

                // Queries ZOPPORTUNITY directly instead of CreateListQuery, so the only filters
                // are the tombstone check and the identifier set, with no division argument.
                var list = await dbContext.ZOPPORTUNITY
                    .AsNoTracking()
                    .Where(x => x.ZISTOMBSTONED != 1)
                    .Where(x => relatedItems.Contains(x.ZIDENTIFIER))
                    .OrderByDescending(x => x.ZCLOSEDATE)
                    .SelectList()
                    .ToArrayAsync();

                // Each opportunity is returned as its CruxObject base type to match the method's
                // return type.
                return list
                    .Select(x =>
                        new CxOpportunity(DbContextGenerator).Init(x)
                    )
                    .Select(x => x as CruxObject)
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public override async Task<CxOpportunity[]> Search(string division, string term)
        {
            using (var dbContext = DbContextGenerator())
            {
                // The term is wrapped in % for a contains match. Any % or _ inside the term is not
                // escaped and acts as a LIKE wildcard, e.g. the term a_c also matches abc, and an
                // empty term gives %% which matches every non-null value.
                var like = $"%{term}%";

                // A row matches when any one of the listed text columns contains the term; a null
                // column never matches.
                var list = dbContext.CreateListQuery(division)
                    .Where(x =>
                        DbFunctions.Like(x.ZNAME, like) ||
                        DbFunctions.Like(x.ZFORECASTCATEGORY, like) ||
                        DbFunctions.Like(x.ZLEADSOURCE, like) ||
                        DbFunctions.Like(x.ZNEXTSTEP, like) ||
                        DbFunctions.Like(x.ZOPPORTUNITYDESCRIPTION, like) ||
                        DbFunctions.Like(x.ZSTAGENAME, like) ||
                        DbFunctions.Like(x.ZTYPE, like) ||
                        DbFunctions.Like(x.ZNAME, like)
                    )
                    .OrderByDescending(x => x.ZCLOSEDATE)
                    .SelectList()
                    .ToArray();

                return list
                    .Select(x => 
                        new CxOpportunity(DbContextGenerator)
                            .Init(x)
                    )
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public override async Task<SyncErrorItem[]> ListSyncErrorItems(string division)
        {
            // Selects rows in the division whose ZSYNCSTATUS is exactly Error, the value
            // MergeSyncItems copies from the sync metadata, ordered by ascending close date.
            using (var dbContext = DbContextGenerator())
            {
                var list = dbContext.CreateListQuery(division)
                    .Where(x => "Error" == x.ZSYNCSTATUS)
                    .OrderBy(x => x.ZCLOSEDATE)
                    .ToArray();

                // Each row is wrapped first as a CxOpportunity and then as a SyncErrorItem built
                // from that object.
                return list
                    .Select(x => 
                        new CxOpportunity(DbContextGenerator)
                            .Init(x)
                    )
                    .ToArray()
                    .Select(x =>
                        new SyncErrorItem()
                            .Init(x)
                    )
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public async Task SaveRoles(string id, CxOpportunityRole[] roles)
        {
            // Replaces the whole role set: every existing role of the opportunity is removed and
            // the supplied ones are added, and one SaveChanges commits both steps together.
            // Passing null or an empty array just clears the roles.
            using (var dbContext = DbContextGenerator())
            {
                dbContext.ZOPPORTUNITYROLE.RemoveRange(
                    dbContext.ZOPPORTUNITYROLE.Where(x => x.ZOPPORTUNITY == id)
                );

                if (roles != null && roles.Any())
                {
                    dbContext.ZOPPORTUNITYROLE.AddRange(
                        roles.Select(x =>
                            new NorvoRo.ZOPPORTUNITYROLE
                            {
                                ZOPPORTUNITY = id,
                                ZCONTACT = x.ContactId,
                                ZDIVISION = x.Division,
                                ZISPRIMARY = x.IsPrimary ? 1 : 0,
                                ZROLE = x.Role
                            }
                        )
                    );
                }

                // A role change marks the opportunity for upload and clears the previous sync
                // error details. If no row has that identifier, only the role rows change.
                var entry = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == id);
                if (entry != null)
                {
                    entry.ZNEEDSYNC = 1;
                    entry.ZSYNCSTATUS = "Pending";
                    entry.ZSYNCERRORCODE = default(string);
                    entry.ZSYNCERRORMESSAGE = default(string);
                    entry.ZSYNCERRORFIELDS = default(string);
                }

                await dbContext.SaveChangesAsync();
            }
        }


        /// <inheritdoc />
        public async Task Save(CxOpportunity opportunity, bool needsSync)
        {
            // The object persists itself first, so the row exists by the time its list flags are
            // updated below.
            await opportunity.Save(needsSync);

            // Filters are evaluated against the object's data block, the same shape MergeSyncItems
            // passes to the evaluator.
            var json = opportunity.ToJson();
            var dataBlock = json["data"] as JObject;

            // apply list filtering
            var opportunityMeta = ServiceInteractions.MetadataProvider.GetObjectMetadata("Opportunity");
            var opportunityConfig = ServiceInteractions.DbConfigProvider.GetStandardObjectConfig("Opportunity");
            // The evaluator is constructed with a reference to the current user.
            var evaluator = new ListEvaluator(ServiceInteractions.AmoRuntime.CurrentUser.ToAmoReference());

            // One boolean per configured list filter, in configuration order; the flag at index i
            // is written to ZISINLIST i+1 by UpdateInList.
            var listBucket = opportunityConfig.ListFilters
                .Select(x => evaluator.EvaluateFilter(x.Filter, opportunityMeta, dataBlock))
                .ToArray();

            using (var dbContext = DbContextGenerator())
            {
                // A fresh context re-reads the row; if it is missing, UpdateInList returns at once
                // and SaveChanges has nothing to write.
                var entry = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == opportunity.Id);
                UpdateInList(entry, listBucket);
                await dbContext.SaveChangesAsync();
            }

            // IsNew decides between Create and Edit; it is read after opportunity.Save has run.
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(
                new DataModifiedEvent.ModifiedItem()
                {
                    Type = "Opportunity",
                    Modification = opportunity.IsNew
                        ? DataModifiedEvent.ModificationType.Create
                        : DataModifiedEvent.ModificationType.Edit,
                    Id = opportunity.Id
                }
            ));
        }


        /// <summary>
        /// Creates an empty <see cref="CxOpportunity"/>
        /// </summary>
        /// <returns></returns>
        public async Task<CxOpportunity> CreateEmpty()
        {
            // Only a new identifier is generated, using the SyriVexSource id; nothing reaches the
            // database until Save is called.
            var item = new CxOpportunity(DbContextGenerator);
            item.CreateId(ServiceInteractions.SourcesProvider.SyriVexSource.Id);
            return item;
        }


        /// <inheritdoc />
        public async Task<JObject[]> GetSyncPendingItems()
        {
            // Returns every row with ZNEEDSYNC = 1, with no division or tombstone filter. Each row
            // goes through PushToCrm with this repository's Source id and is then serialised with
            // ToJson.
            using (var dbContext = DbContextGenerator())
            {
                var list = dbContext.ZOPPORTUNITY
                    .AsNoTracking()
                    .Where(x => x.ZNEEDSYNC == 1)
                    .ToArray();

                return list
                    .Select(x =>
                        new CxOpportunity(DbContextGenerator)
                            .Init(x)
                            .PushToCrm(Source.Id)
                            .ToJson()
                    )
                    .ToArray();
            }
        }


        /// <inheritdoc />
        public async Task UnMarkPending(string[] ids)
        {
            // Loads all pending rows and clears the flag only on those whose identifier is in ids;
            // identifiers that are not pending or not present are ignored. The rows stay tracked,
            // so SaveChanges writes only the changed flags.
            using (var dbContext = DbContextGenerator())
            {
                var entriesToUpdate = dbContext.ZOPPORTUNITY
                    .Where(x => x.ZNEEDSYNC == 1)
                    .ToArray();

                foreach (var entry in entriesToUpdate)
                {
                    if (ids.Contains(entry.ZIDENTIFIER))
                    {
                        entry.ZNEEDSYNC = 0;
                    }
                }

                await dbContext.SaveChangesAsync();
            }
        }


        /// <inheritdoc />
        public async Task<bool> MergeSyncItems(JObject[] jsonObjects)
        {
            // One entry per merged, deleted or created item is collected here, and a single
            // DataModifiedEvent is raised after the batch is saved.
            var modifications = new List<DataModifiedEvent.ModifiedItem>();

            var opportunityMeta = ServiceInteractions.MetadataProvider.GetObjectMetadata("Opportunity");
            var opportunityConfig = ServiceInteractions.DbConfigProvider.GetStandardObjectConfig("Opportunity");
            var evaluator = new ListEvaluator(ServiceInteractions.AmoRuntime.CurrentUser.ToAmoReference());

            using (var dbContext = DbContextGenerator())
            {
                // first get all pending...
                var pending = dbContext.ZOPPORTUNITY
                    .AsNoTracking()
                    .Where(x => x.ZNEEDSYNC == 1)
                    .Select(x => x.ZIDENTIFIER)
                    .Distinct()
                    .ToHashSet();

                // All-or-nothing guard: if any incoming id is still pending upload locally, no
                // item in the batch is merged and false is returned. Local edits are kept until
                // they have been pushed and UnMarkPending clears them.
                if (jsonObjects.Select(x => JUtils.JGetString("id", x)).Any(x => pending.Contains(x)))
                {
                    // this means we don't want to have any CX update conflict!
                    // bounce back the data to the server...
                    return false;
                }

                // All entity changes below are staged on one context and written by the single
                // SaveChangesAsync after the loop.
                foreach (var json in jsonObjects)
                {
                    // meta is indexed without a null check, so each item must carry a metadata
                    // object.
                    var id = JUtils.JGetString("id", json);
                    var data = json["data"] as JObject;
                    var meta = json["metadata"] as JObject;

                    // A tracked query, so changes to an existing row are saved without an explicit
                    // update call.
                    var existing = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == id);

                    // ignore stuff that user may be pushing on us!
                    var local_update = ("Pending" == meta["sync_status"]?.ToString());
                    // Only rows that already exist locally are skipped; a Pending item with no
                    // local row is still inserted.
                    if (local_update && existing != null)
                        continue;

                    // A feed_tombstone equal to the item's own id means a delete. The local row,
                    // if any, is only flagged ZISTOMBSTONED, while its fields, relationships and
                    // roles are left in place. The event carries the value under META_CRM_ID as
                    // NewId, and the status falls back to Success.
                    var feedTombstone = meta["feed_tombstone"]?.ToString();
                    if (feedTombstone == id)
                    {
                        if (existing != null)
                        {
                            existing.ZISTOMBSTONED = 1;
                        }

                        var newId = meta[SharedConstants.META_CRM_ID]?.ToString();
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            NewId = newId,
                            Type = "Opportunity",
                            Modification = DataModifiedEvent.ModificationType.Delete,
                            SyncStatus = JUtils.JGetString("sync_status", meta) ?? "Success"
                        });
                        continue;
                    }

                    // apply list filtering
                    var listBucket = opportunityConfig.ListFilters
                        .Select(x => evaluator.EvaluateFilter(x.Filter, opportunityMeta, data))
                        .ToArray();

                    // A new row starts as an empty entity and is added to the set only after all
                    // its columns are filled.
                    var entry = existing ?? new NorvoRo.ZOPPORTUNITY();
                    entry.ZIDENTIFIER = id;

                    // A missing version or source_id becomes 0; IsClosed and IsWon also default to
                    // 0 below.
                    entry.ZVERSION = JUtils.JGetInt("version", json) ?? 0;
                    entry.ZSOURCE = JUtils.JGetInt("source_id", json) ?? 0;

                    entry.ZDIVISION = JUtils.JGetString("Division__s", data);
                    entry.ZNAME = JUtils.JGetString("Name", data);

                    entry.ZISCLOSED = JUtils.JGetInt("IsClosed", data) ?? 0;
                    entry.ZISWON = JUtils.JGetInt("IsWon", data) ?? 0;

                    entry.ZAMOUNT = JUtils.JGetDecimal("Amount", data);
                    entry.ZEXPECTEDREVENUE = JUtils.JGetDecimal("ExpectedRevenue", data);
                    entry.ZPROBABILITY = JUtils.JGetDouble("Probability", data);
                    entry.ZQUANTITY = JUtils.JGetDouble("TotalOpportunityQuantity", data);

                    entry.ZFORECASTCATEGORY = JUtils.JGetString(SharedConstants.FIELD_FORECAST_CATEGORY_NAME, data);
                    entry.ZLEADSOURCE = JUtils.JGetString("LeadSource", data);
                    entry.ZNEXTSTEP = JUtils.JGetString("NextStep", data);
                    entry.ZOPPORTUNITYDESCRIPTION = JUtils.JGetString("Description", data);
                    entry.ZSTAGENAME = JUtils.JGetString(SharedConstants.FIELD_STAGE_NAME, data);
                    entry.ZTYPE = JUtils.JGetString("Type", data);
                    // CloseDate from the payload is shifted down by the fixed 978307200 before
                    // storage; e.g. 978393600 is stored as 86400.
                    entry.ZCLOSEDATE = JUtils.JGetLong("CloseDate", data) - 978307200;

                    // Sync status and error details are taken as sent, so an item arriving with
                    // status Error is then listed by ListSyncErrorItems.
                    entry.ZSYNCSTATUS = JUtils.JGetString("sync_status", meta);
                    entry.ZSYNCERRORCODE = JUtils.JGetString("sync_error_code", meta);
                    entry.ZSYNCERRORMESSAGE = JUtils.JGetString("sync_error_message", meta);
                    entry.ZSYNCERRORFIELDS = meta["sync_error_fields"]?.ToString();

                    // Merged rows are marked as not needing upload, so GetSyncPendingItems will
                    // not return them.
                    entry.ZNEEDSYNC = 0;

                    UpdateInList(entry, listBucket);

                    // New rows are inserted. Existing rows have their field, relationship and role
                    // rows deleted so that the loops below rebuild them from this payload instead
                    // of adding to the old ones.
                    if (existing == null)
                    {
                        dbContext.ZOPPORTUNITY.Add(entry);
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = "Opportunity",
                            Modification = DataModifiedEvent.ModificationType.Create,
                            SyncStatus = entry.ZSYNCSTATUS ?? "Success"
                        });
                    }
                    else
                    {
                        dbContext.ZOPPORTUNITYFIELD.RemoveRange(
                            dbContext.ZOPPORTUNITYFIELD.Where(x => x.ZOPPORTUNITY == id)
                        );

                        dbContext.ZOPPORTUNITYRELATIONSHIP.RemoveRange(
                            dbContext.ZOPPORTUNITYRELATIONSHIP.Where(x => x.ZOPPORTUNITY == id)
                        );

                        dbContext.ZOPPORTUNITYROLE.RemoveRange(
                            dbContext.ZOPPORTUNITYROLE.Where(x => x.ZOPPORTUNITY == id)
                        );

                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = "Opportunity",
                            Modification = DataModifiedEvent.ModificationType.Edit,
                            SyncStatus = entry.ZSYNCSTATUS ?? "Success"
                        });
                    }

                    // Fields
                    foreach (var field in data)
                    {
                        var key = field.Key;
                        // Keys found in CxOpportunity.MainKeys or IgnoredFields get no field row.
                        if (CxOpportunity.MainKeys.Contains(key) ||
                            CxOpportunity.IgnoredFields.Contains(key))
                            continue;

                        var value = field.Value;
                        // A key ending in _velririx holds a reference object. It becomes a
                        // relationship row keyed by the name without the suffix, e.g.
                        // Account_velririx with an Identifier and a Type becomes ZKEY Account.
                        // These rows are what the related-item lists query, and a reference
                        // missing either value is dropped.
                        if (key.EndsWith("_velririx"))
                        {
                            var account = value.ToObject<AmoReference>();
                            if (account != null
                                && !string.IsNullOrEmpty(account.Identifier)
                                && !string.IsNullOrEmpty(account.Type)
                            )
                            {
                                dbContext.ZOPPORTUNITYRELATIONSHIP.Add(new NorvoRo.ZOPPORTUNITYRELATIONSHIP()
                                {
                                    ZIDENTIFIER = account.Identifier,
                                    ZTYPE = account.Type,
                                    ZOPPORTUNITY = id,
                                    ZKEY = DataUtils.RemoveSuffix(key, "_velririx")
                                });
                            }
                        }
                        else
                        {
                            // Other values are stored as text: strings go through EnQuote,
                            // booleans are lower-cased to true or false, and anything else uses
                            // ToString, so the number 5 is stored as 5 and a nested object as its
                            // JSON text.
                            var strValue = value switch
                            {
                                JValue {Type: JTokenType.String} => $"{DataUtils.EnQuote(value.ToString())}",
                                JValue {Type: JTokenType.Boolean} => value.ToString().ToLower(),
                                _ => value.ToString()
                            };

                            dbContext.ZOPPORTUNITYFIELD.Add(new NorvoRo.ZOPPORTUNITYFIELD()
                            {
                                ZOPPORTUNITY = id,
                                ZKEY = key,
                                ZVALUE = strValue
                            });
                        }
                    }

                    // we need to preserve the multi-push flags!
                    var pushToSourceIds = meta["push_to_source_ids"]?.ToString();
                    // Each source-id list is stored as a field row under a _meta:: key only when
                    // it is not blank. Because the old field rows were deleted above, a blank
                    // value leaves no such row.
                    if (!string.IsNullOrWhiteSpace(pushToSourceIds))
                    {
                        dbContext.ZOPPORTUNITYFIELD.Add(new NorvoRo.ZOPPORTUNITYFIELD()
                        {
                            ZOPPORTUNITY = id,
                            ZKEY = "_meta::push_to_source_ids",
                            ZVALUE = pushToSourceIds
                        });
                    }


                    // Same pattern as the push list, under its own key.
                    var pushedSourceIds = meta["pushed_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(pushedSourceIds))
                    {
                        dbContext.ZOPPORTUNITYFIELD.Add(new NorvoRo.ZOPPORTUNITYFIELD()
                        {
                            ZOPPORTUNITY = id,
                            ZKEY = "_meta::pushed_source_ids",
                            ZVALUE = pushedSourceIds
                        });
                    }


                    // Same pattern for the unpush list.
                    var unpushedSourceIds = meta["unpush_from_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(unpushedSourceIds))
                    {
                        dbContext.ZOPPORTUNITYFIELD.Add(new NorvoRo.ZOPPORTUNITYFIELD()
                        {
                            ZOPPORTUNITY = id,
                            ZKEY = "_meta::unpush_from_source_ids",
                            ZVALUE = unpushedSourceIds
                        });
                    }


                    // Roles
                    if (meta["contact_roles"] is JArray roles)
                    {
                        // contact_roles is read only when it is a JSON array; an empty array adds
                        // nothing, which after the earlier delete leaves the opportunity with no
                        // roles.
                        var cxRoles = roles.ToObject<CxOpportunityRole[]>();
                        if (cxRoles != null && cxRoles.Any())
                        {
                            dbContext.ZOPPORTUNITYROLE.AddRange(cxRoles.Select(x =>
                                new NorvoRo.ZOPPORTUNITYROLE()
                                {
                                    ZOPPORTUNITY = entry.ZIDENTIFIER,
                                    ZCONTACT = x.ContactId,
                                    ZDIVISION = x.Division,
                                    ZISPRIMARY = x.IsPrimary ? 1 : 0,
                                    ZROLE = x.Role
                                }
                            ));
                        }
                    }
                }

                // One save for the whole batch; if it throws, no event is raised and true is not
                // returned.
                await dbContext.SaveChangesAsync();
            }

            // The event is raised even when the list is empty, for example when every item was
            // skipped as a local Pending update.
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(modifications.ToArray()));
            return true;
        }


        /// <summary>
        /// Maps flag i to ZISINLIST i+1 for at most ten lists; e.g. flags {true, false} set
        /// ZISINLIST1 = 1 and ZISINLIST2 = 0 and leave lists 3 to 10 unchanged. Flags beyond index
        /// 9 are ignored, and a null row or null array does nothing.
        /// </summary>
        private void UpdateInList(NorvoRo.ZOPPORTUNITY item, bool[] flags)
        {
            if (item == null || flags == null)
                return;

            for (var i = 0; i < flags.Length; i++)
            {
                // Each case ends with continue, which moves the loop straight to the next index.
                switch (i)
                {
                    case 0:
                        item.ZISINLIST1 = flags[i] ? 1 : 0;
                        continue;
                    case 1:
                        item.ZISINLIST2 = flags[i] ? 1 : 0;
                        continue;
                    case 2:
                        item.ZISINLIST3 = flags[i] ? 1 : 0;
                        continue;
                    case 3:
                        item.ZISINLIST4 = flags[i] ? 1 : 0;
                        continue;
                    case 4:
                        item.ZISINLIST5 = flags[i] ? 1 : 0;
                        continue;
                    case 5:
                        item.ZISINLIST6 = flags[i] ? 1 : 0;
                        continue;
                    case 6:
                        item.ZISINLIST7 = flags[i] ? 1 : 0;
                        continue;
                    case 7:
                        item.ZISINLIST8 = flags[i] ? 1 : 0;
                        continue;
                    case 8:
                        item.ZISINLIST9 = flags[i] ? 1 : 0;
                        continue;
                    case 9:
                        item.ZISINLIST10 = flags[i] ? 1 : 0;
                        continue;
                }
            }
        }
    }
}
