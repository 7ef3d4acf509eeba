using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.DbConfig;
using Shared.Models.Abstract;
using Shared.Models.Abstract.Components;
using NorvoRo;

namespace Shared.Models.Concrete
{
	public class CxCustomObject: CruxObject
	{
		public static string[] MainKeys = {
			nameof(Id), "Division__s", "SortKey", "SectionName", "RecordTypeId"
		};
		
		/// <summary>
		/// Custom fields and relations are always registered, while address and field-list
		/// components are added only in Configure. Each Lazy defers building the component until it
		/// is first requested, so loaders such as LoadRelations query by Id at that point, not
		/// here.
		/// </summary>
		public CxCustomObject(Func<IContentDbContext> contextGenerator): base(contextGenerator)
		{
			Components.Add<CustomComponent>(new Lazy<ICruxComponent>(() => new CustomComponent(MainKeys)));
			Components.Add<RelationsComponent>(new Lazy<ICruxComponent>(() => new RelationsComponent(LoadRelations)));
		}
		
		// INIT
		
		public CxCustomObject Init(ZCUSTOMOBJECT row)
		{
			// Configure must run first, since the field list that maps row columns to names comes
			// from the config.
			if (Config == null) {
				throw new InvalidOperationException("Configure required before this operation");
			}
			
			Id = row.ZIDENTIFIER;
			// Null Source or Version columns become the type's default (0 for numbers).
			Source = row.ZSOURCE ?? default;
			Version = row.ZVERSION ?? default;
			RemoteId = row.ZREMOTEID;
			Section = row.ZSECTIONNAME;
			SortKey = row.ZSORTSTRING;
			SortNumber = row.ZSORTNUMBER;
			Type = row.ZTYPE;
			Division = row.ZDIVISION;
			RecordType = row.ZRECORDTYPEID;
			
			// Configured property names and row.Fields are matched by position: name i gets value
			// i. The names are also added to the component's main keys, and row.Fields is expected
			// to be at least as long as the list.
			if (Components.GetComponent<CustomComponent>() is CustomComponent custom && _properties?.Any() == true) {
				custom.MainKeys.AddRange(_properties);
				string[] fields = row.Fields;
				for (int i = 0; i < _properties.Length; i++) {
					string field = _properties[i];
					custom.SetRaw(field, fields[i]);
				}
			}
			
			NeedsSync = row.ZNEEDSYNC == 1;
			// A row flagged for sync reads as "Pending" whatever status column it stores.
			SyncStatus = NeedsSync? "Pending" : row.ZSYNCSTATUS;
			SyncErrorCode = row.ZSYNCERRORCODE;
			SyncErrorFields = CruxObject.ParseSyncErrorFields(row.ZSYNCERRORFIELDS);
			SyncErrorMessage = row.ZSYNCERRORMESSAGE;
			return this;
		}
		
		// MAIN
		
		public CxCustomObject Configure(CustomObjectConfig config)
		{
			// Sets the display field and positional field list used by Init, Save and Display.
			Config = config ?? throw new InvalidOperationException("Configuration cannot be empty");
			_displayKey = config.PrimaryDisplayField;
			_properties = config.FieldProperties;
			
			Components.Add<CustomAddressComponent>(new Lazy<ICruxComponent>(() => new CustomAddressComponent(LoadAddress, Config)));
			Components.Add<FieldsComponent>(new Lazy<ICruxComponent>(() => new FieldsComponent(LoadFields)));
			return this;
		}
		
		public CustomObjectConfig Config { get; private set; }
		public string Type { get; set; }
		public string SortKey { get; set; }
		public decimal? SortNumber { get; set; }
		public string Section { get; set; }
		/// <summary>
		/// Kept in the custom component under "RecordTypeId", one of MainKeys, rather than in a
		/// backing field.
		/// </summary>
		public string RecordType { get { return GetString("RecordTypeId"); } set { SetString("RecordTypeId", value); } }
		
		public override string GetAppMetadataType()
		{
			return Type;
		}
		
		public override string GetSyncMetadataType()
		{
			return Type;
		}
		
		public override string Display
		{
			get {
				// Returns null when no primary display field is configured.
				return string.IsNullOrEmpty(_displayKey) ? null : GetString(_displayKey);
			}
		}
		
