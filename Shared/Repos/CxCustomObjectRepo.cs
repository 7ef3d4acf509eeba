/*
 * Reads and writes custom objects, each of which is shaped by a per-type CustomObjectConfig
 * fetched from the config provider. Every operation opens its own context from the generator,
 * queries ZCUSTOMOBJECT rows and wraps each row in a CxCustomObject that is configured with its
 * type's config before Init is called. Listing and searching need an object type, so the untyped
 * base overrides throw. Sync is a cycle: GetSyncPendingItems exports rows flagged ZNEEDSYNC,
 * UnMarkPending clears that flag for acknowledged ids, and MergeSyncItems writes incoming JSON
 * into the row and its field, relationship and address tables, then raises one DataModifiedEvent.
 */
using Newtonsoft.Json.Linq;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.Abstract.Components;
using Shared.Models.Concrete;
using Shared.Notification;
using NorvoRo;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
namespace Shared.Repos 
{
    /// <summary>
    /// Repository for custom objects; every query result is turned into a CxCustomObject that
    /// receives the context generator, so it can open its own contexts later.
    /// </summary>
    public class CxCustomObjectRepo : CxBaseRepo<CxCustomObject>
    {
        /// <summary>
        /// Resolves the configuration for one object type through the provider; callers pass either
        /// a requested type or a row's stored ZTYPE.
        /// </summary>
        public CustomObjectConfig GetConfig(string type)
        {
            return ServiceInteractions.DbConfigProvider.GetCustomObjectConfig(type);
        }
        
        /// <summary>
        /// Returns true only when the section type is exactly "alphabetical"; a null config yields
        /// null, which compares unequal, so it gives false. The result is passed to OrderResults as
        /// the flag for alphabetical ordering.
        /// </summary>
        protected bool IsAlphabetical(CustomObjectConfig config)
        {
            return config?.List.Sorting.SectionType == "alphabetical";
        }

        protected override IVelririxLogger CreateLogger()
        {
            return ServiceInteractions.LogFactory.Create<CxCustomObjectRepo>(this);
        }

        /// <summary>
        /// The generator is kept by the base class and is called once per operation; each context
        /// is disposed by the using block that opened it.
        /// </summary>
        public CxCustomObjectRepo(IServiceInteractions serviceInteractions, Func<IContentDbContext> dbContextGenerator) : base(serviceInteractions, dbContextGenerator)
        {
        }

        /// <summary>
        /// Looks the row up by ZIDENTIFIER and takes the config from the row's own ZTYPE, so the
        /// caller does not need to know the type; returns null when no row matches. Tombstoned rows
        /// are not filtered out here.
        /// </summary>
        public override async Task<CxCustomObject> Get(string id)
        {
            using (IContentDbContext dbContext = DbContextGenerator())
            {
                ZCUSTOMOBJECT zcustomObject = dbContext.ZCUSTOMOBJECT.FirstOrDefault(x=>x.ZIDENTIFIER == id);
                if (zcustomObject == null)
                {
                    return null;
                }
                var config = this.GetConfig(zcustomObject.ZTYPE);
                return new CxCustomObject(DbContextGenerator).Configure(config).Init(zcustomObject);
            }
        }

        /// <summary>
        /// Untyped listing is rejected because a config and type are needed; use List(type,
        /// division) or List(node, type).
        /// </summary>
        public override async Task<CxCustomObject[]> List(string division)
        {
            throw new InvalidOperationException("Custom objects need to be listed based on object type");
        }

        /// <summary>
        /// Lists by a filter tree: CxQueryBuilder generates raw SQL for the type and node, and
        /// SqlQuery maps the result columns onto ZCUSTOMOBJECT. Row order is whatever the generated
        /// SQL produces; OrderResults is not applied on this path.
        /// </summary>
        public async Task<CxCustomObject[]> List(ReferenceFilterNode node, string type)
        {
            CustomObjectConfig cfg;
            
            try
            {
                cfg = GetConfig(type);
                using (IContentDbContext dbContext = DbContextGenerator())
                {
                    CxQueryBuilder builder = new CxQueryBuilder(ServiceInteractions);
                    string sql = builder.ForObject(type).Generate(node);
                    // ToArray runs the SQL while the context is still open; creating the wrapper
                    // objects then happens in memory.
                    var result = dbContext.Database.SqlQuery<ZCUSTOMOBJECT>(sql).ToArray()
                        .Select(x =>
                        {
                            return new CxCustomObject(DbContextGenerator).Configure(cfg).Init(x);
                        })
                        .ToArray();
                    return result;
                }
            }
            catch (Exception)
            {
                throw;
            }
            
           
        }
        
