/*
 * Represents a contact (person, company or lead) that is loaded from the contact tables, edited
 * through pluggable components, and written back. An instance is filled by one of the two Init
 * overloads. Its main fields live in a MainComponent, and relations, addresses, emails, phones and
 * extra fields each come from a lazily built component whose loader delegate reads its own child
 * table. Clone rebuilds a contact from the database and attaches any list rows merged under it,
 * which replaces the editable components with a MergedComponent. Save upserts the contact row,
 * replaces every child row from the components in a single SaveChangesAsync, and ToJson flattens
 * all component data into the base JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Models.Abstract;
using Shared.Models.Abstract.Components;
using Shared.Repos;
using NorvoRo;

namespace Shared.Models.Concrete
{
    public class CxContact : CruxObject
    {
        /// <summary>
        /// Key set passed to the MainComponent; ToImmutableHashSet keeps a single copy of any
        /// repeated entry.
        /// </summary>
        public static ImmutableHashSet<string> MainKeys = new[]
        {
            "Id",
            "FirstName", "LastName", "Name", "Title", "Company",
            "Company",
            "Division__s",
            "SortKey", "SectionName", "SmallPhotoUrl",
            "HasEmail", "HasAddress",
            "is_favorite", "is_hidden",
        }.ToImmutableHashSet();

        /// <summary>
        /// Each component is registered as a Lazy, so the component object, and the loader delegate
        /// given to it, is created only when its Value is first read. This defers the per-table
        /// database reads until a component is needed.
        /// </summary>
        public CxContact(Func<IContentDbContext> contextGenerator) : base(contextGenerator)
        {
            // main
            Components.Add<MainComponent>(new Lazy<ICruxComponent>(() => new MainComponent(MainKeys)));

            // relations
            Components.Add<RelationsComponent>(new Lazy<ICruxComponent>(() => new RelationsComponent(LoadRelations)));

            // address
            Components.Add<AddressComponent>(new Lazy<ICruxComponent>(() => new AddressComponent(LoadAddress)));

            // email
            Components.Add<EmailComponent>(new Lazy<ICruxComponent>(() => new EmailComponent(LoadEmails)));

            // phone
            Components.Add<PhonesComponent>(new Lazy<ICruxComponent>(() => new PhonesComponent(LoadPhones)));

            // fields
            Components.Add<FieldsComponent>(new Lazy<ICruxComponent>(() => new FieldsComponent(LoadFields)));
        }

        #region  properties

        /// <summary>
        /// Becomes true only in AttachOriginalContacts, when at least one original is attached.
        /// </summary>
        public bool IsMerged { get; set; }

        public CxContact[] OriginalContacts { get; set; }

        public bool IsFavorite { get; set; }

        public bool IsCompany { get; set; }

        public bool IsLead { get; set; }

        public bool IsPerson { get; set; }

        /// <summary>
        /// Section name used for display
        /// For Person
        /// First letter of last name and
        /// for Company
        /// First letter of company name
        /// </summary>
        public string Section
        {
            get { return GetString("SectionName"); }
            set { SetString("SectionName", value); }
        }

        /// <summary>
        /// Key used for sorting query results
        /// For Person
        /// Section + Last name + " " + First name (upper case)
        /// for Company
        /// Section + Company (upper case)
        /// </summary>
        public string SortKey
        {
            get { return GetString("SortKey"); }
            set { SetString("SortKey", value); }
        }

        public string Name
        {
            get { return GetString("Name"); }
            set { SetString("Name", value); }
        }

        public string FirstName
        {
            get { return GetString("FirstName"); }
            set { SetString("FirstName", value); }
        }

        public string LastName
        {
            get { return GetString("LastName"); }
            set { SetString("LastName", value); }
        }

        public string JobTitle
        {
            // Stored under the "Title" key, not "JobTitle".
            get { return GetString("Title"); }
            set { SetString("Title", value); }
        }

        public string ContactType { get; set; }

        #endregion

        public string MergedParent { get; set; }

        #region Mapping

        /// <summary>
        /// Maps a list-view row. Unlike the ZCONTACT overload it sets no RemoteId, Version, photo,
        /// email/address flags or sync state. A null ZSOURCE becomes 0, and the contact is a
        /// favorite only when ZISFAVORITE is exactly 1.
        /// </summary>
        public CxContact Init(ZCONTACTLIST list)
        {
            Id = list.ZRECORDID;
            Division = list.ZDIVISION;
            Source = list.ZSOURCE ?? 0;
            IsFavorite = list.ZISFAVORITE == 1;
            ContactType = list.ZTYPE;

            // strongly typed
            Section = list.ZSECTIONNAME;
            SortKey = list.ZSORTKEY;
            Name = list.ZNAME;

            // subtype specific properties
            switch (list.ZTYPE)
            {
                case "Person":
                    IsPerson = true;
                    FirstName = list.ZFIRSTNAME;
                    LastName = list.ZLASTNAME;
                    JobTitle = list.ZJOBTITLE;
                    break;
                case "Company":
                    IsCompany = true;
                    break;
                case "Lead":
                    IsLead = true;
                    FirstName = list.ZFIRSTNAME;
                    LastName = list.ZLASTNAME;
                    JobTitle = list.ZJOBTITLE;
                    // also add it to associations
                    SetValue("Company", list.ZCOMPANYNAME, "string");
                    break;
            }

            return this;
        }

        // explicit mapper for [CruxContact]
        public CxContact Init(ZCONTACT list)
        {
            Id = list.ZRECORDID;
            Division = list.ZDIVISION;
            RemoteId = list.ZREMOTEID;
            Version = list.ZVERSION ?? 0;
            Source = list.ZSOURCE ?? 0;
            IsFavorite = list.ZISFAVORITE == 1;
            ContactType = list.ZTYPE;

            // strongly typed
            Name = list.ZNAME;
            Section = list.ZSECTIONNAME;
            SortKey = list.ZSORTKEY;
            MergedParent = list.ZMERGEDCONTACT;

            SetValue("SmallPhotoUrl", list.ZPHOTOURL, "url");
            SetValue("HasEmail", list.ZHASEMAIL == 1, "boolean");
            SetValue("HasAddress", list.ZHASADDRESS == 1, "boolean");

            NeedsSync = (list.ZNEEDSYNC ?? 0) == 1;
            // A pending sync overrides whatever status is stored. For example, ZNEEDSYNC = 1 with
            // ZSYNCSTATUS "Error" yields SyncStatus "Pending".
            SyncStatus = NeedsSync ? "Pending" : list.ZSYNCSTATUS;
            SyncErrorCode = list.ZSYNCERRORCODE;
            SyncErrorFields = ParseSyncErrorFields(list.ZSYNCERRORFIELDS);
            SyncErrorMessage = list.ZSYNCERRORMESSAGE;

            // subtype specific properties
            switch (list.ZTYPE)
            {
                case "Person":
                    IsPerson = true;
                    FirstName = list.ZFIRSTNAME;
                    LastName = list.ZLASTNAME;
                    JobTitle = list.ZJOBTITLE;
                    break;
                case "Company":
                    IsCompany = true;
                    break;
                case "Lead":
                    IsLead = true;
                    FirstName = list.ZFIRSTNAME;
                    LastName = list.ZLASTNAME;
                    JobTitle = list.ZJOBTITLE;
                    // also add it to associations
                    SetValue("Company", list.ZCOMPANYNAME, "string");
                    break;
            }

            return this;
        }

        #endregion

        /// <summary>
        /// Rebuilds the contact from the database rather than copying in-memory state, so unsaved
        /// edits are not carried over. Returns null when no ZCONTACT row has this Id.
        /// </summary>
        public override async Task<CruxObject> Clone()
        {
            using (var dbContext = ContextGenerator())
            {
                var root = dbContext.ZCONTACT
                        .FirstOrDefault(x => x.ZRECORDID == Id);

                if (root == null) return null;

                // The first ToArray materializes the matching list rows, so the ordering that
                // looks up SourcePriority runs in memory. A null source, or one missing from the
                // dictionary, sorts at priority 100. For example, a source mapped to 1 comes
                // before an unknown one, and ties keep query order because OrderBy is stable.
                var originals = dbContext
                    .CreateListQuery(division: root.ZDIVISION, type: null)
                    .Where(x => x.ZMERGEDCONTACT == root.ZRECORDID)
                    .ToArray()
                    .OrderBy(x => x.ZSOURCE != null ? CxContactRepo.SourcePriority.TryGetValue(x.ZSOURCE.Value, out var priority) ? priority : 100 : 100)
                    .ToArray();                

                var addCompilation = new CxContact(ContextGenerator).Init(root);
                // When no list rows point at the root, the copy keeps its normal lazily loaded
                // components.
                if (originals != null && originals.Any())
                {
                    addCompilation.AttachOriginalContacts(originals.Select(x =>
                    new CxContact(ContextGenerator).Init(x)).ToArray());
                }

                return addCompilation;
            }
        }

        /// <summary>
        /// Stores the originals even when the array is null or empty. In that case it returns
        /// early, leaving IsMerged false and the components unchanged.
        /// </summary>
        public void AttachOriginalContacts(CxContact[] originals)
        {
            OriginalContacts = originals;
            if (OriginalContacts == null || !OriginalContacts.Any()) return;
            
            IsMerged = true;
            // The main component is fetched before Clear so its already loaded values survive. It
            // is then re-added by wrapping the same instance.
            var main = GetComponent<MainComponent>();

            // remove all components; MainComponent is already initialized
            Components.Clear();

            // re-add
            Components.Add<MainComponent>(new Lazy<ICruxComponent>(() => main));

            // After this point only MainComponent and MergedComponent are registered. The
            // relations, address, email, phone and fields components are dropped.
            Components.Add<MergedComponent>(new Lazy<ICruxComponent>(() =>
                new MergedComponent(OriginalContacts.Select(x => (CruxObject)x).ToArray())));

            // Any original in "Error" decides the merged sync state, and the first such original
            // in array order supplies the error code, message and fields.
            var error = OriginalContacts.FirstOrDefault(x => "Error" == x.SyncStatus);
            if (error != null)
            {
                SyncStatus = "Error";
                SyncErrorCode = error.SyncErrorCode;
                SyncErrorMessage = error.SyncErrorMessage;
                SyncErrorFields = error.SyncErrorFields;
            }
            else
            {
                // Without an error, the alphabetically first non-empty status wins. For example,
                // {"Synced", "Pending", null} gives "Pending", and all-empty statuses give null.
                SyncStatus = OriginalContacts
                    .Select(x => x.SyncStatus)
                    .Where(x => !string.IsNullOrEmpty(x))
                    .Distinct()
                    .OrderBy(x => x)
                    .FirstOrDefault();
            }

            // The merged contact is a favorite if any one original is.
            IsFavorite = OriginalContacts.Any(x => x.IsFavorite);
        }

        /// <summary>
        /// Keeps Section, SortKey and Name consistent with the name fields that were changed. Other
        /// keys are ignored.
        /// </summary>
        public override void UpdateAssociations(string key, object value, string dataType)
        {
            switch (key)
            {
                case "Name":
                    // Only companies derive their section from Name. For example, "acme" gives
                    // Section "A" and SortKey "AACME", while an empty or null name gives section
                    // "-".
                    if (IsCompany)
                    {
                        var companyName = value?.ToString();
                        var section = companyName?.Length >= 1 ? companyName[0].ToString().ToUpperInvariant() : "-";
                        Section = section;
                        SortKey = (section + companyName).ToUpperInvariant();

                        break;
                    }

                    break;
                case "FirstName":
                case "LastName":
                    // For non-companies, both names are read through the properties rather than
                    // from value. The section comes from the last name's initial, else the first
                    // name's, else "-". For example, FirstName "Ann" and LastName "lee" give Name
                    // "Ann lee", Section "L" and SortKey "LLEE ANN".
                    if (!IsCompany)
                    {
                        var firstName = FirstName;
                        var lastName = LastName;
                        Name = $"{firstName} {lastName}".Trim();
                        var section = (!string.IsNullOrEmpty(lastName) ? lastName : !string.IsNullOrEmpty(firstName) ? firstName : "-")[0].ToString().ToUpperInvariant();
                        Section = section;
                        SortKey = (section + lastName + " " + firstName).ToUpperInvariant();
                    }

                    break;
            }
        }

        public override string Display
        {
            get
            {
                // Falls back to the trimmed first and last names only when Name is empty. A
                // contact with neither gives an empty string.
                var name = GetValue("Name", "string")?.ToString();
                if (!string.IsNullOrEmpty(name)) return name;

                string firstName = GetValue("FirstName", "string")?.ToString();
                string lastName = GetValue("LastName", "string")?.ToString();
                return $"{firstName?.Trim()} {lastName?.Trim()}".Trim();
            }
        }

        /// Ugly but object spec and production metadata are not aligned with regard to naming patterns
        public override string GetAppMetadataType()
        {
            // A null or unrecognized ContactType is treated as "Contact".
            switch (ContactType)
            {
                case "Person":
                    return "Contact";

                case "Lead":
                    return "Lead";

                case "Company":
                    return "Account";

                default:
                    return "Contact";
            }
        }

        /// <summary>
        /// Inverts GetAppMetadataType. Through the two mappings, "Person" maps to "Contact" and
        /// back to "Person", and "Company" maps to "Account" and back to "Company". Because an
        /// unknown ContactType becomes "Contact", it is saved with ZTYPE "Person".
        /// </summary>
        public override string GetSyncMetadataType()
        {
            var appMetadataType = GetAppMetadataType();
            switch (appMetadataType)
            {
                case "Account":
                    return "Company";

                case "Contact":
                    return "Person";

                case "Lead":
                    return "Lead";

                case null:
                    throw new InvalidOperationException("Invalid AppMetadataType");

                default:
                    throw new ArgumentNullException($"Unknown contact-type : {appMetadataType}");
            }
        }

        public override async Task Save(bool needsSync)
        {
            using (var dbContext = ContextGenerator())
            {
                // "hasCrm" means there are push targets. It decides both whether a person gets a
                // merged parent and whether email and phone labels go into ZKEY or ZLABEL.
                var hasCrm = PushToSourceIds != null && PushToSourceIds.Any();
                if (IsPerson && hasCrm)
                {
                    // The parent row, if one is created, is only added to the context here. It is
                    // committed together with this contact by the single SaveChangesAsync at the
                    // end.
                    MergedParent = CreateMergedParent(dbContext);
                }

                var existing = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == Id);
                // Upsert: an existing row is updated in place, otherwise a new one is added below.
                var entry = existing ?? new ZCONTACT();
                entry.ZRECORDID = Id;
                entry.ZSOURCE = Source;
                entry.ZREMOTEID = RemoteId;
                entry.ZVERSION = Version;
                entry.ZDIVISION = Division;
                entry.ZMERGEDCONTACT = MergedParent;
                entry.ZNAME = Name;
                entry.ZFIRSTNAME = FirstName;
                entry.ZLASTNAME = LastName;
                entry.ZTYPE = GetSyncMetadataType();
                entry.ZISFAVORITE = IsFavorite ? 1 : 0;
                entry.ZISHIDDEN = IsHidden ? 1 : 0;
                entry.ZCOMPANYNAME = IsLead ? GetString("Company") : null;
                entry.ZJOBTITLE = JobTitle;
                entry.ZPHOTOURL = GetString("SmallPhotoUrl");
                entry.ZSECTIONNAME = Section;
                entry.ZSORTKEY = SortKey;
                entry.ZISTOMBSTONED = IsTombstoned ? 1 : 0;
                entry.ZNEEDSYNC = needsSync ? 1 : 0;
                // Every save clears the stored sync error code, message and fields. The status
                // becomes "Pending" when needsSync is true, and otherwise keeps the in-memory
                // SyncStatus.
                entry.ZSYNCSTATUS = needsSync ? "Pending" : SyncStatus;
                entry.ZSYNCERRORCODE = null;
                entry.ZSYNCERRORMESSAGE = null;
                entry.ZSYNCERRORFIELDS = null;

                if (existing == null)
                {
                    dbContext.ZCONTACT.Add(entry);
                }
                else
                {
                    // Child rows of an existing contact are deleted wholesale and rebuilt from the
                    // components below. Any child row not present in a component is therefore
                    // lost.
                    dbContext.ZCONTACTFIELD.RemoveRange(dbContext.ZCONTACTFIELD.Where(x => x.ZCONTACT == Id));
                    dbContext.ZCONTACTRELATIONSHIP.RemoveRange(dbContext.ZCONTACTRELATIONSHIP.Where(x =>
                        x.ZCONTACT == Id));
                    dbContext.ZCONTACTPHONE.RemoveRange(dbContext.ZCONTACTPHONE.Where(x => x.ZCONTACT == Id));
                    dbContext.ZCONTACTEMAIL.RemoveRange(dbContext.ZCONTACTEMAIL.Where(x => x.ZCONTACT == Id));
                    dbContext.ZADDRESS.RemoveRange(dbContext.ZADDRESS.Where(x => x.ZCONTACT == Id));
                }

                // meta
                var meta = GetComponent<FieldsComponent>().JData;
                // One ZCONTACTFIELD row is written for each key/value pair in the fields
                // component's JData.
                dbContext.ZCONTACTFIELD.AddRange(meta.Select(pair => new ZCONTACTFIELD
                { ZCONTACT = entry.ZRECORDID, ZKEY = pair.Key, ZVALUE = pair.Value }));

                // relationship
                var component = this.GetComponent<RelationsComponent>() as RelationsComponent;
                dbContext.ZCONTACTRELATIONSHIP.AddRange(component.References.Select(x =>
                    new ZCONTACTRELATIONSHIP
                    {
                        ZCONTACT = entry.ZRECORDID,
                        ZKEY = x.Key,
                        ZIDENTIFIER = x.Value.Identifier,
                        ZTYPE = x.Value.Type
                    }));

                // address
                var addressComponent = this.GetComponent<AddressComponent>() as AddressComponent;
                var addresses = addressComponent?.Addresses;
                // ZHASADDRESS is recomputed on every save from whether any address is present.
                if (addresses != null && addresses.Length > 0)
                {
                    entry.ZHASADDRESS = 1;
                    dbContext.ZADDRESS.AddRange(addresses.Select(x => new ZADDRESS
                    {
                        ZCONTACT = entry.ZRECORDID,
                        ZKEY = x.Key,
                        ZSTREET1 = x.Street,
                        ZCITY = x.City,
                        ZSTATE = x.State,
                        ZCOUNTRY = x.Country,
                        ZPOSTALCODE = x.PostalCode,
                        ZLATITUDE = x.Latitude,
                        ZLONGITUDE = x.Longitude,
                    }));
                }
                else
                {
                    entry.ZHASADDRESS = 0;
                }

                // email
                var emails = Emails;
                if (emails != null && emails.Length > 0)
                {
                    entry.ZHASEMAIL = 1;
                    // With push targets, the key (or the label when the key is null) goes into
                    // ZKEY and ZLABEL is null. Without them, the same value goes into ZLABEL
                    // instead. The normalized email column receives the raw value unchanged.
                    dbContext.ZCONTACTEMAIL.AddRange(emails.Select(x => new ZCONTACTEMAIL
                    {
                        ZCONTACT = entry.ZRECORDID,
                        ZKEY = hasCrm ? (x.Key ?? x.Label) : null,
                        ZLABEL = hasCrm ? null : (x.Key ?? x.Label),
                        ZEMAIL = x.Value,
                        ZNORMALIZEDEMAIL = x.Value,
                    }));
                }
                else
                {
                    entry.ZHASEMAIL = 0;
                }

                // phone
                var phones = Phones;
                // Unlike email and address, phones set no presence flag on the contact row.
                if (phones != null && phones.Length > 0)
                {
                    dbContext.ZCONTACTPHONE.AddRange(phones.Select(x => new ZCONTACTPHONE
                    {
                        ZCONTACT = entry.ZRECORDID,
                        ZKEY = hasCrm ? (x.Key ?? x.Label) : null,
                        ZLABEL = hasCrm ? null : (x.Key ?? x.Label),
                        ZPHONENUMBER = x.Value,
                        ZNORMALIZEDPHONENUMBER = x.Normalized
                    }));
                }

                // The parent row, the contact row, the child deletions and the inserts are all
                // sent in this one call.
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Adds every component's JData pairs to the base JSON. Pairs with an empty value are
        /// skipped, and when two components share a key, the later one overwrites the earlier.
        /// </summary>
        public override JObject ToJson()
        {
            var json = base.ToJson();
            var metadata = json["metadata"];
            var data = json["data"];

            var metas = new List<KeyValuePair<string, string>>();
            foreach (var component in Components.Items)
            {
                if (component.Value.JData != null)
                    metas.AddRange(component.Value.JData);
            }

            foreach (var meta in metas)
            {
                if (string.IsNullOrEmpty(meta.Value))
                    continue;

                // A "_meta::" key goes into metadata with the prefix removed and its value parsed
                // as JSON. For example, "_meta::color" with value "\"red\"" sets metadata["color"]
                // to the string red. A value that is not valid JSON makes JToken.Parse throw.
                if (meta.Key.StartsWith("_meta::"))
                {
                    metadata[$"{meta.Key.RemovePrefix("_meta::")}"] = JToken.Parse(meta.Value);
                }
                else
                {
                    data[meta.Key] = ToJsonField(meta.Value);
                }
            }

            if (!string.IsNullOrEmpty(MergedParent))
            {
                metadata["local_link_id"] = MergedParent;
            }

            // The pending status is reported only when a sync is needed and there is at least one
            // push target.
            if (NeedsSync && PushToSourceIds != null && PushToSourceIds.Any())
            {
                metadata["salesforce_status"] = "Pending";
            }

            return json;
        }

        /// <summary>
        /// Reuses MergedParent only when it is set and its row still exists. Otherwise it creates a
        /// new GUID-keyed parent that copies this contact's names, section, sort key, version,
        /// source and division, and returns the new id, which replaces any stale link.
        /// </summary>
        protected string CreateMergedParent(IContentDbContext dbContext)
        {
            if (!string.IsNullOrEmpty(MergedParent))
            {
                var parent = dbContext.ZCONTACT.FirstOrDefault(x => x.ZRECORDID == MergedParent);

                if (parent != null) return MergedParent;
            }

            var parentId = Guid.NewGuid().ToString();
            dbContext.ZCONTACT.Add(new ZCONTACT
            {
                ZRECORDID = parentId,
                ZVERSION = Version,
                ZSOURCE = Source,
                ZDIVISION = Division,
                ZFIRSTNAME = FirstName,
                ZLASTNAME = LastName,
                ZNAME = Name,
                ZSECTIONNAME = Section,
                ZSORTKEY = SortKey,
                ZTYPE = CxContactRepoExtensions.ToDbZType("Contact"),
            });
            return parentId;
        }

        /// <summary>
        /// Each loader opens its own context and reads this contact's child rows without tracking.
        /// The loaders are invoked through the delegates handed to the components in the
        /// constructor.
        /// </summary>
        Dictionary<string, string> LoadFields()
        {
            var main = this.GetComponent<MainComponent>();
            main.GetValue("Name", "string", out var name);

            using (var dbContext = ContextGenerator())
            {
                var values = dbContext.ZCONTACTFIELD
                    .AsNoTracking()
                    .Where(x => x.ZCONTACT == Id)
                    .ToArray();

                // ToDictionary throws on duplicate ZKEY values for the same contact, or on a null
                // key.
                return values.ToDictionary(x => x.ZKEY, x => x.ZVALUE);
            }
        }

        Dictionary<string, AmoReference> LoadRelations()
        {
            var main = this.GetComponent<MainComponent>();
            main.GetValue("Name", "string", out var name);


            using (var dbContext = ContextGenerator())
            {
                var values = dbContext.ZCONTACTRELATIONSHIP
                    .AsNoTracking()
                    .Where(x => x.ZCONTACT == Id)
                    .ToArray();

                // Each relation key maps to one identifier/type pair. As with fields, duplicate or
                // null keys make ToDictionary throw.
                return values.ToDictionary(x => x.ZKEY, x => new AmoReference { Identifier = x.ZIDENTIFIER, Type = x.ZTYPE });
            }
        }

        List<AmoEmail> LoadEmails()
        {
            var main = this.GetComponent<MainComponent>();
            main.GetValue("Name", "string", out var name);

            using (var dbContext = ContextGenerator())
            {
                // Key and label are returned as stored, so Save's choice between ZKEY and ZLABEL
                // is visible to callers here.
                var query = dbContext.ZCONTACTEMAIL
                    .AsNoTracking()
                    .Where(x => x.ZCONTACT == Id)
                    .Select(x => new AmoEmail { Key = x.ZKEY, Value = x.ZEMAIL, Label = x.ZLABEL });

                return query.ToList();
            }
        }

        List<AmoPhone> LoadPhones()
        {
            this.GetComponent<MainComponent>().GetValue("Name", "string", out _);

            using (var dbContext = ContextGenerator())
            {
                // ZNORMALIZEDPHONENUMBER is not read back, so the returned phones carry only key,
                // number and label.
                var query = dbContext.ZCONTACTPHONE
                    .AsNoTracking()
                    .Where(x => x.ZCONTACT == Id)
                    .Select(x => new AmoPhone { Key = x.ZKEY, Value = x.ZPHONENUMBER, Label = x.ZLABEL });

                return query.ToList();
            }
        }

        Dictionary<string, AmoAddress> LoadAddress()
        {
            var main = this.GetComponent<MainComponent>();
            main.GetValue("Name", "string", out var name);

            using (var dbContext = ContextGenerator())
            {
                var query = dbContext.ZADDRESS
                    .AsNoTracking()
                    .Where(x => x.ZCONTACT == Id)
                    .Select(x => new AmoAddress
                    {
                        Key = x.ZKEY,
                        Street = x.ZSTREET1,
                        City = x.ZCITY,
                        State = x.ZSTATE,
                        Country = x.ZCOUNTRY,
                        PostalCode = x.ZPOSTALCODE,
                        Latitude = x.ZLATITUDE,
                        Longitude = x.ZLONGITUDE,
                    });

                // The query runs when ToDictionary enumerates it. Addresses are keyed by ZKEY, so
                // a duplicate or null key throws.
                return query.ToDictionary(x => x.Key, x => x);
            }
        }
    }
}