		public override JObject ToJson()
		{
			JObject json = base.ToJson();
			JToken metaJson = json["metadata"];
			JToken dataJson = json["data"];
			var field_jdata = new List<KeyValuePair<string, string>>();
			// Gathers key/value pairs from every component; a later pair with the same key
			// overwrites an earlier one in the JSON.
			foreach (var component in Components.Items) {
				if (component.Value.JData != null) {
					field_jdata.AddRange(component.Value.JData);
				}
			}
			foreach (var pair in field_jdata) {
				if (!string.IsNullOrEmpty(pair.Value)) {
					// Keys prefixed "_meta::" go to metadata and their values must be valid JSON
					// text, e.g. "_meta::color" with "\"red\"" sets metadata color to red;
					// JToken.Parse throws otherwise. Empty values are skipped entirely.
					if (pair.Key.StartsWith("_meta::")) {
						metaJson[DataUtils.RemovePrefix(pair.Key, "_meta::")] = JToken.Parse(pair.Value);
					} else {
						dataJson[pair.Key] = ToJsonField(pair.Value);
					}
				}
			}
			
			if (NeedsSync && PushToSourceIds?.Any() == true) {
				metaJson["salesforce_status"] = "Pending";
			}
			return json;
		}
		
		public override async System.Threading.Tasks.Task Save(bool needsSync)
		{
			if (Config == null) {
				throw new InvalidOperationException("Configure required before this operation");
			}
			
			using (var dbContext = ContextGenerator()) {
				if (!(this.GetComponent<CustomComponent>() is CustomComponent component)) {
					throw new InvalidOperationException("Critical AMO component not found");
				}
				
				// Upsert: reuse the stored row with this Id if there is one, else build a new one.
				ZCUSTOMOBJECT dbEntry = dbContext.ZCUSTOMOBJECT.FirstOrDefault(x => x.ZIDENTIFIER == Id);
				ZCUSTOMOBJECT entry = dbEntry ?? new ZCUSTOMOBJECT();
				
				entry.ZIDENTIFIER = Id;
				entry.ZREMOTEID = RemoteId;
				entry.ZVERSION = Version;
				entry.ZSOURCE = Source;
				entry.ZDIVISION = Division;
				entry.ZTYPE = Type;
				entry.ZRECORDTYPEID = RecordType;
				
				if (_properties?.Any() == true) {
					// Only the first ten configured properties are written into the row's indexed
					// slots.
					for (int i = 0; i < _properties.Length && i < 10; i++) {
						entry[i] = component.GetRaw(_properties[i]);
					}
				}
				
				entry.ZISINLIST = 1;
				string primarySort = Config.List.Sorting.Field;
				// Alphabetical sorting prefixes the upper-cased value with its first letter and
				// uses that letter as section, e.g. "apple" gives sort key "AAPPLE" and section
				// "A". An empty value gives section "-", and no sort field gives "_" for both.
				if (Config.List.Sorting.SectionType == "alphabetical") {
					if (string.IsNullOrEmpty(primarySort)) {
						SortKey = entry.ZSORTSTRING = "_";
						Section = entry.ZSECTIONNAME = "_";
					} else {
						string fieldValue = GetString(primarySort)?.ToUpperInvariant();
						string n = fieldValue?.Length > 0 ? fieldValue[0].ToString() : "";
						SortKey = entry.ZSORTSTRING = n + fieldValue;
						Section = entry.ZSECTIONNAME = string.IsNullOrEmpty(n) ? "-" : n;
					}
				} else {
					// Any other section type sorts by the field read as a currency number; no
					// section name is written in this branch.
					decimal? order = string.IsNullOrEmpty(primarySort)? default : (decimal?) GetValue(primarySort, "currency");
					entry.ZSORTNUMBER = order;
					SortNumber = order;
				}
				
				entry.ZISTOMBSTONED = IsTombstoned? 1 : 0;
				// Each save clears stored sync errors; without needsSync the existing status is
				// kept, or "Success" if none.
				entry.ZSYNCSTATUS = needsSync? "Pending" : (SyncStatus ?? "Success");
				entry.ZSYNCERRORCODE = null;
				entry.ZSYNCERRORMESSAGE = null;
				entry.ZSYNCERRORFIELDS = null;
				entry.ZNEEDSYNC = needsSync? 1 : 0;
				
				// For an existing row, all child field, relationship and address rows are deleted
				// and then re-added from the components below, so the database mirrors the
				// in-memory state.
				if (dbEntry == null) {
					dbContext.ZCUSTOMOBJECT.Add(entry);
				} else {
					dbContext.ZCUSTOMOBJECTFIELD.RemoveRange(dbContext.ZCUSTOMOBJECTFIELD.Where(x => x.ZCUSTOMOBJECT == Id));
					dbContext.ZCUSTOMOBJECTRELATIONSHIP.RemoveRange(dbContext.ZCUSTOMOBJECTRELATIONSHIP.Where(x => x.ZCUSTOMOBJECT == Id));
					dbContext.ZADDRESS.RemoveRange(dbContext.ZADDRESS.Where(x => x.ZCUSTOMOBJECT == Id));
				}
				
				// Requires Configure to have registered FieldsComponent.
				var allFields = this.GetComponent<FieldsComponent>().JData;
				dbContext.ZCUSTOMOBJECTFIELD.AddRange(allFields.Select(pair => new ZCUSTOMOBJECTFIELD {
					ZCUSTOMOBJECT = entry.ZIDENTIFIER,
					ZKEY = pair.Key,
					ZVALUE = pair.Value
				}));
				
				var references = this.GetComponent<RelationsComponent>() as RelationsComponent;
				dbContext.ZCUSTOMOBJECTRELATIONSHIP.AddRange(references.References.Select(x => new ZCUSTOMOBJECTRELATIONSHIP {
					ZCUSTOMOBJECT = entry.ZIDENTIFIER,
					ZKEY = x.Key,
					ZIDENTIFIER = x.Value.Identifier,
					ZTYPE = x.Value.Type
				}));
				
				var addresses = (this.GetComponent<CustomAddressComponent>() as CustomAddressComponent)?.Addresses;
				if (addresses?.Length > 0) {
					dbContext.ZADDRESS.AddRange(addresses.Select(x => new ZADDRESS {
						ZCUSTOMOBJECT = entry.ZIDENTIFIER,
						ZKEY = x.Key,
						ZSTREET1 = x.Street,
						ZCITY = x.City,
						ZSTATE = x.State,
						ZCOUNTRY = x.Country,
						ZPOSTALCODE = x.PostalCode,
						ZLATITUDE = x.Latitude,
						ZLONGITUDE = x.Longitude
					}));
				}
				
				// The context is reached through an interface, so it is cast to DbContext to save;
				// one SaveChangesAsync commits the row, deletions and inserts together.
				await ((DbContext)(object)dbContext).SaveChangesAsync();
			}
		}
		