        /// <summary>
        /// Rejects a null or empty type, then scopes the query to type and division with
        /// CreateCustomObjectListQuery and sorts it by the type's config. Without a config, the
        /// sort is non-alphabetical and ascending, because the ascending flag falls back to true.
        /// </summary>
        public async Task<CxCustomObject[]> List(string type, string division)
        {
            if (string.IsNullOrEmpty(type))
            {
                throw new InvalidOperationException("Custom objects need to be listed based on object type");
            }
            CustomObjectConfig config = this.GetConfig(type);
            using (IContentDbContext dbContext = DbContextGenerator())
            {
                IQueryable<ZCUSTOMOBJECT> candiList = dbContext.CreateCustomObjectListQuery(type, division);
                // The query completes inside the using block; the Select that builds wrappers runs
                // on the loaded array.
                var result = (await candiList.OrderResults(IsAlphabetical(config), config?.List.Sorting.IsAscending ?? true).ToArrayAsync())
                    .Select(x =>
                    {
                        return new CxCustomObject(DbContextGenerator).Configure(config).Init(x);
                    })
                    .ToArray();
                return result;
            }
        }

        public override async Task<CxCustomObject[]> Search(string division, string term)
        {
            throw new InvalidOperationException("Custom objects need to be listed based on object type");
        }

        /// <summary>
        /// Collects objects whose SyncStatus is exactly "Error" across every configured type in the
        /// division, issuing one List query per type. An empty array comes back at once when no
        /// types are configured.
        /// </summary>
        public override async Task<SyncErrorItem[]> ListSyncErrorItems(string division)
        {
            var customObjectTypes = this.ServiceInteractions.DbConfigProvider.GetAllCustomObjectConfig().Select(x => x.Type).ToArray();
            
            if (!customObjectTypes.Any())
            {
                return new SyncErrorItem[0];
            }

            var items = new List<SyncErrorItem>();
            
            foreach (var customObjectType in customObjectTypes)
            {
                var objects = await this.List(customObjectType, division);
                items.AddRange(objects.Where(x => "Error" == x.SyncStatus).Select(x => new SyncErrorItem().Init(x)).ToList());
            }

            return items.ToArray();

        }

        /// <summary>
        /// Case-insensitive behaviour depends on the database collation; the term is wrapped in %
        /// for a contains match, and any % or _ inside it acts as a wildcard. Only the ten
        /// ZPROPERTY columns are matched, not ZCUSTOMOBJECTFIELD rows, and a null term becomes
        /// "%%", which matches any row with at least one non-null property.
        /// </summary>
        public async Task<CxCustomObject[]> Search(string type, string division, string term)
        {
            if (string.IsNullOrEmpty(type))
            {
                throw new InvalidOperationException("Custom objects need to be listed based on object type");
            }
            string like = "%" + term + "%";
            CustomObjectConfig config = this.GetConfig(type);

            using (IContentDbContext dbContext = DbContextGenerator())
            {
                IQueryable<ZCUSTOMOBJECT> q = dbContext.CreateCustomObjectListQuery(type, division);
                q = q
                    .Where(x =>
                        DbFunctions.Like(x.ZPROPERTY1, like) ||
                        DbFunctions.Like(x.ZPROPERTY2, like) ||
                        DbFunctions.Like(x.ZPROPERTY3, like) ||
                        DbFunctions.Like(x.ZPROPERTY4, like) ||
                        DbFunctions.Like(x.ZPROPERTY5, like) ||
                        DbFunctions.Like(x.ZPROPERTY6, like) ||
                        DbFunctions.Like(x.ZPROPERTY7, like) ||
                        DbFunctions.Like(x.ZPROPERTY8, like) ||
                        DbFunctions.Like(x.ZPROPERTY9, like) ||
                        DbFunctions.Like(x.ZPROPERTY10, like)
                    )
                    .OrderResults(this.IsAlphabetical(config), config?.List.Sorting.IsAscending ?? true);
                // The filtered, sorted query runs here, before the context is disposed.
                var results = q.ToArray();
                return results
                .Select(x => new CxCustomObject(DbContextGenerator).Configure(config).Init(x))
                .ToArray();
            }
        }

