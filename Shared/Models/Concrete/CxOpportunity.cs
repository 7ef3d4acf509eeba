/*
 * Represents a sales opportunity stored in the ZOPPORTUNITY table and its field, relationship and
 * role child tables, built on CruxObject's component model. An instance is filled by one of the
 * Init overloads, from either a list row or a full row. Extra fields, relations and contact roles
 * are then loaded lazily from the database on first use, keyed by Id. Edits pass through
 * UpdateAssociations, which keeps stage-derived values and expected revenue consistent. Save
 * writes the main row and replaces every child row in a single SaveChangesAsync call, and ToJson
 * merges the data of all components into the metadata and data sections.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Abstract.Components;
using NorvoRo;

namespace Shared.Models.Concrete
{
    public class CxOpportunity : CruxObject
    {
        /// <summary>
        /// Keys rewritten when the stage changes; the set is passed to OnAssociationsUpdated so
        /// listeners know which values were replaced.
        /// </summary>
        protected static readonly HashSet<string> StageAssociations = new HashSet<string>
        {
            SharedConstants.FIELD_FORECAST_CATEGORY_NAME,
            "IsWon",
            "IsClosed",
            "Probability"
        };

        /// <summary>
        /// Keys that LoadFields excludes when reading stored extra fields, so these rows never
        /// reach FieldsComponent or the ToJson output.
        /// </summary>
        public static string[] IgnoredFields =
        {
            "contact_roles", "db_company_id", "db_source_id"
        };

        /// <summary>
        /// Keys handed to MainComponent; Save reads Amount, ExpectedRevenue, Probability and
        /// TotalOpportunityQuantity directly from that component.
        /// </summary>
        public static ImmutableHashSet<string> MainKeys = new[]
        {
            "Name", "IsClosed", "IsWon", "CloseDate", "Amount", "ExpectedRevenue", "Probability",
            "TotalOpportunityQuantity", SharedConstants.FIELD_FORECAST_CATEGORY_NAME, "LeadSource", "NextStep",
            "Description", SharedConstants.FIELD_STAGE_NAME, "Type", "Division__s"
        }.ToImmutableHashSet();
        
        private const int MaxSupportedLists = 15;

        /// <summary>
        /// List membership flags, where 1 means the record is a member. Both Init overloads fill
        /// only slots 0 to 9, so slots 10 to 14 stay 0.
        /// </summary>
        private readonly int[] _listIndex = new int[MaxSupportedLists];

        /// <summary>
        /// Replaced by the ContactRoles setter; until then, the first access reads the role rows
        /// for the current Id.
        /// </summary>
        private Lazy<CxOpportunityRole[]> _roles;
        /// <summary>
        /// Stage picklist taken from the record type layout; it stays null until SetupAssociations
        /// finds the stage field, and while null, stage lookups are skipped.
        /// </summary>
        private List<PicklistItem> _stages;

        /// <summary>
        /// Components are registered lazily, so LoadFields and LoadRelations run on first access
        /// and query by Id; Init must set Id before then, or they read rows for a different key.
        /// </summary>
        public CxOpportunity(Func<IContentDbContext> contextGenerator) : base(contextGenerator)
        {
            Components.Add<MainComponent>(new Lazy<ICruxComponent>(() => new MainComponent(MainKeys)));
            Components.Add<RelationsComponent>(new Lazy<ICruxComponent>(() => new RelationsComponent(LoadRelations)));
            Components.Add<FieldsComponent>(new Lazy<ICruxComponent>(() => new FieldsComponent(LoadFields)));
            _roles = new Lazy<CxOpportunityRole[]>(LoadRoles);
        }

        /// <summary>
        /// True only when the flag is exactly 1, and an index outside 0 to 14 throws
        /// IndexOutOfRangeException. Example: a row with ZISINLIST3 = 1 makes InList(2) true.
        /// </summary>
        public bool InList(int list)
        {
            return _listIndex[list] == 1;
        }

        /// <summary>
        /// A missing value reads as not closed.
        /// </summary>
        public bool IsClosed => (bool?) GetValue("IsClosed", "boolean") ?? false;

        public double? Probability => (double?) GetValue("Probability", "double");

        public string Stage => GetValue(SharedConstants.FIELD_STAGE_NAME, "string")?.ToString();

        public decimal? Amount => (decimal?) GetValue("Amount", "currency");

        public DateTime? CloseDate => (DateTime?) GetValue("CloseDate", "date");

        public AmoReference Owner => (AmoReference) GetValue(SharedConstants.FIELD_OWNERID, "reference");
        public AmoReference Account => (AmoReference) GetValue(SharedConstants.FIELD_ACCOUNTID, "reference");

        public CxOpportunityRole[] ContactRoles
        {
            get => _roles.Value;
            // Setting replaces the lazy loader, so the given array is used as is and roles are not
            // read from the database.
            set => _roles = new Lazy<CxOpportunityRole[]>(() => value);
        }

        /// <summary>
        /// Fills the main values from a list row; unlike the full-row overload, it leaves Version,
        /// Source and the sync state untouched.
        /// </summary>
        public CxOpportunity
            Init(ZOPPORTUNITYLIST list) //так как сущность может быть как в списке, так и вне его, здесь значения While-list в int
        {
            Id = list.ZIDENTIFIER;
            Division = list.ZDIVISION;

            SetValue("Name", list.ZNAME, "string");
            SetValue("IsClosed", list.ZISCLOSED, "int");
            SetValue("IsWon", list.ZISWON, "int");
            SetValue("Amount", list.ZAMOUNT, "currency");
            SetValue("ExpectedRevenue", list.ZEXPECTEDREVENUE, "currency");
            SetValue("Probability", list.ZPROBABILITY, "double");
            SetValue("TotalOpportunityQuantity", list.ZQUANTITY, "double");
            SetValue(SharedConstants.FIELD_FORECAST_CATEGORY_NAME, list.ZFORECASTCATEGORY, "string");
            SetValue("LeadSource", list.ZLEADSOURCE, "string");
            SetValue("NextStep", list.ZNEXTSTEP, "string");
            SetValue("Description", list.ZOPPORTUNITYDESCRIPTION, "string");
            SetValue(SharedConstants.FIELD_STAGE_NAME, list.ZSTAGENAME, "string");
            SetValue("Type", list.ZTYPE, "string");

            // The offset added here is subtracted again in Save, so a stored value round-trips
            // unchanged; a null column leaves CloseDate unset.
            if (list.ZCLOSEDATE.HasValue) SetValue("CloseDate", list.ZCLOSEDATE.Value + 978307200, "int");

            // A null flag counts as not in the list.
            _listIndex[0] = list.ZISINLIST1 ?? 0;
            _listIndex[1] = list.ZISINLIST2 ?? 0;
            _listIndex[2] = list.ZISINLIST3 ?? 0;
            _listIndex[3] = list.ZISINLIST4 ?? 0;
            _listIndex[4] = list.ZISINLIST5 ?? 0;
            _listIndex[5] = list.ZISINLIST6 ?? 0;
            _listIndex[6] = list.ZISINLIST7 ?? 0;
            _listIndex[7] = list.ZISINLIST8 ?? 0;
            _listIndex[8] = list.ZISINLIST9 ?? 0;
            _listIndex[9] = list.ZISINLIST10 ?? 0;

            return this;
        }

        /// <summary>
        /// Full-row load that also restores Version, Source and the sync error details; Clone uses
        /// this overload.
        /// </summary>
        public CxOpportunity Init(ZOPPORTUNITY list)
        {
            Id = list.ZIDENTIFIER;
            Division = list.ZDIVISION;
            Version = list.ZVERSION ?? 0;
            Source = list.ZSOURCE ?? 0;

            SetValue("Name", list.ZNAME, "string");
            SetValue("IsClosed", list.ZISCLOSED, "int");
            SetValue("IsWon", list.ZISWON, "int");
            SetValue("Amount", list.ZAMOUNT, "currency");
            SetValue("ExpectedRevenue", list.ZEXPECTEDREVENUE, "currency");
            SetValue("Probability", list.ZPROBABILITY, "double");
            SetValue("TotalOpportunityQuantity", list.ZQUANTITY, "double");
            SetValue(SharedConstants.FIELD_FORECAST_CATEGORY_NAME, list.ZFORECASTCATEGORY, "string");
            SetValue("LeadSource", list.ZLEADSOURCE, "string");
            SetValue("NextStep", list.ZNEXTSTEP, "string");
            SetValue("Description", list.ZOPPORTUNITYDESCRIPTION, "string");
            SetValue(SharedConstants.FIELD_STAGE_NAME, list.ZSTAGENAME, "string");
            SetValue("Type", list.ZTYPE, "string");

            if (list.ZCLOSEDATE.HasValue) SetValue("CloseDate", list.ZCLOSEDATE.Value + 978307200, "int");

            _listIndex[0] = list.ZISINLIST1 ?? 0;
            _listIndex[1] = list.ZISINLIST2 ?? 0;
            _listIndex[2] = list.ZISINLIST3 ?? 0;
            _listIndex[3] = list.ZISINLIST4 ?? 0;
            _listIndex[4] = list.ZISINLIST5 ?? 0;
            _listIndex[5] = list.ZISINLIST6 ?? 0;
            _listIndex[6] = list.ZISINLIST7 ?? 0;
            _listIndex[7] = list.ZISINLIST8 ?? 0;
            _listIndex[8] = list.ZISINLIST9 ?? 0;
            _listIndex[9] = list.ZISINLIST10 ?? 0;

            // ZNEEDSYNC counts only when it is exactly 1, and in that case the stored status text
            // is replaced by Pending.
            NeedsSync = list.ZNEEDSYNC == 1;
            SyncStatus = NeedsSync ? "Pending" : list.ZSYNCSTATUS;
            SyncErrorCode = list.ZSYNCERRORCODE;
            SyncErrorFields = ParseSyncErrorFields(list.ZSYNCERRORFIELDS);
            SyncErrorMessage = list.ZSYNCERRORMESSAGE;

            return this;
        }

        /// <summary>
        /// Reads the persisted row into a new instance, so unsaved edits on this object are not
        /// carried over; returns null when no row has this Id.
        /// </summary>
        public override async Task<CruxObject> Clone()
        {
            using var dbContext = ContextGenerator();
            var sale = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == Id);
            return sale == null ? null : new CxOpportunity(ContextGenerator).Init(sale);
        }

        public override void SetupAssociations(RecordType recordType)
        {
            base.SetupAssociations(recordType);

            // Only the stage field's picklist is kept; without it, UpdateAssociations skips stage
            // handling.
            if (recordType.Layout.TryGetValue(SharedConstants.FIELD_STAGE_NAME, out var stage))
            {
                _stages = stage.PicklistValues;
            }
        }

        public override void UpdateAssociations(string key, object value, string dataType)
        {
            // Runs after a value changes; only the stage, Probability and Amount keys trigger
            // follow-up updates, and all other keys are ignored.
            switch (key)
            {
                case var _ when key == SharedConstants.FIELD_STAGE_NAME:
                    if (_stages == null) return;

                    // Matches the new value against the picklist values by exact string; an
                    // unknown stage changes nothing and raises no event.
                    var item = _stages.FirstOrDefault(x => x.Value == value?.ToString());
                    if (item != null)
                    {
                        SetString(SharedConstants.FIELD_FORECAST_CATEGORY_NAME,
                            item.ForecastCategoryName); // соответствие типов в справочниках
                        // The stage defaults overwrite any win, close or probability values that
                        // were set by hand.
                        SetValue("IsWon", item.IsWon, "boolean");
                        SetValue("IsClosed", item.IsClosed, "boolean");
                        SetValue("Probability", item.DefaultProbability, "double");

                        OnAssociationsUpdated.Invoke(StageAssociations);
                    }

                    break;

                // ExpectedRevenue is Amount times Probability as a percent. Example: Amount 2000
                // and Probability 25 give 2000 * 0.25 = 500; a null Amount yields null, and a null
                // Probability counts as 0.
                case "Probability":
                    SetValue("ExpectedRevenue", Amount * (decimal) ((Probability ?? 0) / 100), "currency");
                    break;

                // Same formula as for Probability, so a change to either input refreshes the
                // result.
                case "Amount":
                    SetValue("ExpectedRevenue", Amount * (decimal) ((Probability ?? 0) / 100), "currency");
                    break;
            }
        }

        public override string Display => GetValue("Name", "string")?.ToString();

        public override string GetAppMetadataType()
        {
            return "Opportunity";
        }

        /// <summary>
        /// Upserts the main row by Id, then deletes and recreates every field, relation and role
        /// row, all committed by one SaveChangesAsync.
        /// </summary>
        public override async Task Save(bool needsSync)
        {
            using var dbContext = ContextGenerator();
            var main = GetComponent<MainComponent>();
            
            var existing = dbContext.ZOPPORTUNITY.FirstOrDefault(x => x.ZIDENTIFIER == Id);
            var entry = existing ?? new ZOPPORTUNITY();

            entry.ZIDENTIFIER = Id;
            entry.ZDIVISION = Division;
            entry.ZVERSION = Version;
            entry.ZSOURCE = Source;

            entry.ZNAME = GetString("Name");
            // A missing flag is written as 0; a non-numeric string makes int.Parse throw.
            entry.ZISCLOSED = int.Parse(GetString("IsClosed") ?? "0");
            entry.ZISWON = int.Parse(GetString("IsWon") ?? "0");
            // When MainComponent reports no value, the column becomes null.
            entry.ZAMOUNT = main.GetValue("Amount", "currency", out var val) ? (decimal?) val : null;
            entry.ZEXPECTEDREVENUE = main.GetValue("ExpectedRevenue", "currency", out val) ? (decimal?) val : null;
            entry.ZPROBABILITY = main.GetValue("Probability", "double", out var vald) ? (double?) vald : null;
            entry.ZQUANTITY = main.GetValue("TotalOpportunityQuantity", "double", out vald) ? (double?) vald : null;
            entry.ZFORECASTCATEGORY = GetString(SharedConstants.FIELD_FORECAST_CATEGORY_NAME);
            entry.ZLEADSOURCE = GetString("LeadSource");
            entry.ZNEXTSTEP = GetString("NextStep");
            entry.ZOPPORTUNITYDESCRIPTION = GetString("Description");
            entry.ZSTAGENAME = GetString(SharedConstants.FIELD_STAGE_NAME);
            entry.ZTYPE = GetString("Type");
            // Reverses the offset applied in Init; a missing or non-numeric CloseDate stores null.
            entry.ZCLOSEDATE = long.TryParse(GetString("CloseDate"), out var dt)
                ? (long?) dt - 978307200
                : null;

            // Saving always clears the stored sync errors; without a sync request, the previous
            // status is kept and defaults to Success.
            entry.ZSYNCSTATUS = needsSync ? "Pending" : SyncStatus ?? "Success";
            entry.ZSYNCERRORCODE = null;
            entry.ZSYNCERRORMESSAGE = null;
            entry.ZSYNCERRORFIELDS = null;
            entry.ZNEEDSYNC = needsSync ? 1 : 0;

            if (existing == null)
            {
                dbContext.ZOPPORTUNITY.Add(entry);
            }
            else
            {
                // These deletions are only marked in this context; the lazy loaders use their own
                // contexts, so components read below still see the old rows.
                dbContext.ZOPPORTUNITYFIELD.RemoveRange(
                    dbContext.ZOPPORTUNITYFIELD.Where(x => x.ZOPPORTUNITY == Id));
                dbContext.ZOPPORTUNITYRELATIONSHIP.RemoveRange(
                    dbContext.ZOPPORTUNITYRELATIONSHIP.Where(x => x.ZOPPORTUNITY == Id));
                dbContext.ZOPPORTUNITYROLE.RemoveRange(
                    dbContext.ZOPPORTUNITYROLE.Where(x => x.ZOPPORTUNITY == Id));
            }

            // Each key-value pair of the fields component becomes one row.
            var jData = GetComponent<FieldsComponent>().JData;
            dbContext.ZOPPORTUNITYFIELD.AddRange(jData.Select(pair => new ZOPPORTUNITYFIELD
            {
                ZOPPORTUNITY = entry.ZIDENTIFIER,
                ZKEY = pair.Key,
                ZVALUE = pair.Value
            }));

            var relComponent = GetComponent<RelationsComponent>() as RelationsComponent;
            dbContext.ZOPPORTUNITYRELATIONSHIP.AddRange(relComponent.References.Select(x => new ZOPPORTUNITYRELATIONSHIP
            {
                ZOPPORTUNITY = entry.ZIDENTIFIER,
                ZKEY = x.Key,
                ZIDENTIFIER = x.Value.Identifier,
                ZTYPE = x.Value.Type
            }));

            // Reading ContactRoles may run LoadRoles before the commit; a null or empty set writes
            // no role rows, so the old ones stay deleted.
            var roles = ContactRoles;
            if (roles != null && roles.Any())
            {
                dbContext.ZOPPORTUNITYROLE.AddRange(roles.Select(x => new ZOPPORTUNITYROLE
                {
                    ZOPPORTUNITY = entry.ZIDENTIFIER,
                    ZCONTACT = x.ContactId,
                    ZDIVISION = x.Division,
                    ZISPRIMARY = x.IsPrimary ? 1 : 0,
                    ZROLE = x.Role
                }));
            }

            // The context is cast to DbContext to reach SaveChangesAsync, and nothing is written
            // until this call.
            await ((DbContext) (object) dbContext).SaveChangesAsync();
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            var meta = json["metadata"];
            var data = json["data"];

            // Pairs from all components are merged in component order, so a later component
            // overwrites an earlier one that has the same key.
            var list = new List<KeyValuePair<string, string>>();
            foreach (var item in Components.Items)
            {
                if (item.Value.JData != null)
                    list.AddRange(item.Value.JData);
            }

            foreach (var pair in list)
            {
                // Null or empty values are skipped, so they neither appear in the output nor clear
                // values set by base.ToJson.
                if (!string.IsNullOrEmpty(pair.Value))
                {
                    // Keys with the _meta:: prefix go into metadata without the prefix, and their
                    // values must be valid JSON text or JToken.Parse throws; all other values go
                    // to data through ToJsonField.
                    if (pair.Key.StartsWith("_meta::"))
                        meta[pair.Key.RemovePrefix("_meta::")] = JToken.Parse(pair.Value);
                    else
                        data[pair.Key] = ToJsonField(pair.Value);
                }
            }

            // contact roles
            if (ContactRoles?.Any() ?? false)
                meta["contact_roles"] = JArray.FromObject(ContactRoles);
            else
                meta["contact_roles"] = JArray.FromObject(new string[] { });
            
            // contact_roles is always written, as an empty array when there are no roles; records
            // awaiting sync are also marked Pending in metadata.
            if (NeedsSync) meta["salesforce_status"] = "Pending";

            return json;
        }

        /// <summary>
        /// Loads the stored extra fields for this Id without change tracking; a duplicate ZKEY for
        /// the same Id makes ToDictionary throw.
        /// </summary>
        private Dictionary<string, string> LoadFields()
        {
            GetComponent<MainComponent>().GetValue("Name", "string", out var debug);

            using var dbContext = ContextGenerator();
            return dbContext.ZOPPORTUNITYFIELD
                .AsNoTracking()
                .Where(x => x.ZOPPORTUNITY == Id)
                .Where(x => !IgnoredFields.Contains(x.ZKEY))
                .ToArray()
                .ToDictionary(x => x.ZKEY, x => x.ZVALUE);
        }

        /// <summary>
        /// Rebuilds relation references keyed by ZKEY; as with fields, duplicate keys throw.
        /// </summary>
        private Dictionary<string, AmoReference> LoadRelations()
        {
            GetComponent<MainComponent>().GetValue("Name", "string", out var debug);

            using var dbContext = ContextGenerator();
            return dbContext.ZOPPORTUNITYRELATIONSHIP
                .AsNoTracking()
                .Where(x => x.ZOPPORTUNITY == Id)
                .ToArray()
                .ToDictionary(x => x.ZKEY,
                    x => new AmoReference
                    {
                        Identifier = x.ZIDENTIFIER,
                        Type = x.ZTYPE
                    });
        }

        /// <summary>
        /// ZISPRIMARY counts as primary only when it is exactly 1.
        /// </summary>
        private CxOpportunityRole[] LoadRoles()
        {
            using var dbContext = ContextGenerator();
            return dbContext.ZOPPORTUNITYROLE
                .AsNoTracking()
                .Where(x => x.ZOPPORTUNITY == Id)
                .ToArray()
                .Select(x => new CxOpportunityRole
                {
                    ContactId = x.ZCONTACT, 
                    IsPrimary = x.ZISPRIMARY == 1, 
                    Role = x.ZROLE,
                    Division = x.ZDIVISION
                })
                .ToArray();
        }
    }
}