		private Dictionary<string, AmoReference> LoadRelations()
		{
			using (var dbContext = ContextGenerator()) {
				// ToDictionary throws if two stored relationships share a key.
				return dbContext.ZCUSTOMOBJECTRELATIONSHIP
					.AsNoTracking()
					.Where(x => x.ZCUSTOMOBJECT == Id)
					.ToArray()
					.ToDictionary(x => x.ZKEY, x => new AmoReference {
						Identifier = x.ZIDENTIFIER,
						Type = x.ZTYPE
					});
			}
		}
		
		private Dictionary<string, AmoAddress> LoadAddress()
		{
			using (var dbContext = ContextGenerator()) {
				// A duplicate address key throws when building the dictionary.
				return dbContext.ZADDRESS.AsNoTracking()
					.Where(x => x.ZCUSTOMOBJECT == Id)
					.Select(x => new AmoAddress {
						Key = x.ZKEY,
						Street = x.ZSTREET1,
						City = x.ZCITY,
						State = x.ZSTATE,
						Country = x.ZCOUNTRY,
						PostalCode = x.ZPOSTALCODE,
						Latitude = x.ZLATITUDE,
						Longitude = x.ZLONGITUDE
					})
					.ToDictionary(x => x.Key, x => x);
			}
		}
		
		private Dictionary<string, string> LoadFields()
		{
			using (var dbContext = ContextGenerator()) {
				// Rows with empty keys are dropped before keying the dictionary, since a null key
				// would throw.
				return dbContext.ZCUSTOMOBJECTFIELD.AsNoTracking()
					.Where(x => x.ZCUSTOMOBJECT == Id)
					.Where(x => !string.IsNullOrEmpty(x.ZKEY))
					.ToArray()
					.ToDictionary(x => x.ZKEY, x => x.ZVALUE);
			}
		}
		
		/// <summary>
		/// Name of the field whose value Display returns, taken from the config.
		/// </summary>
		private string _displayKey;
		/// <summary>
		/// Configured field names, whose order matches the row's positional field slots.
		/// </summary>
		private string[] _properties;
	}
}