        /// <summary>
        /// Reverse lookup: finds objects of targetModel that point at id through the relation named
        /// relationKey. Relationship rows store the referenced object in ZIDENTIFIER and the owning
        /// object in ZCUSTOMOBJECT, as MergeSyncItems writes them. Any empty argument throws.
        /// </summary>
        public async Task<CruxObject[]> ListRelatedItems(string targetModel, string relationKey, string id)
        {
            if (string.IsNullOrEmpty(targetModel) || string.IsNullOrEmpty(relationKey) || string.IsNullOrEmpty(id))
            {
                throw new InvalidOperationException("Cannot get related items for null params");
            }
            CustomObjectConfig config = this.GetConfig(targetModel);
            using (IContentDbContext dbContext = DbContextGenerator())
            {
                // First query: the owning object ids for that key and target, without duplicates.
                var ids = await dbContext.ZCUSTOMOBJECTRELATIONSHIP.AsNoTracking()
                    .Where(x => x.ZIDENTIFIER == id)
                    .Where(x => x.ZKEY == relationKey)
                    .Select(x => x.ZCUSTOMOBJECT)
                    .Distinct()
                    .ToArrayAsync(); // only distinct
                // Second query: the owners of the requested type that are not tombstoned.
                // ids.Contains becomes an IN list, and the results are sorted by the target type's
                // config and returned as CruxObject.
                var result = (await dbContext.ZCUSTOMOBJECT.AsNoTracking()
                        .Where(x => x.ZISTOMBSTONED != 1)
                        .Where(x => x.ZTYPE == targetModel)
                        .Where(x => ids.Contains(x.ZIDENTIFIER))
                        .OrderResults(IsAlphabetical(config), config?.List.Sorting.IsAscending ?? true)
                        .ToArrayAsync()
                    )
                    .Select(x => new CxCustomObject(DbContextGenerator).Configure(config).Init(x))
                    .Select(x=>(CruxObject)x)
                    .ToArray();
                
                return result;
            }
        }

        /// <summary>
        /// Builds an unsaved object holding only its type and gives it a new id based on a source
        /// id taken from the sources provider. Nothing is written to the database until Save is
        /// called.
        /// </summary>
        public async Task<CxCustomObject> CreateEmpty(string type)
        {
            CustomObjectConfig config = this.GetConfig(type);
            var zcustomObject = new ZCUSTOMOBJECT()
            {
                ZTYPE = type
            };
            CxCustomObject uiCandidate = new CxCustomObject(DbContextGenerator).Configure(config).Init(zcustomObject);
            uiCandidate.CreateId(ServiceInteractions.SourcesProvider.SyriVexSource.Id);
            return uiCandidate;
        }

        /// <summary>
        /// Persistence is delegated to the object itself; afterwards a single modified-item event
        /// is raised. Create versus Edit is chosen from IsNew as it reads after Save has completed.
        /// </summary>
        public async Task Save(CxCustomObject amo, bool needsSync)
        {
            await amo.Save(needsSync);
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(new DataModifiedEvent.ModifiedItem()
            {
                Type = amo.GetAppMetadataType(),
                Modification = amo.IsNew? DataModifiedEvent.ModificationType.Create : DataModifiedEvent.ModificationType.Edit,
                Id = amo.Id
            }));
        }

        /// <summary>
        /// Exports every row flagged ZNEEDSYNC == 1, reading them without tracking. ToArray loads
        /// the rows first, so the per-row config lookup, PushToCrm with this repo's Source.Id and
        /// ToJson all run in memory. The rows stay flagged until UnMarkPending is called with their
        /// ids.
        /// </summary>
        public async Task<JObject[]> GetSyncPendingItems()
        {
            using (IContentDbContext dbContext = DbContextGenerator())
            {
                var items = dbContext.ZCUSTOMOBJECT.AsNoTracking()
                        .Where(x => x.ZNEEDSYNC == 1)
                        .ToArray()
                    .Select(x =>
                    {
                        CustomObjectConfig config = this.GetConfig(x.ZTYPE);
                        return new CxCustomObject(DbContextGenerator)
                            .Configure(config)
                            .Init(x)
                            .PushToCrm(Source.Id)
                            .ToJson();
                    })
                    .ToArray();
                return items;
            }
        }

