/*
 * Reads and writes user, profile, role and organization rows in the content database through
 * Entity Framework. Every method opens its own context from DbContextGenerator and disposes it
 * before returning, while the CxUser and CxOrganization wrappers it builds are given the generator
 * itself. The four merge methods take sync items shaped as an object with "id", a "data" object
 * and a "metadata" object, and skip items whose sync status is "Pending". They upsert the main
 * row, replace its key/value field rows with the data keys that are not main keys, and save the
 * whole batch once. After that save they publish a single DataModifiedEvent listing the creates,
 * edits and deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Notification;
using NorvoRo;
using Newtonsoft.Json.Linq;
using static Shared.Constants.SharedConstants;
using System.Data.Entity;
using Shared.Metadata;

namespace Shared.Repos
{
    /// <summary>
    /// User repository over the ZSALESFORCEUSER table; overrides Get, List, Search and
    /// ListSyncErrorItems from CxBaseRepo and adds current-user, current-organization and merge
    /// entry points.
    /// </summary>
    public class CxUserRepo : CxBaseRepo<CxUser>
    {
        /// <summary>
        /// Base query for listing and searching: keeps rows whose tombstone flag is null or 0 and
        /// whose active flag is exactly 1. A null division counts as matching every division, so
        /// such users appear in every division's list. AsNoTracking means the context keeps no
        /// change tracking for these rows, which are only read to build wrappers.
        /// </summary>
        private IQueryable<ZSALESFORCEUSER> GetListQuery(IContentDbContext dbContext, string division)
        {
            return dbContext.ZSALESFORCEUSER
                .AsNoTracking()
                .Where(x=> x.ZISTOMBSTONED==null || x.ZISTOMBSTONED==0)
                .Where(x => x.ZISACTIVE == 1)
                .Where(x => x.ZDIVISION == null || x.ZDIVISION == division);
        }

        /// <summary>
        /// Passes the shared services and the context factory to the base repository; no state of
        /// its own.
        /// </summary>
        public CxUserRepo(IServiceInteractions serviceInteractions, Func<IContentDbContext> dbContextGenerator) : base(serviceInteractions, dbContextGenerator)
        {
        }

        /// <summary>
        /// Logger is created through the shared log factory, typed to this repository.
        /// </summary>
        protected override IVelririxLogger CreateLogger()
        {
            return ServiceInteractions.LogFactory.Create<CxUserRepo>(this);
        }

        /// <summary>
        /// Returns the first row flagged ZISCURRENTUSER = 1, or null when none exists. Tombstone
        /// and active flags are not checked here. The wrapper receives the generator rather than
        /// this context, which is disposed when the using block ends.
        /// </summary>
        public async Task<CxUser> GetCurrentUser()
        {
            using (var dbContext = DbContextGenerator())
            {
                var user = dbContext.ZSALESFORCEUSER.FirstOrDefault(x => x.ZISCURRENTUSER == 1);
                if (user == null) return null;
                return new CxUser(DbContextGenerator).Init(user);
            }
        }
        /// <summary>
        /// Same pattern as GetCurrentUser over ZORGANIZATION. If several rows carry the current
        /// flag, FirstOrDefault picks one of them.
        /// </summary>
        public async Task<CxOrganization> GetCurrentOrg()
        {
            using (var dbContext = DbContextGenerator())
            {
                var org = dbContext.ZORGANIZATION.FirstOrDefault(x => x.ZISCURRENTORGANIZATION == 1);
                if (org == null) return null;
                return new CxOrganization(DbContextGenerator).Init(org);
            }
        }
        /// <summary>
        /// Exact identifier match with no tombstone, active or division filter, so a tombstoned or
        /// inactive user is still returned; null when the id is unknown.
        /// </summary>
        public override async Task<CxUser> Get(string id)
        {
            using (var dbContext = DbContextGenerator())
            {
                var user = dbContext.ZSALESFORCEUSER
                    .FirstOrDefault(x => x.ZIDENTIFIER == id);
                if (user == null) return null;
                return new CxUser(DbContextGenerator).Init(user);
            }
        }

        /// <summary>
        /// Active, non-tombstoned users of the division, ordered by first name. The first ToArray
        /// runs the query in the database. The wrappers are then built in memory, because LINQ to
        /// Entities cannot translate the constructor or Init into SQL.
        /// </summary>
        public override async Task<CxUser[]> List(string division)
        {
            using (var dbContext = DbContextGenerator())
            {
                return GetListQuery(dbContext, division)
                    .OrderBy(x => x.ZFIRSTNAME)
                    .ToArray()
                    .Select(x => new CxUser(DbContextGenerator).Init(x))
                    .ToArray();
            }
        }
        /// <summary>
        /// The SQL text comes from CxQueryBuilder for the user object type, generated from the
        /// filter node, and runs as a raw query mapped onto ZSALESFORCEUSER. None of the
        /// GetListQuery filters apply, so the generated SQL alone decides which rows return.
        /// </summary>
        public async Task<CxUser[]> List(ReferenceFilterNode node)
        {
            using (var dbContext = DbContextGenerator())
            {
                var sql = new CxQueryBuilder(ServiceInteractions).ForObject(META_USER).Generate(node);
                return ((DbContext)dbContext).Database.SqlQuery<ZSALESFORCEUSER>(sql)
                    .ToArray()
                    .Select(x => new CxUser(DbContextGenerator).Init(x))
                    .ToArray();
            }
        }
        /// <summary>
        /// Wraps the term in % wildcards, so "ann" matches first or last names containing it, e.g.
        /// "Joanne" or "Hannah". A null term concatenates as empty, giving "%%", which matches
        /// every non-null name.
        /// </summary>
        public override async Task<CxUser[]> Search(string division, string term)
        {
            var like = "%" + term + "%";
            using (var dbContext = DbContextGenerator())
            {
                return GetListQuery(dbContext, division)
                    .Where(x => System.Data.Entity.DbFunctions.Like(x.ZFIRSTNAME, like) ||
                        System.Data.Entity.DbFunctions.Like(x.ZLASTNAME, like))
                    .OrderBy(x => x.ZFIRSTNAME)
                    .ToArray()
                    .Select(x => new CxUser(DbContextGenerator).Init(x))
                    .ToArray();
            }
        }
        /// <summary>
        /// Users report no sync errors: the result is always an empty array.
        /// </summary>
        public override async Task<SyncErrorItem[]> ListSyncErrorItems(string division)
        {
            return new SyncErrorItem[0];
        }
       
        /// <summary>
        /// Upserts users from sync items and handles tombstones. It returns true once the batch has
        /// been saved and the event published.
        /// </summary>
        public async Task<bool> MergeUserSyncItems(JObject[] jsonObjects)
        {
            // Modifications are collected for the whole batch and published only after the save
            // succeeds.
            var modifications = new List<DataModifiedEvent.ModifiedItem>();
            using (var dbContext = DbContextGenerator())
            {
                foreach (var jobj in jsonObjects)
                {
                    var id = JUtils.JGetString("id", jobj);
                    var data = jobj["data"] as JObject;
                    var meta = jobj["metadata"] as JObject;
                    // Items still marked Pending are skipped entirely: no row change and no event.
                    if (meta["sync_status"]?.ToString() == "Pending") continue;

                    // The lookup has no tombstone filter, so a user sent again after deletion
                    // reuses its existing row instead of getting a duplicate.
                    var existingUser = dbContext.ZSALESFORCEUSER.FirstOrDefault(x => x.ZIDENTIFIER == id);
                    // A tombstone is signalled when metadata feed_tombstone equals the item's own
                    // id. An existing row is only flagged, and its field rows are left in place.
                    // An unknown id creates no row but still emits a Delete event.
                    if (meta["feed_tombstone"]?.ToString() == id)
                    {
                        if (existingUser != null)
                        {
                            existingUser.ZISTOMBSTONED = 1;
                        }

                        // The Delete event carries the CRM id from metadata as NewId; it is null
                        // when that key is absent.
                        var crmId = meta[META_CRM_ID]?.ToString();

                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            NewId = crmId,
                            Type = META_USER,
                            Modification = DataModifiedEvent.ModificationType.Delete
                        });
                        // Tombstoned items stop here, so none of their data is written.
                        continue;
                    }
                    // Every main column is overwritten from the item, so a key missing from data
                    // becomes null, or 0 for the ?? 0 columns. ZISTOMBSTONED is not touched, so a
                    // row flagged earlier stays flagged after this upsert.
                    var user = existingUser ?? new ZSALESFORCEUSER();
                    user.ZIDENTIFIER = id;
                    // source_id is read from the item root, not from data; the other columns come
                    // from the data object.
                    user.ZSOURCE = JUtils.JGetInt("source_id", jobj) ?? 0;
                    user.ZDIVISION = JUtils.JGetString("Division__s", data);
                    // The active flag feeds the ZISACTIVE == 1 filter in GetListQuery; a missing
                    // value becomes 0 and hides the user from List and Search.
                    user.ZISACTIVE = JUtils.JGetInt(FIELD_USER_IS_ACTIVE, data) ?? 0;
                    user.ZFIRSTNAME = JUtils.JGetString(FIELD_USER_FIRST_NAME, data);
                    user.ZLASTNAME = JUtils.JGetString(FIELD_USER_LAST_NAME, data);
                    user.ZSECTIONNAME = JUtils.JGetString("SectionName", data);
                    user.ZSORTKEY = JUtils.JGetString("SortKey", data);
                    user.ZPHOTOURL = JUtils.JGetString("SmallPhotoUrl", data);
                    user.ZCOMPANYNAME = JUtils.JGetString("CompanyName", data);
                    user.ZDEFAULTCURRENCYISOCODE = JUtils.JGetString("DefaultCurrencyIsoCode", data);
                    user.ZLANGUAGELOCALE = JUtils.JGetString("Language", data);
                    // The row now matches the server copy, so its pending-sync flag is cleared.
                    user.ZNEEDSYNC = 0;
                    // A new row is added and reported as Create; an existing one is reported as
                    // Edit.
                    if (existingUser == null)
                    {
                        dbContext.ZSALESFORCEUSER.Add(user);
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_USER,
                            Modification = DataModifiedEvent.ModificationType.Create
                        });
                    }
                    else
                    {
                        // All stored field rows of an existing user are queued for deletion, so
                        // the rows built below replace them fully. Deletes and inserts are applied
                        // together by the single save at the end.
                        dbContext.ZSALESFORCEUSERFIELD.RemoveRange(
                            dbContext.ZSALESFORCEUSERFIELD.Where(x => x.ZUSER == id));
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_USER,
                            Modification = DataModifiedEvent.ModificationType.Edit
                        });
                    }
                    // Each data key not in CxUser.MainKeys becomes one field row, so main columns
                    // are not stored twice.
                    var fields = new List<ZSALESFORCEUSERFIELD>();
                    foreach (var field in data)
                    {
                        var key = field.Key;
                        if (CxUser.MainKeys.Contains(key)) continue;
                        var token = field.Value;
                        string value;
                        switch (token.Type)
                        {
                            case JTokenType.String:
                                // String values are passed through DataUtils.EnQuote before
                                // storage, which keeps them distinct from the unquoted numbers and
                                // booleans.
                                value = DataUtils.EnQuote(token.ToString());
                                break;
                            case JTokenType.Boolean:
                                // JSON booleans print as "True"/"False" and are lowered to
                                // "true"/"false".
                                value = (token.ToString()).ToLower();
                                break;
                            default:
                                // Numbers keep their JSON text, e.g. 42 becomes "42"; nested
                                // objects and arrays are stored as their JSON text.
                                value = token.ToString();
                                break;
                        }
                        fields.Add(new ZSALESFORCEUSERFIELD()
                        {
                            ZUSER = id,
                            ZKEY = key,
                            ZVALUE = value
                        });
                    }
                    // AddRange is called only when at least one extra field exists.
                    if (fields.Any())
                    {
                        dbContext.ZSALESFORCEUSERFIELD.AddRange(fields);
                    }
                    // Three metadata entries, when non-blank, are kept as extra field rows whose
                    // keys carry the "_meta::" prefix. Because the field rows were just cleared,
                    // an entry missing from this item leaves no stale copy behind.
                    var pushToId = meta["push_to_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(pushToId))
                    {
                        dbContext.ZSALESFORCEUSERFIELD.Add(new ZSALESFORCEUSERFIELD()
                        {
                            ZUSER = id,
                            ZKEY = "_meta::push_to_source_ids",
                            ZVALUE = pushToId
                        });
                    }
                    var pushedId = meta["pushed_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(pushedId))
                    {
                        dbContext.ZSALESFORCEUSERFIELD.Add(new ZSALESFORCEUSERFIELD()
                        {
                            ZUSER = id,
                            ZKEY = "_meta::pushed_source_ids",
                            ZVALUE = pushedId
                        });
                    }
                    var unpushId = meta["unpush_from_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(unpushId))
                    {
                        dbContext.ZSALESFORCEUSERFIELD.Add(new ZSALESFORCEUSERFIELD()
                        {
                            ZUSER = id,
                            ZKEY = "_meta::unpush_from_source_ids",
                            ZVALUE = unpushId
                        });
                    }


                }
                // One save covers every item in the batch; if it throws, no event is published.
                await ((DbContext)dbContext).SaveChangesAsync();
            }
            // Listeners are notified after the context is disposed, with one event for the whole
            // batch. A batch where every item was skipped still publishes an empty event.
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(modifications.ToArray()));
            return true;
        }
        /// <summary>
        /// Profile counterpart of the user merge: same pending skip, upsert and field replacement,
        /// plus a version column. There is no tombstone or push metadata handling.
        /// </summary>
        public async Task<bool> MergeProfileSyncItems(JObject[] jsonObjects)
        {
            var modifications = new List<DataModifiedEvent.ModifiedItem>();
            using (var dbContext = DbContextGenerator())
            {
                foreach (var jobj in jsonObjects)
                {
                    var id = JUtils.JGetString("id", jobj);
                    var data = jobj["data"] as JObject;
                    var meta = jobj["metadata"] as JObject;
                    if (meta["sync_status"]?.ToString() == "Pending") continue;

                    // Looks up by identifier; a missing profile leads to a new row and a Create
                    // event.
                    var existingProfile = dbContext.ZPROFILE.FirstOrDefault(x => x.ZIDENTIFIER == id);
                    var profile = existingProfile ?? new ZPROFILE();
                    profile.ZIDENTIFIER = id;
                    profile.ZSOURCE = JUtils.JGetInt("source_id", jobj) ?? 0;
                    // version and source_id come from the item root; a missing value becomes 0.
                    profile.ZVERSION = JUtils.JGetInt("version", jobj) ?? 0;
                    profile.ZDIVISION = JUtils.JGetString("Division__s", data);
                    profile.ZNAME = JUtils.JGetString("Name", data);
                    profile.ZUSERTYPE = JUtils.JGetString("UserType", data);
                    if (existingProfile == null)
                    {
                        dbContext.ZPROFILE.Add(profile);
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_USER_PROFILE,
                            Modification = DataModifiedEvent.ModificationType.Create
                        });
                    }
                    else
                    {
                        // Existing profile fields are queued for deletion so the new set replaces
                        // them.
                        dbContext.ZPROFILEFIELD.RemoveRange(
                            dbContext.ZPROFILEFIELD.Where(x => x.ZPROFILE == id));
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_USER_PROFILE,
                            Modification = DataModifiedEvent.ModificationType.Edit
                        });
                    }
                    var fields = new List<ZPROFILEFIELD>();
                    foreach (var field in data)
                    {
                        var key = field.Key;
                        // Keys listed in CxProfile.MainKeys are skipped, since their values live
                        // in ZPROFILE columns.
                        if (CxProfile.MainKeys.Contains(key)) continue;
                        var token = field.Value;
                        string value;
                        switch (token.Type)
                        {
                            case JTokenType.String:
                                // Value encoding matches the user merge: quoted strings, lowercase
                                // booleans, raw JSON text otherwise.
                                value = DataUtils.EnQuote(token.ToString());
                                break;
                            case JTokenType.Boolean:
                                value = (token.ToString()).ToLower();
                                break;
                            default:
                                value = token.ToString();
                                break;
                        }
                        fields.Add(new ZPROFILEFIELD()
                        {
                            ZPROFILE = id,
                            ZKEY = key,
                            ZVALUE = value
                        });
                    }
                    if (fields.Any())
                    {
                        dbContext.ZPROFILEFIELD.AddRange(fields);
                    }
                }
                // Single save for all profiles, followed by one event.
                await ((DbContext)dbContext).SaveChangesAsync();
            }
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(modifications.ToArray()));
            return true;
        }
        /// <summary>
        /// Role counterpart of the profile merge, writing ZUSERROLE and its field rows keyed by
        /// role id. Tombstones are not handled.
        /// </summary>
        public async Task<bool> MergeUserRoleSyncItems(JObject[] jsonObjects)
        {
            var modifications = new List<DataModifiedEvent.ModifiedItem>();
            using (var dbContext = DbContextGenerator())
            {
                foreach (var jobj in jsonObjects)
                {
                    var id = JUtils.JGetString("id", jobj);
                    var data = jobj["data"] as JObject;
                    var meta = jobj["metadata"] as JObject;
                    if (meta["sync_status"]?.ToString() == "Pending") continue;

                    // Roles are matched on identifier; a hit is updated in place.
                    var existingRole = dbContext.ZUSERROLE.FirstOrDefault(x => x.ZIDENTIFIER == id);
                    var userRole = existingRole ?? new ZUSERROLE();
                    userRole.ZIDENTIFIER = id;
                    userRole.ZSOURCE = JUtils.JGetInt("source_id", jobj) ?? 0;
                    userRole.ZVERSION = JUtils.JGetInt("version", jobj) ?? 0;
                    userRole.ZDIVISION = JUtils.JGetString("Division__s", data);
                    userRole.ZNAME = JUtils.JGetString("Name", data);
                    if (existingRole == null)
                    {
                        dbContext.ZUSERROLE.Add(userRole);
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_USER_ROLE,
                            Modification = DataModifiedEvent.ModificationType.Create
                        });
                    }
                    else
                    {
                        // Field rows of an existing role are cleared before the new set is added.
                        dbContext.ZUSERROLEFIELD.RemoveRange(
                            dbContext.ZUSERROLEFIELD.Where(x => x.ZUSERROLE == id));
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_USER_ROLE,
                            Modification = DataModifiedEvent.ModificationType.Edit
                        });
                    }
                    var fields = new List<ZUSERROLEFIELD>();
                    foreach (var field in data)
                    {
                        var key = field.Key;
                        // CxUserRole.MainKeys decides which data keys stay in ZUSERROLE columns
                        // rather than field rows.
                        if (CxUserRole.MainKeys.Contains(key)) continue;
                        var token = field.Value;
                        string value;
                        switch (token.Type)
                        {
                            case JTokenType.String:
                                value = DataUtils.EnQuote(token.ToString());
                                break;
                            case JTokenType.Boolean:
                                value = (token.ToString()).ToLower();
                                break;
                            default:
                                value = token.ToString();
                                break;
                        }
                        fields.Add(new ZUSERROLEFIELD()
                        {
                            ZUSERROLE = id,
                            ZKEY = key,
                            ZVALUE = value
                        });
                    }
                    if (fields.Any())
                    {
                        dbContext.ZUSERROLEFIELD.AddRange(fields);
                    }
                }
                // Single save for all roles, followed by one event.
                await ((DbContext)dbContext).SaveChangesAsync();
            }
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(modifications.ToArray()));
            return true;
        }
        /// <summary>
        /// Organization counterpart, with the same pending skip, upsert and field replacement. It
        /// also stores the current-organization flag read by GetCurrentOrg.
        /// </summary>
        public async Task<bool> MergeOrganizationSyncItems(JObject[] jsonObjects)
        {
            var modifications = new List<DataModifiedEvent.ModifiedItem>();
            using (var dbContext = DbContextGenerator())
            {
                foreach (var jobj in jsonObjects)
                {
                    var id = JUtils.JGetString("id", jobj);
                    var data = jobj["data"] as JObject;
                    var meta = jobj["metadata"] as JObject;
                    if (meta["sync_status"]?.ToString() == "Pending") continue;

                    // Organizations are matched on identifier; a miss creates a new row reported
                    // as Create.
                    var existingOrg = dbContext.ZORGANIZATION.FirstOrDefault(x => x.ZIDENTIFIER == id);
                    var org = existingOrg ?? new ZORGANIZATION();
                    org.ZIDENTIFIER = id;
                    org.ZSOURCE = JUtils.JGetInt("source_id", jobj) ?? 0;
                    org.ZVERSION = JUtils.JGetInt("version", jobj) ?? 0;
                    org.ZDIVISION = JUtils.JGetString("Division__s", data);
                    org.ZNAME = JUtils.JGetString("Name", data);
                    // Only the incoming row's flag is set; other organizations keep theirs, so
                    // GetCurrentOrg may still find an earlier flagged row.
                    org.ZISCURRENTORGANIZATION = JUtils.JGetInt("IsCurrentOrganization", data) ?? 0;
                    if (existingOrg == null)
                    {
                        dbContext.ZORGANIZATION.Add(org);
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_ORGANIZATION,
                            Modification = DataModifiedEvent.ModificationType.Create
                        });
                    }
                    else
                    {
                        // Existing organization fields are queued for deletion before the
                        // replacements are added.
                        dbContext.ZORGANIZATIONFIELD.RemoveRange(
                            dbContext.ZORGANIZATIONFIELD.Where(x => x.ZORGANIZATION == id));
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id,
                            Type = META_ORGANIZATION,
                            Modification = DataModifiedEvent.ModificationType.Edit
                        });
                    }
                    // Field rows are added straight to the set one at a time instead of collected
                    // first; the saved result is the same.
                    foreach (var field in data)
                    {
                        var key = field.Key;
                        // CxOrganization.MainKeys filters out keys already stored as columns.
                        if (CxOrganization.MainKeys.Contains(key)) continue;
                        var token = field.Value;
                        string value;
                        switch (token.Type)
                        {
                            case JTokenType.String:
                                value = DataUtils.EnQuote(token.ToString());
                                break;
                            case JTokenType.Boolean:
                                value = (token.ToString()).ToLower();
                                break;
                            default:
                                value = token.ToString();
                                break;
                        }
                        dbContext.ZORGANIZATIONFIELD.Add(new ZORGANIZATIONFIELD()
                        {
                            ZORGANIZATION = id,
                            ZKEY = key,
                            ZVALUE = value
                        });
                    }
                }
                // Single save for all organizations; the event is sent only after it completes.
                await ((DbContext)dbContext).SaveChangesAsync();
            }
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(modifications.ToArray()));
            return true;
        }



    }
}
