/*
 * Generates randomized mock contacts, leads, accounts, opportunities, merged contacts and device
 * sources, and stages them for the local content database. CreateObjectsInMemory builds each
 * object from its type's metadata and fills a chosen share of its reference and non-reference
 * fields with random values. ConvertToDbEntityAndStore then turns each object into database
 * entities and appends them to instance lists. Those lists grow across calls and are written and
 * cleared only when WriteStoredDbEntitiesIntoDb runs, so callers create objects first and write
 * afterwards. Reference values point at record ids read from the database once per instance and
 * cached, and the current user is fetched once and reused for owner and author fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NLog;
using Shared;
using Shared.Constants;
using Shared.Contact;
using Shared.Data.Repository;
using Shared.Data.Repository.Service;
using Shared.Data.Repository.Service.Converters;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using NorvoRo;
using SelreRia.Db.Contexts;
using IVelririxLogger = Shared.IVelririxLogger;

namespace SelreRia.Utilities
{
    /// <summary>
    /// This is a utility class used to inject mock data into the system.
    /// 
    /// Not to be used in Production
    /// </summary>
    internal class MockDataCreator
    {
        private readonly IServiceInteractions _serviceInteractions;
        private readonly IVelririxLogger _logger;
        private readonly Random _random;
        /// <summary>
        /// Bounds for random date and datetime values; the span between them is 7305 days, and the
        /// random offset is always below that, so a generated value never reaches the upper bound
        /// itself.
        /// </summary>
        private readonly DateTime _minimumDate = new DateTime(2010, 1, 1);
        private readonly DateTime _maximumDate = new DateTime(2030, 1, 1);
        private ServiceContactRepository _contactRepo;
        private readonly SalesforceUserRepository _userRepo;
        /// <summary>
        /// Current user as a reference object, fetched on the first CreateObjectsInMemory call and
        /// reused by every later call on this instance.
        /// </summary>
        private ReferenceObject _currentUserReferenceObject;
        /// <summary>
        /// Record ids per referenced type, loaded from the database the first time that type is
        /// needed, in random order, and then kept for the life of the instance, so records written
        /// later are never picked up.
        /// </summary>
        private List<string> _accountIds;
        private List<string> _contactIds;
        private List<string> _leadIds;
        private List<string> _userIds;
        private List<string> _opptyIds;
        /// <summary>
        /// Staged contact entities and their child rows; ConvertToDbEntityAndStore appends to them
        /// and WriteStoredDbEntitiesIntoDb saves and then clears them.
        /// </summary>
        private List<ZCONTACT> _contactsMock = new List<ZCONTACT>();
        private List<ZCONTACTFIELD> _fieldsMock = new List<ZCONTACTFIELD>();
        private List<ZCONTACTPHONE> _phonesMock = new List<ZCONTACTPHONE>();
        private List<ZCONTACTRELATIONSHIP> _relationsMock = new List<ZCONTACTRELATIONSHIP>();
        private List<ZCONTACTEMAIL> _emailsMock = new List<ZCONTACTEMAIL>();
        private List<ZADDRESS> _addressesMock = new List<ZADDRESS>();

        /// <summary>
        /// Staged opportunity rows with their field, relationship and role rows, filled and flushed
        /// in the same way as the contact lists.
        /// </summary>
        private List<ZOPPORTUNITY> _opptysMock = new List<ZOPPORTUNITY>();
        private List<ZOPPORTUNITYFIELD> _opptysFields = new List<ZOPPORTUNITYFIELD>();
        private List<ZOPPORTUNITYRELATIONSHIP> _opptysRelations = new List<ZOPPORTUNITYRELATIONSHIP>();
        private List<ZOPPORTUNITYROLE> _opptysRoles = new List<ZOPPORTUNITYROLE>();

        /// <summary>
        /// Resolves the service interactions and both repositories from the ServiceContext
        /// singleton, so that context must be set up before an instance is created.
        /// </summary>
        public MockDataCreator()
        {
            _random = new Random();
            _logger = Logger.Create<MockDataCreator>(this);
            _serviceInteractions = ServiceContext.Instance.ServiceInteractions;
            _contactRepo = (ServiceContactRepository)_serviceInteractions.RepoFactory.GetContactRepository();
            _userRepo = _serviceInteractions.RepoFactory.GetSalesforceUserRepository();
        }

        public Source CreateDeviceSource()
        {
            _logger.Info("About to create device source");
            // Collects the ids already in use so the new source cannot take any of them.
            var existingSourceIds = _serviceInteractions.SourcesProvider.Sources.Select(x => x.Id).ToHashSet();
            // Candidate ids are 5000 through 6999 minus those in use; with 5000 and 5001 taken,
            // the candidates start at 5002 and one is picked at random.
            var freeSourceIds = Enumerable.Range(5000, 2000).Where(x => !existingSourceIds.Contains(x));
            var range = freeSourceIds.ToList();
            var sourceId = range[_random.Next(range.Count)];
            var newSource = new Source(sourceId, "device"){IsMockSource = true};
            // The full list, existing sources plus the new one, is saved, and an app-data sync
            // event is raised afterwards so listeners see the change.
            var allSources = _serviceInteractions.SourcesProvider.Sources.ToList();
            allSources.Add(newSource);
            ServiceContext.Instance.User.SaveSources(allSources.ToArray());
            ServiceContext.Instance.EventBus.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.AppData));

            _logger.Info($"Saved device source with Id {sourceId}");
            return newSource;
        }

        /// <summary>
        /// This function can create new VelririxContacts and return them without storing the
        /// entities in the database. This is useful for tests which do not want to interact
        /// with the database.
        /// </summary>
        /// <param name="type">Salesforce type of objects to be created.</param>
        /// <param name="count">How many objects to create.</param>
        /// <param name="source">Source to use for the generated objects.</param>
		/// <param name="percentageReferenceFieldsToFill">Which percentage of the available reference fields should be filled.</param>
		/// <param name="percentageNonReferenceFieldsToFill">Which percentage of the available non-reference fields should be filled.</param>
        /// <param name="mergedContactRecordId">When set, the MergedContactRecordId is filled for created objects. Only works for Contacts, else ignored.</param>
        public async Task<List<IVelririxObject>> CreateObjectsInMemory(string type, int count, int source, float percentageReferenceFieldsToFill = 100, float percentageNonReferenceFieldsToFill = 100, string mergedContactRecordId = null)
        {
            var createdContacts = new List<IVelririxObject>();
            var contactMetadata = _serviceInteractions.MetadataProvider.GetObjectMetadata(type);

            // The current user is looked up only once per instance; SetDefaultValues uses it for
            // the owner fields, and also for the creator and last-modifier fields on contact
            // types.
            if (_currentUserReferenceObject == null)
            {
                var user = await _userRepo.GetCurrentUser();
                _currentUserReferenceObject = user.AsReferenceObject();
            }

            _logger.Info($"About to create {count} objects in memory");
            for (var i = 0; i < count; i++)
            {
                // Each record id is the Base64 of the ASCII text of the source number, a colon and
                // a new GUID, so ids are distinct and each one embeds its source.
                var bytes = Encoding.ASCII.GetBytes(source + ":" + Guid.NewGuid());
                var recordId = Convert.ToBase64String(bytes);
                var newObject = GetNewEmptyObject(type);
                newObject.SetRecordId(recordId, true);
                newObject.SetSourceId(source);
                // Defaults are set before the random fill, so a random value for the same field
                // name overwrites them.
                SetDefaultValues(newObject, type, _currentUserReferenceObject);

                // Uses whichever record type the metadata marks as default.
                var recordType = contactMetadata.RecordTypes.FirstOrDefault(x => x.Value.IsDefault).Value;
                newObject.SetProperty("RecordTypeId", recordType.RecordTypeId);

                // Ordering by fresh GUIDs shuffles both field lists, so taking the first N entries
                // of each picks a random subset of fields for every object.
                var allNonReferencesFields = contactMetadata.Fields.Where(x => x.Value.DataType != "reference").OrderBy(x => Guid.NewGuid()).ToList();
                var allReferencesFields = contactMetadata.Fields.Where(x => x.Value.DataType == "reference").OrderBy(x => Guid.NewGuid()).ToList();

                // N is the rounded share of the list; Math.Round rounds half to even, so 7 fields
                // at 50 percent gives 3.5 and fills 4, while 5 fields at 50 percent gives 2.5 and
                // fills 2.
                var referencesMin = (int) Math.Round(allReferencesFields.Count * (percentageReferenceFieldsToFill / 100));
                for (var index = 0; index < referencesMin; index++)
                {
                    SetFieldMockValue(newObject, allReferencesFields[index].Value);
                }

                var nonReferencesMin = (int) Math.Round(allNonReferencesFields.Count * (percentageNonReferenceFieldsToFill / 100));
                for (var index = 0; index < nonReferencesMin; index++)
                {
                    SetFieldMockValue(newObject, allNonReferencesFields[index].Value);
                }

                // Avoid empty names
                string[] allNameFields = { "FirstName", "LastName", "CompanyName", "Name" };
                for (var j = 0; j < allNameFields.Length; j++)
                {
                    string fieldName = allNameFields[j];
                    // Only name fields still null after the random fill are filled, and only when
                    // the type's metadata defines that field with a data type.
                    if (newObject.GetProperty(fieldName) == null)
                    {
                        var field = contactMetadata.Fields.FirstOrDefault(x => x.Key == fieldName).Value;
                        if (field != null && field.DataType != null)
                        {
                            SetFieldMockValue(newObject, field);
                        }
                    }
                }

                // The cast makes objects that are not AbstractContact instances ignore the merged
                // id.
                if (mergedContactRecordId != null)
                {
                    (newObject as AbstractContact)?.SetMergedContactRecordId(mergedContactRecordId);
                }

                createdContacts.Add(newObject);
                _logger.Info($"Preparing object {i + 1}/{count}");
            }

            _logger.Info($"About to store {count} objects in temp list");
            // Every created object is converted and appended to the staged lists; nothing reaches
            // the database until WriteStoredDbEntitiesIntoDb.
            await ConvertToDbEntityAndStore(createdContacts);
            _logger.Info($"{count} objects stored in temp list");
            return createdContacts;
        }

        public async Task<IMergedContact> CreateNewMergedContactWithOriginalContacts(int source1, int source2)
        {
            _logger.Info("About to create Mock MergedContact and OriginalContacts");

            // The merged id is generated first so both originals can be created already pointing
            // at it.
            string newMergedRecordId = ModelHelper.GenerateVirtualId();
            // Each original is a fully filled Contact and is staged as soon as it is created,
            // before the merged person exists.
            var original1 = (IContact) (await CreateObjectsInMemory("Contact", 1, source1, 100, 100, newMergedRecordId)).First();
            _logger.Info($"Saved 1st Contact with source {source1}");
            var original2 = (IContact)(await CreateObjectsInMemory("Contact", 1, source2, 100, 100, newMergedRecordId)).First();
            _logger.Info($"Saved 2nd Contact with source {source2}");

            var newMergedPerson = MergedPerson.CreateNewMergedPerson(newMergedRecordId, new List<IContact> { original1, original2 }, _serviceInteractions.ClientServiceProvider);

            // The merged person takes the SyriVex source rather than either original's source, and
            // its derived fields are recomputed before it is staged along with the originals.
            newMergedPerson.SetSource(_serviceInteractions.SourcesProvider.SyriVexSource);
            newMergedPerson.UpdateDerivedFields();

            await ConvertToDbEntityAndStore(new List<IVelririxObject> { newMergedPerson });
            _logger.Info("Saved 1 MergedContact");

            _logger.Info("MergedContact creation complete");

            return newMergedPerson;
        }

        /// <summary>
        /// Can call after objects have been created in-memory using the CreateObjectsInMemory function.
        /// The temporarily stored database entities are written into the database and the temp lists are cleared.
        /// </summary>
        /// <returns>Awaitable Task</returns>
        public async Task WriteStoredDbEntitiesIntoDb()
        {
            // The work runs on a thread-pool thread, and the database writes are done while
            // holding the context's named lock.
            await Task.Run(async () =>
            {
                using (var dbContext = new ContentDbContext())
                {
                    using (await dbContext.Lock("MockDataCreator"))
                    {
                        // Every staged list is added to one context and saved by a single
                        // SaveChangesAsync call.
                        dbContext.ZCONTACT.AddRange(_contactsMock);
                        dbContext.ZCONTACTFIELD.AddRange(_fieldsMock);
                        dbContext.ZCONTACTPHONE.AddRange(_phonesMock);
                        dbContext.ZCONTACTRELATIONSHIP.AddRange(_relationsMock);
                        dbContext.ZCONTACTEMAIL.AddRange(_emailsMock);
                        dbContext.ZADDRESS.AddRange(_addressesMock);
                        dbContext.ZOPPORTUNITY.AddRange(_opptysMock);
                        dbContext.ZOPPORTUNITYFIELD.AddRange(_opptysFields);
                        dbContext.ZOPPORTUNITYRELATIONSHIP.AddRange(_opptysRelations);
                        dbContext.ZOPPORTUNITYROLE.AddRange(_opptysRoles);

                        await dbContext.SaveChangesAsync();
                    }
                }

                // Clearing happens only after the save returns; if saving throws, the staged
                // entities stay in the lists.
                _contactsMock.Clear();
                _fieldsMock.Clear();
                _phonesMock.Clear();
                _relationsMock.Clear();
                _emailsMock.Clear();
                _addressesMock.Clear();

                _opptysMock.Clear();
                _opptysFields.Clear();
                _opptysRelations.Clear();
                _opptysRoles.Clear();
            });
        }

        private async Task ConvertToDbEntityAndStore(List<IVelririxObject> newObjects)
        {
            await Task.Run(() =>
            {
                foreach (var @object in newObjects)
                {
                    switch (@object)
                    {
                        // Lead, Company and Person objects share the contact path; any other
                        // object type throws NotImplementedException.
                        case Lead _:
                        case Company _:
                        case Person _:
                            var contact = (AbstractContact)@object;
                            // The contact is marked as visited and modified now and as not needing
                            // sync, and BeforeSave runs, all before conversion, so the converted
                            // entities carry those values.
                            contact.SetVisitedAt(DateTime.UtcNow);
                            contact.BeforeSave();
                            contact.SetLastModifiedDateToNow();
                            contact.SetNeedsSync(false);
                            // Update DB entity objects
                            var dbContact = VelririxContactConverter.ConvertItemToDb(contact);
                            // Child rows come from the field collection, the relationships and
                            // copies of the phone, email and address lists, each converted item by
                            // item.
                            var dbFields = contact.FieldCollection.Values.Select(VelririxContactFieldConverter.ConvertItemToDb).ToList();
                            var dbPhones = contact.GetCopyOfPhoneList().Select(VelririxPhoneConverter.ConvertItemToDb).ToList();
                            var dbRelations = contact.GetRelationships().Select(VelririxContactRelationshipConverter.ConvertItemToDb).ToList();
                            var dbEmails = contact.GetCopyOfEmailList().Select(VelririxEmailConverter.ConvertItemToDb).ToList();
                            var dbAddresses = contact.GetCopyOfAddressList().Select(VelririxAddressConverter.ConvertItemToDb).ToList();

                            _contactsMock.Add(dbContact);
                            _fieldsMock.AddRange(dbFields);
                            _phonesMock.AddRange(dbPhones);
                            _relationsMock.AddRange(dbRelations);
                            _emailsMock.AddRange(dbEmails);
                            _addressesMock.AddRange(dbAddresses);

                            break;
                        case OpportunityLite item:
                            var dbOppty = VelririxOpportunityLiteConverter.CreateDbItem(item);
                            _opptysMock.Add(dbOppty);

                            // Every data entry becomes a field row whose stored value is the text
                            // produced by GetValueString.
                            foreach (var field in item.Data)
                            {
                                var dbField = new ZOPPORTUNITYFIELD
                                {
                                    ZOPPORTUNITY = item.Id,
                                    ZKEY = field.Key,
                                    ZVALUE = GetValueString(field.Value)
                                };
                    
                                _opptysFields.Add(dbField);

                                // Keys ending in _velririx that hold a non-empty value also become
                                // a relationship row; the value must carry identifier and type
                                // entries, and the row key drops the suffix, so Account_velririx
                                // is stored as Account.
                                if (field.Key.EndsWith("_velririx") && item.Data.TryGetValue(field.Key, out var value))
                                {
                                    var relationObject = value.HasValues ? value.ToObject<JObject>() : null;
                                    if (relationObject != null)
                                    {
                                        var dbRelation = new ZOPPORTUNITYRELATIONSHIP
                                        {
                                            ZOPPORTUNITY = item.Id,
                                            ZIDENTIFIER = relationObject["identifier"].ToString(),
                                            ZTYPE = relationObject["type"].ToString(),
                                            ZKEY = CutOffSuffix(field.Key, "_velririx")
                                        };

                                        _opptysRelations.Add(dbRelation);
                                    }
                                }
                            }

                            // Roles are optional; each one becomes a role row with IsPrimary
                            // stored as 1 or 0.
                            if (item.Roles != null && item.Roles.Any())
                            {
                                foreach (var itemRole in item.Roles)
                                {
                                    var dbRole = new ZOPPORTUNITYROLE
                                    {
                                        ZOPPORTUNITY = item.Id,
                                        ZDIVISION = itemRole.Division,
                                        ZISPRIMARY = (itemRole.IsPrimary) ? 1 : 0,
                                        ZCONTACT = itemRole.ContactId,
                                        ZROLE = itemRole.Role
                                    };

                                    _opptysRoles.Add(dbRole);
                                }
                            }
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
            });
        }

        /// <summary>
        /// Lead, Account and Contact start as empty items from the contact repository, Opportunity
        /// from OpportunityLite; any other type throws NotImplementedException.
        /// </summary>
        private IVelririxObject GetNewEmptyObject(string objectType)
        {
            switch (objectType)
            {
                case "Lead":
                case "Account":
                case "Contact":
                    return _contactRepo.GetEmptyItem(objectType, _serviceInteractions.ClientServiceProvider);
                case "Opportunity":
                    return OpportunityLite.CreateEmpty();
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Contact types get the current user as owner, creator and last modifier, as reference
        /// JSON plus a plain identifier for creator and modifier; opportunities get only the owner;
        /// other types throw.
        /// </summary>
        private void SetDefaultValues(IVelririxObject amo, string type, ReferenceObject currentUser)
        {
            switch (type)
            {
                case "Lead":
                case "Account":
                case "Contact":
                    amo.SetProperty(SharedConstants.FIELD_OWNERID_VELRIRIX, currentUser.ToJson());
                    amo.SetProperty(SharedConstants.FIELD_CREATED_BY_VELRIRIX, currentUser.ToJson());
                    amo.SetProperty(SharedConstants.FIELD_CREATED_BY_ID, currentUser.GetIdentifier());
                    amo.SetProperty(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX, currentUser.ToJson());
                    amo.SetProperty(SharedConstants.FIELD_LAST_MODIFIED_BY_ID, currentUser.GetIdentifier());
                    break;
                case "Opportunity":
                    amo.SetProperty(SharedConstants.FIELD_OWNERID_VELRIRIX, currentUser.ToJson());
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        private void SetFieldMockValue(IVelririxObject newContact, FieldInfo field)
        {
            // Reference fields get a random existing record of one allowed target type, or null
            // when none is found; other fields get a value chosen by data type, which can also be
            // null.
            if (field.DataType == "reference")
            {
                var mockReferenceObject = GetRandomRecordForReferenceType(field.ReferenceTo);
                newContact.SetProperty(field.Name, mockReferenceObject?.ToJson());
            }
            else
            {
                newContact.SetProperty(field.Name, GetRandomMockValueForNonReferenceType(field));
            }
        }

        /// <summary>
        /// Builds a string of the given length from a character set that includes spaces, or from
        /// digits only; a length of 0 gives an empty string.
        /// </summary>
        private string GetRandomString(double length, bool numericOnly = false)
        {
            var chars = numericOnly
                ? "0123456789"
                : " ABCDEFGHIJKLMNOPQRSTUVWXYZ abcdefghijklmnopqrstuvwxyz 0123456789 ";
            var randomString = new StringBuilder();

            for (var i = 0; i < length; i++)
            {
                var index = _random.Next(chars.Length);
                randomString.Append(chars[index]);
            }

            return randomString.ToString();
        }

        private object GetRandomMockValueForNonReferenceType(FieldInfo field)
        {
            switch (field.DataType)
            {
                case "textarea":
                case "string":
                    var length = field.Length;
                    // Length is a random 0 to 94 percent of the field's maximum, rounded up: a
                    // field of length 80 with a draw of 50 gives 40 characters, and a draw of 0
                    // gives an empty string.
                    var randomLength = Math.Ceiling(_random.Next(0, 95) / 100f * length);
                    return GetRandomString(randomLength) ?? "";
                case "boolean":
                case "checkbox":
                    // True and false come up with even odds.
                    return _random.Next(100) < 50;
                case "email":
                    return $"email{GetRandomString(5)}{_random.Next(9999)}@mock.com";
                case "url":
                    return "http://" + GetRandomString(10) + ".com";
                case "int":
                case "double":
                case "currency":
                case "phone":
                    // Eight random digits parsed as an int give 0 to 99999999, which fits in int;
                    // leading zeros drop, so 00001234 becomes 1234.
                    return Int32.Parse(GetRandomString(8, true) ?? "");
                case "percent":
                    // Two random digits give a value from 0 to 99.
                    return Int32.Parse(GetRandomString(2, true) ?? "");
                case "date":
                    // A random whole-day offset inside the span, starting at the minimum date.
                    var diffDatesBetween = _maximumDate - _minimumDate;
                    var randomPastDate = (int) diffDatesBetween.TotalDays;
                    return _minimumDate.AddDays(_random.Next(randomPastDate));
                case "datetime":
                    var diffDatetimessBetween = _maximumDate - _minimumDate;
                    var randomPastDateTime = (int) diffDatetimessBetween.TotalDays;
                    var result = _minimumDate.AddDays(_random.Next(randomPastDateTime));
                    // Adds up to 86399 seconds, so the value lands at a random time within the
                    // chosen day.
                    return result.AddSeconds(_random.Next(86400));
                // Unlisted data types get null.
                default:
                    return null;
            }
        }

        private ReferenceObject GetRandomRecordForReferenceType(List<string> referenceTypes)
        {
            // When a reference field allows several target types, one is picked at random on each
            // call.
            var referenceObjectType = referenceTypes[_random.Next(referenceTypes.Count)];
            switch (referenceObjectType)
            {
                case "Account":
                    // Account references draw from contacts of type Company; the id list is read
                    // once, shuffled, and cached on the instance.
                    if (_accountIds == null)
                    {
                        using (var dbContext = new ContentDbContext())
                        {
                            _accountIds = dbContext.ZCONTACT
                                .Where(x => x.ZTYPE == "Company")
                                .OrderBy(x => Guid.NewGuid())
                                .Select(x => x.ZRECORDID).ToList();
                        }
                    }
                    // An empty cached list yields null instead of a reference.
                    if (_accountIds.Count > 0)
                    {
                        var record = _accountIds[_random.Next(_accountIds.Count)];
                        return new ReferenceObject(referenceObjectType, record);
                    }
                    return null;

                case "Contact":
                    // Contact references draw from contacts of type Person, cached the same way.
                    if (_contactIds == null)
                    {
                        using (var dbContext = new ContentDbContext())
                        {
                            _contactIds = dbContext.ZCONTACT
                                .Where(x => x.ZTYPE == "Person")
                                .OrderBy(x => Guid.NewGuid())
                                .Select(x => x.ZRECORDID).ToList();
                        }
                    }
                    if (_contactIds.Count > 0)
                    {
                        var record = _contactIds[_random.Next(_contactIds.Count)];
                        return new ReferenceObject(referenceObjectType, record);
                    }
                    return null;

                case "Lead":
                    // Lead references draw from contacts of type Lead, cached the same way.
                    if (_leadIds == null)
                    {
                        using (var dbContext = new ContentDbContext())
                        {
                            _leadIds = dbContext.ZCONTACT
                                .Where(x => x.ZTYPE == "Lead")
                                .OrderBy(x => Guid.NewGuid())
                                .Select(x => x.ZRECORDID).ToList();
                        }
                    }
                    if (_leadIds.Count > 0)
                    {
                        var record = _leadIds[_random.Next(_leadIds.Count)];
                        return new ReferenceObject(referenceObjectType, record);
                    }
                    return null;

                case "User":
                    // User references draw from the identifiers in the user table, cached the same
                    // way.
                    if (_userIds == null)
                    {
                        using (var dbContext = new ContentDbContext())
                        {
                            _userIds = dbContext.ZSALESFORCEUSER
                                .OrderBy(x => Guid.NewGuid())
                                .Select(x => x.ZIDENTIFIER).ToList();
                        }
                    }
                    if (_userIds.Count > 0)
                    {
                        var record = _userIds[_random.Next(_userIds.Count)];
                        return new ReferenceObject(referenceObjectType, record);
                    }
                    return null;

                case "Opportunity":
                    // Opportunity references draw from stored opportunity identifiers, cached the
                    // same way.
                    if (_opptyIds == null)
                    {
                        using (var dbContext = new ContentDbContext())
                        {
                            _opptyIds = dbContext.ZOPPORTUNITY
                                .OrderBy(x => Guid.NewGuid())
                                .Select(x => x.ZIDENTIFIER).ToList();
                        }
                    }
                    if (_opptyIds.Count > 0)
                    {
                        var record = _opptyIds[_random.Next(_opptyIds.Count)];
                        return new ReferenceObject(referenceObjectType, record);
                    }
                    return null;
                default:
                    // Other target types are logged at debug level and get no reference.
                    _logger.Debug(referenceObjectType + " Unknown ReferenceType RecordId" + (_random.NextDouble() * 12345));
                    return null;
            }
        }

        /// <summary>
        /// Turns a field value into stored text: null gives an empty string, a string is wrapped in
        /// double quotes, true becomes 1 and false 0, an empty array gives null and any other token
        /// uses its own text.
        /// </summary>
        internal static string GetValueString(JToken token)
        {
            if (token == null)
            {
                return string.Empty;
            }

            switch (token.Type)
            {
                case JTokenType.String:
                    return "\"" + token.ToString() + "\"";
                case JTokenType.Boolean:
                    return token.ToObject<int>().ToString();
                case JTokenType.Array:
                    return token.HasValues ? token.ToString() : null;
                default:
                    return token.ToString();
            }
        }

        /// <summary>
        /// Removes the suffix once from the end when it is present and otherwise returns the text
        /// unchanged, so Owner_velririx becomes Owner and Owner stays Owner.
        /// </summary>
        internal static string CutOffSuffix(string text, string suffix)
        {
            if (!text.EndsWith(suffix))
            {
                return text;
            }

            return text.Substring(0, text.Length - suffix.Length);
        }
    }
}