        /// <summary>
        /// Loads the flagged rows with tracking and clears the flag only on those whose id is in
        /// ids; ids that are not flagged are ignored. All changes are committed by one SaveChanges.
        /// </summary>
        public async Task UnMarkPending(string[] ids)
        {
            using (IContentDbContext dbContext = DbContextGenerator())
            {
                var zcustomobjects = dbContext.ZCUSTOMOBJECT.Where(x => x.ZNEEDSYNC == 1).ToArray();
                foreach (var zcustomobject in zcustomobjects)
                {
                    if (ids.Contains(zcustomobject.ZIDENTIFIER))
                    {
                        zcustomobject.ZNEEDSYNC = 0;
                    }
                }
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Applies a batch of server records and returns false without writing anything if any
        /// incoming id is still pending locally, so unsent local edits are not replaced. Otherwise
        /// each record is created, edited, tombstoned or skipped; everything is committed in one
        /// SaveChanges and one event is raised, and the method returns true.
        /// </summary>
        public async Task<bool> MergeSyncItems(JObject[] jsonObjects)
        {
            var modifications = new List<DataModifiedEvent.ModifiedItem>();
            using (IContentDbContext dbContext = DbContextGenerator())
            {
                HashSet<string> pending = dbContext.ZCUSTOMOBJECT.AsNoTracking()
                    .Where(x => x.ZNEEDSYNC == 1)
                    .Select(x => x.ZIDENTIFIER)
                    .Distinct()
                    .ToHashSet();

                if (jsonObjects.Select(x => JUtils.JGetString("id", x)).Any(x => pending.Contains(x)))
                {
                    return false;
                }
                
                foreach (var jsonObject in jsonObjects)
                {
                    var id = JUtils.JGetString("id", jsonObject);
                    var data = jsonObject["data"] as JObject;
                    var metadata = jsonObject["metadata"] as JObject;
                    var type = JUtils.JGetString("type", metadata);
                    var config = GetConfig(type);
                    // Maps each configured field name to its slot index in the row's indexer. For
                    // example, FieldProperties ["name", "code"] gives name→0 and code→1, so an
                    // incoming "code" value is written through newZcustomObject[1]. If a name
                    // repeats, the later index wins.
                    Dictionary<string, int> fieldPrefixos = new Dictionary<string, int>();
                    
                    if (config.FieldProperties != null)
                    {
                        for (int i = 0; i < config.FieldProperties.Length; i++)
                        {
                            fieldPrefixos[config.FieldProperties[i]] = i;
                        }
                    }
                    
                    ZCUSTOMOBJECT zcustomObject = dbContext.ZCUSTOMOBJECT.FirstOrDefault(x=>x.ZIDENTIFIER == id);
                    
                    // An incoming record still marked Pending is skipped when a local row already
                    // exists, and no event is added for it.
                    if (("Pending" == metadata["sync_status"]?.ToString() && zcustomObject != null))
                    {
                        continue;
                    }

                    // A record is a deletion when feed_tombstone equals its own id. An existing
                    // row is only flagged tombstoned, and its child rows remain. An unknown id
                    // adds no row but still reports a Delete, carrying the CRM id as NewId.
                    if (metadata["feed_tombstone"]?.ToString() == id)
                    {
                        if (zcustomObject != null)
                        {
                            zcustomObject.ZISTOMBSTONED = 1;
                        }
                        var crmId = metadata[Shared.Constants.SharedConstants.META_CRM_ID]?.ToString();
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id, NewId = crmId,       
                            Type = type, Modification =  DataModifiedEvent.ModificationType.Delete,
                            SyncStatus = JUtils.JGetString("sync_status", metadata) ?? "Success"
                        });
                        continue;
                    }

                    // The tracked existing row is updated in place; otherwise a new entity is
                    // filled in and added below.
                    ZCUSTOMOBJECT newZcustomObject = zcustomObject ?? new ZCUSTOMOBJECT();
                    newZcustomObject.ZIDENTIFIER = id;
                    newZcustomObject.ZREMOTEID = JUtils.JGetString("remote_id", jsonObject);
                    // A missing version or source_id is stored as 0.
                    newZcustomObject.ZVERSION = JUtils.JGetInt("version", jsonObject) ?? 0;
                    newZcustomObject.ZSOURCE = JUtils.JGetInt("source_id", jsonObject) ?? 0;
                    newZcustomObject.ZTYPE = type;
                    newZcustomObject.ZDIVISION = JUtils.JGetString("Division__s", data);
                    newZcustomObject.ZRECORDTYPEID = JUtils.JGetString("RecordTypeId", data);
                    // Sort keys follow the config. With alphabetical sorting on a field whose
                    // value is "apple", the value becomes "APPLE", the section is "A" and
                    // ZSORTSTRING is "AAPPLE". An empty or missing value gives the section "-",
                    // and no sort field gives "_" for both keys. Other section types store the
                    // field as ZSORTNUMBER, or null.
                    newZcustomObject.ZISINLIST = 1;
                    var sortProps = config.List.Sorting;
                    if (sortProps.SectionType == "alphabetical")
                    {
                        if (string.IsNullOrEmpty(sortProps.Field))
                        {
                            newZcustomObject.ZSECTIONNAME = newZcustomObject.ZSORTSTRING = "_";
                        }
                        else
                        {
                            var value = JUtils.JGetString(sortProps.Field, data)?.ToUpperInvariant();
                            string sectionString = value?.Length > 0 ? value[0].ToString() : "";
                            newZcustomObject.ZSORTSTRING = sectionString + value;
                            newZcustomObject.ZSECTIONNAME = string.IsNullOrEmpty(sectionString)? "-" : sectionString;
                        }
                    }
                    else
                    {
                        newZcustomObject.ZSORTNUMBER = string.IsNullOrEmpty(sortProps.Field)?  default(decimal?) : JUtils.JGetDecimal(sortProps.Field, data);
                    }
                    
                    newZcustomObject.ZSYNCSTATUS = JUtils.JGetString("sync_status", metadata);
                    newZcustomObject.ZSYNCERRORCODE = JUtils.JGetString("sync_error_code", metadata);
                    newZcustomObject.ZSYNCERRORMESSAGE = JUtils.JGetString("sync_error_message", metadata);
                    newZcustomObject.ZSYNCERRORFIELDS = metadata["sync_error_fields"]?.ToString();
                    // Data that arrives from the server is stored as already synced.
                    newZcustomObject.ZNEEDSYNC = 0;
                    // A new row is added and reported as Create. For an existing row, all of its
                    // field, relationship and address rows are removed, so the loops below rebuild
                    // them from the incoming data. Indexed property slots are only overwritten for
                    // keys present in data.
                    if (zcustomObject == null)
                    {
                        dbContext.ZCUSTOMOBJECT.Add(newZcustomObject);
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id, Type = type,
                            Modification =  DataModifiedEvent.ModificationType.Create,
                            SyncStatus = newZcustomObject.ZSYNCSTATUS ?? "Success"
                        });
                    }
                    else
                    {
                        dbContext.ZCUSTOMOBJECTFIELD.RemoveRange(dbContext.ZCUSTOMOBJECTFIELD.Where(x => x.ZCUSTOMOBJECT == id));
                        dbContext.ZCUSTOMOBJECTRELATIONSHIP.RemoveRange(dbContext.ZCUSTOMOBJECTRELATIONSHIP.Where(x => x.ZCUSTOMOBJECT == id));
                        dbContext.ZADDRESS.RemoveRange(dbContext.ZADDRESS.Where(x => x.ZCUSTOMOBJECT == id));
                        modifications.Add(new DataModifiedEvent.ModifiedItem()
                        {
                            Id = id, Type = type,
                            Modification =  DataModifiedEvent.ModificationType.Edit,
                            SyncStatus = newZcustomObject.ZSYNCSTATUS ?? "Success"
                        });
                    }

                    // Collects the data keys that feed addresses, so the generic field loop below
                    // can skip them; an empty set is used when the config has no Addresses.
                    var addressMappings = config.Addresses?
                        .SelectMany(address => address.Fields.Select(x => x.Value))
                        .Distinct().ToHashSet();
                    if (addressMappings == null)
                    {
                        addressMappings = new HashSet<string>();
                    }
                    HashSet<string> addressKeys = addressMappings;
                    // The component starts from an empty dictionary, so addresses are built only
                    // from this record. latitude and longitude are read as doubles and every other
                    // address key as a string; each resulting address becomes one ZADDRESS row.
                    CustomAddressComponent customAddressComponent = new CustomAddressComponent(() => new Dictionary<string, AmoAddress>(), config);
                    if (addressKeys.Any())
                    {
                        foreach (var addressDef in config.Addresses)
                        {
                            foreach (var field in addressDef.Fields)
                            {
                                switch (field.Key)
                                {
                                    case "latitude":
                                    case "longitude":
                                        customAddressComponent.SetValue(field.Value, JUtils.JGetDouble(field.Value, data), "double");
                                        break;
                                    default:
                                        customAddressComponent.SetValue(field.Value, JUtils.JGetString(field.Value, data), "string");
                                        break;
                                }
                            }
                        }

                        dbContext.ZADDRESS.AddRange(customAddressComponent.Addresses.Select(x => new ZADDRESS()
                        {
                            ZCUSTOMOBJECT = id, ZKEY = x.Key,ZSTREET1 = x.Street,ZCITY = x.City,
                            ZSTATE = x.State,ZPOSTALCODE = x.PostalCode,ZCOUNTRY = x.Country,
                            ZLATITUDE = x.Latitude, ZLONGITUDE = x.Longitude
                        }));
                    }
                    
                    
                    
                    // Main keys and address keys are skipped here. Keys carrying the relationship
                    // suffix become relationship rows keyed by the name without that suffix, and
                    // only when both Identifier and Type are non-empty; otherwise the value is
                    // dropped.
                    foreach (var prop in data)
                    {
                        var key = prop.Key;
                        if (CxCustomObject.MainKeys.Contains(key) || addressKeys.Contains(key))
                        {
                            continue;
                        }
                        var tokenValue = prop.Value;
                        if (key.EndsWith("_velririx"))
                        {
                            var relationshipData = tokenValue.ToObject<AmoReference>();
                            if (relationshipData != null && !string.IsNullOrEmpty(relationshipData.Identifier) && !string.IsNullOrEmpty(relationshipData.Type))
                            {
                                dbContext.ZCUSTOMOBJECTRELATIONSHIP.Add(new ZCUSTOMOBJECTRELATIONSHIP()
                                {
                                    ZIDENTIFIER = relationshipData.Identifier,
                                    ZTYPE = relationshipData.Type,
                                    ZCUSTOMOBJECT = id,
                                    ZKEY = key.RemoveSuffix("_velririx")
                                });
                            }
                            continue;
                        }
                        // Values are encoded as text: strings pass through EnQuote, booleans
                        // become "true" or "false", and other tokens use their JSON ToString, so
                        // 3.5 is stored as "3.5".
                        string value = null;
                        switch (tokenValue.Type)
                        {
                            case JTokenType.String:
                                value = tokenValue.ToString().EnQuote();
                                break;
                            case JTokenType.Boolean:
                                value = tokenValue.ToString().ToLower();
                                break;
                            default:
                                value = tokenValue.ToString();
                                break;
                        }

                        int queryIndex;
                        // Fields listed in FieldProperties go into the row's indexed slot; any
                        // other key becomes a ZCUSTOMOBJECTFIELD row.
                        if (fieldPrefixos.TryGetValue(key, out queryIndex))
                        {
                            newZcustomObject[queryIndex] = value;
                        }
                        else
                        {
                            dbContext.ZCUSTOMOBJECTFIELD.Add(new ZCUSTOMOBJECTFIELD()
                            {
                                ZCUSTOMOBJECT = id, ZKEY = key, ZVALUE = value
                            });
                        }
                        
                    }

                    // The three source-id lists from metadata are stored as extra field rows with
                    // "_meta::" keys, and only when they are non-blank.
                    var pushedToSourceIds = metadata["push_to_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(pushedToSourceIds))
                    {
                        dbContext.ZCUSTOMOBJECTFIELD.Add(new ZCUSTOMOBJECTFIELD()
                        {
                            ZCUSTOMOBJECT = id,
                            ZKEY = "_meta::push_to_source_ids", ZVALUE = pushedToSourceIds
                        });
                    }
                    
                    var pushedSourceIds = metadata["pushed_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(pushedSourceIds))
                    {
                        dbContext.ZCUSTOMOBJECTFIELD.Add(new ZCUSTOMOBJECTFIELD()
                        {
                            ZCUSTOMOBJECT = id,
                            ZKEY = "_meta::pushed_source_ids", ZVALUE = pushedSourceIds
                        });
                    }
                    
                    var unpushedSourceIds = metadata["unpush_from_source_ids"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(unpushedSourceIds))
                    {
                        dbContext.ZCUSTOMOBJECTFIELD.Add(new ZCUSTOMOBJECTFIELD()
                        {
                            ZCUSTOMOBJECT = id,
                            ZKEY = "_meta::unpush_from_source_ids", ZVALUE = unpushedSourceIds
                        });
                    }
                    
                }
                // One commit covers every record in the batch: additions, updates, tombstones and
                // all removed and added child rows.
                await dbContext.SaveChangesAsync();
            }

            // The event is raised after the commit and carries one item per created, edited or
            // tombstoned record; skipped pending records are not included.
            ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(modifications.ToArray()));
            return true;
        }
    }

    
}
