/*
 * Provides the shared base for contact records. Addresses, emails, phones and relationships live
 * in named child tables of the underlying model object, and the class exposes them both as lists
 * and as flat property keys such as BillingCity or a phone key. A static map, built once, turns
 * each flat address key into an address key plus a component. GetProperty and SetProperty send
 * those keys, and fields whose metadata type is phone, email, phonegroup or emailgroup, to the
 * child tables instead of the plain property store. FromJson reads a server record, accepts flags
 * as booleans or integers, and merges incoming address, email and phone arrays through the
 * OnSet...List diff routines, which report each inserted, updated and deleted row to the property
 * change listeners. ToJson writes the flattened per-prefix fields and the JSON arrays, and
 * BeforeSave rebuilds relationships from reference keys and refreshes the sort key and section
 * name.
 */
using Shared.Metadata;
using Shared.Models.CoreModel;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Models.ActivityItem;
using Shared.Constants;
using Shared.Contact;

using Shared.Metadata;
using Shared.Utils;

using System.Collections.Generic;
using Support;
using System.Threading.Tasks;
using System.Linq;

namespace Shared.Models.Model
{
    /// <summary>
    /// Implements IContact and IReferenceable on top of AbstractModelObject. Subclasses must supply
    /// the two opportunity lookups and may override the supported address types, initials,
    /// merged-contact check and source check.
    /// </summary>
    public abstract class AbstractContact : AbstractModelObject, IContact, IReferenceable
    {
        // Fields that are kept in the DB after unsync
        public bool? _hasAddress;
        /// <summary>
        /// Set by SetEmailList from whether the list has any entry, and by FromJson from a boolean
        /// or integer HasEmail. Unlike the nullable address flag above, it cannot be unknown and
        /// defaults to false.
        /// </summary>
        public bool _hasEmail;
        public int? _version;
        /// <summary>
        /// IsDeviceOnly answers true whenever this string holds any non-empty text.
        /// </summary>
        public string _mergedContact;
        public int? _z3MergedContact;
        public int? _source;
        public string _company;
        /// <summary>
        /// Filled by FromJson from VisitedAt, LastViewedDate or LastReferencedDate, read as Unix
        /// seconds. The first of these that holds a valid long wins.
        /// </summary>
        public DateTime? _visitedAt;
        /// <summary>
        /// GetPhotoURL and SetPhotoURL go through the SmallPhotoUrl property, not through this
        /// field.
        /// </summary>
        public string _photoUrl;
        /// <summary>
        /// GetSectionName and UpdateSortKeyAndSectionName use the SectionName property, and the
        /// sort key methods use the SortKey property, not these fields.
        /// </summary>
        public string _sectionName;
        public string _sortKey;
        public string _syncErrorCode;
        public string _syncErrorFields;
        public string _syncErrorMessage;
        public string _syncStatus;
        public string _velririxType;

        // Fields that are hidden on the details page but deleted after unsync
        public string _name;
        /// <summary>
        /// FromJson sets this to the CompanyName text, or to an empty string when the token is
        /// present but is not a JSON string.
        /// </summary>
        public string _companyName;
        public string _firstName;
        public string _jobTitle;
        public string _lastName;
        public int? _needsSync;

        // Modified date, needed for creating new record
        public DateTime? _localModifiedDate;
        /// <summary>
        /// A non-empty value marks this contact as an original that belongs to a merged contact.
        /// IsOriginalContact tests exactly that.
        /// </summary>
        private string _mergedContactRecordId;
        public List<IContact> originalContacts = new List<IContact>();  // we need to track original merged contacts so their IDs don't get lost
        protected IMergedContact mergedContactObject = null; // cached source of truth for the MergedContact

        /// <summary>
        /// Maps each flat address key to a pair of (address key, component). It is built once in
        /// the static constructor and never changes afterwards, so every instance reads the same
        /// map.
        /// </summary>
        private static ImmutableDictionary<string, Tuple<string, string>> AddressFieldKeyMap { get; }

        /// <summary>
        /// Runs once, before the type is first used. For the field City it adds City→(Address,
        /// City), OtherCity→(OtherAddress, City), and likewise MailingCity, BillingCity and
        /// ShippingCity. Seven fields times five prefixes gives 35 keys. Dictionary.Add throws on a
        /// repeated key, and the distinct prefixes keep every generated key different.
        /// </summary>
        static AbstractContact()
        {
            List<string> addressFields = new List<string> { "City", "Street", "State", "Country", "PostalCode", "Longitude", "Latitude" };
            Dictionary<string, Tuple<string, string>> map = new Dictionary<string, Tuple<string, string>>();
            foreach (string field in addressFields)
            {
                map.Add(field, Tuple.Create("Address", field));
                map.Add("Other" + field, Tuple.Create("OtherAddress", field));
                map.Add("Mailing" + field, Tuple.Create("MailingAddress", field));
                map.Add("Billing" + field, Tuple.Create("BillingAddress", field));
                map.Add("Shipping" + field, Tuple.Create("ShippingAddress", field));
            }
            AddressFieldKeyMap = map.ToImmutableDictionary();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException("AbstractContact: No one should be calling GetObjectData() directly!");
        }
        /// <summary>
        /// Every new contact starts with is_favorite set to false, which IsFavorite relies on when
        /// it casts the stored value to bool. The call goes through this class's SetProperty
        /// override, so NotifyBeforePropertyChange and the metadata lookup already run during
        /// construction.
        /// </summary>
        protected AbstractContact(ModelConstants.VelririxObjectType type) : base(new StandardObjectType(type))
        {
            SetProperty("is_favorite", false);
        }

        public virtual string GetMergedContactRecordId()
        {
            return _mergedContactRecordId;
        }

        public virtual void SetMergedContactRecordId(string value)
        {
			_mergedContactRecordId = value;
        }

        public IMergedContact GetMergedContact()
        {
            throw new NotImplementedException();
        }

        public abstract Task<IEnumerable<OpportunityLite>> GetRelatedOpportunity();

        public abstract Task<IEnumerable<OpportunityLite>> GetMasterAccountRelatedOpportunities();

        public virtual List<Address> GetCopyOfAddressList()
        {
            return GetCopyOfChildTable<Address>("addresses");
        }
        /// <summary>
        /// Replaces the whole addresses child table and keeps _hasAddress in step with it; an empty
        /// list sets the flag to false. A null list is not accepted, because Any() throws on a null
        /// source.
        /// </summary>
        public void SetAddressList(List<Address> addressList)
        {
            SetChildTable<Address>("addresses", addressList);
            _hasAddress = addressList.Any();
        }

        public virtual List<Email> GetCopyOfEmailList()
        {
            return GetCopyOfChildTable<Email>("emails");
        }
        /// <summary>
        /// Same pattern as SetAddressList: the emails table is replaced, and _hasEmail follows
        /// whether any entry was given.
        /// </summary>
        public void SetEmailList(List<Email> emailList)
        {
            SetChildTable<Email>("emails", emailList);
            _hasEmail = emailList.Any();
        }

        public bool? GetHasAddress()
        {
            return _hasAddress;
        }

        public void SetHasAddress(bool? value)
        {
            _hasAddress = value;
        }

        public bool GetHasEmail()
        {
            return this._hasEmail;
        }

        public void SetHasEmail(bool value)
        {
            this._hasEmail = value;
        }

        /// <summary>
        /// Casts the stored value straight to bool, so it depends on is_favorite holding a boolean.
        /// The constructor and FromJson both store one.
        /// </summary>
        public bool IsFavorite()
        {
            return (bool)GetProperty("is_favorite", "boolean");
        }
        public void SetIsFavorite(bool value)
        {
            SetProperty("is_favorite", value);
        }

        public virtual string GetInitials()
        {
            return String.Empty;
        }

        public void SetIsHidden(bool hidden)
        {
            SetProperty("is_hidden", hidden);
        }

        public virtual bool IsMergedContact()
        {
            return false;
        }

        /// <summary>
        /// Only checks whether a merged-contact record id was stored. It is independent of
        /// IsMergedContact, which this base class always answers false.
        /// </summary>
        public bool IsOriginalContact()
        {
            return !string.IsNullOrEmpty(_mergedContactRecordId);
        }

        /// <summary>
        /// Decides in stages. First, the contact's own source type answers true when it is
        /// SalesForce or EvleVex. Then, only if a current CRM source is known, the answer is true
        /// when that source's id is in the push-to list or the pushed-from list. For example, a
        /// contact with no source id but a push-to list of [4] answers true when the current CRM
        /// source id is 4. Without a SourcesProvider, every stage falls through to false.
        /// </summary>
        public virtual bool IsSalesforce()
        {
            int? sid = GetSourceId();
            // A missing source id or a missing provider leaves sourceType null, so the first check
            // is skipped rather than failing.
            SharedConstants.SourceType? sourceType = sid.HasValue ? this.SourcesProvider?.GetSourceTypeById(sid.Value) : null;

            if (sourceType.HasValue)
            {
                if (SharedConstants.SourceType.SalesForce == sourceType || SharedConstants.SourceType.EvleVex == sourceType)
                {
                    return true;
                }
            }
            Source source = this.SourcesProvider?.CurrentCrmSource;
            if (source == null)
            {
                // This is not really an error
                return false;
            }
            // The is-pattern tests both for null and for the List<int> type, so a missing or
            // differently typed value simply moves on to the next check.
            if (GetPushToSourceId() is List<int> pushToSourceId)
            {
                if (pushToSourceId.Contains(source.Id))
                {
                    return true;
                }
            }
            if (GetPushedSourceId() is List<int> pushedFromSourceId)
            {
                if (pushedFromSourceId.Contains(source.Id))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual List<Phone> GetCopyOfPhoneList()
        {
            return GetCopyOfChildTable<Phone>("phones");
        }
        public void SetPhoneList(List<Phone> phoneList)
        {
            SetChildTable<Phone>("phones", phoneList);
        }

        public string GetPhotoURL()
        {
            // Read with the url data type; any non-null result is converted to a string.
            return this.GetProperty("SmallPhotoUrl", "url")?.ToString();
        }
        public void SetPhotoURL(string value)
        {
            this.SetProperty("SmallPhotoUrl", value);
        }

        public string GetSectionName()
        {
            return this.GetProperty("SectionName", (string)null)?.ToString();
        }
        public void SetSectionName(string sectionName)
        {
            this.SetProperty("SectionName", sectionName);
        }

        public string GetSortKey()
        {
            return this.GetProperty("SortKey", (string)null)?.ToString();
        }
        public void SetSortKey(string sortKey)
        {
            this.SetProperty("SortKey", sortKey);
        }

        /// <summary>
        /// Hides the base member with new and only forwards to it. Calls made through a base-typed
        /// reference bind to the base member, not to this one.
        /// </summary>
        public new int? GetSourceId()
        {
            return base.GetSourceId();
        }
        public new void SetSourceId(int? value)
        {
            base.SetSourceId(value);
        }

        /// <summary>
        /// Builds flat field names by stripping "Address" from each supported type name and
        /// appending each component in Address.ADDRESS_COMPONENTS. With the default types,
        /// BillingAddress becomes Billing, and a City component gives BillingCity. The Contains
        /// check keeps the result free of repeats if two types reduce to the same prefix.
        /// </summary>
        public List<string> GetSupportedAddressFieldNames()
        {
            {
                List<string> result = new List<string>();

                var supportedAddresses = this.GetSupportedAddressTypes();
                foreach (var addr in supportedAddresses)
                {
                    string name = addr.ToString().Replace("Address", String.Empty);
                    foreach (var field in Shared.Models.Model.Address.ADDRESS_COMPONENTS)
                    {
                        string addrField = name + field;
                        if (!result.Contains(addrField))
                        {
                            result.Add(addrField);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// The default set is billing plus shipping. An override here also changes what
        /// GetSupportedAddressFieldNames returns.
        /// </summary>
        public virtual ModelConstants.AddressType[] GetSupportedAddressTypes()
        {
            return new ModelConstants.AddressType[] { ModelConstants.AddressType.BillingAddress, ModelConstants.AddressType.ShippingAddress };
        }

        /// <summary>
        /// Drops empty addresses and any address whose single-line text or geocode has already been
        /// seen. Two addresses count as the same when the text matches, or when both are geocoded
        /// to the same latitude and longitude. For example, if A is "1 Main St" at 10x20 and B is
        /// "1 Main Street" also at 10x20, B is skipped because the key 10x20 is already recorded.
        /// Survivors are sorted by CompletenessScore in ascending order. OrderBy is stable, so
        /// equal scores keep their list order.
        /// </summary>
        public List<Address> GetUniqueAddresses()
        {
            {
                List<Address> list = GetCopyOfAddressList();

                List<string> alreadyProcessedAddresses = new List<string>();
                List<Address> uniqueAddys = new List<Address>();
                foreach (var addy in list)
                {
                    if (addy.IsEmpty())
                    {
                        continue;
                    }
                    string so = addy.GetSingleLineAddress();
                    // Latitude and longitude are joined with "x" into one string key. An address
                    // that is not geocoded gets a null key and is matched by its text alone.
                    string ll = addy.IsGeocoded() ? (addy.GetLatitudeAsString() + "x" + addy.GetLongitudeAsString()) : null;
                    if (!alreadyProcessedAddresses.Contains(so) && (ll == null || !alreadyProcessedAddresses.Contains(ll)))
                    {
                        uniqueAddys.Add(addy);
                        alreadyProcessedAddresses.Add(so);
                        if (ll != null)
                        {
                            alreadyProcessedAddresses.Add(ll);
                        }
                    }
                }
                return uniqueAddys.OrderBy(i => i.CompletenessScore()).ToList();
            }
        }

        public List<Email> GetUniqueEmails()
        {
            {
                List<Email> list = GetCopyOfEmailList();
                List<string> alreadyProcessedEmails = new List<string>();
                List<Email> uniqueEmails = new List<Email>();
                foreach (var email in list)
                {
                    if (string.IsNullOrWhiteSpace(email.GetEmailValue()))
                    {
                        continue;
                    }
                    string normalized = email.GetEmailValue().ToLowerInvariant();
                    if (!alreadyProcessedEmails.Contains(normalized))
                    {
                        uniqueEmails.Add(email);
                        alreadyProcessedEmails.Add(normalized);
                    }
                }

                return uniqueEmails;
            }
        }

        /// <summary>
        /// Keeps the first phone for each raw number and for each normalized number. Both forms go
        /// into one seen-list, so a later phone is dropped when its raw or normalized form equals
        /// any form already seen. For example, if "+1 555 0100" has normalized value N and a later
        /// "5550100" also has N, the later phone is skipped at the norm check. Its raw form has
        /// already been recorded by then, so it still blocks later phones with that raw number.
        /// </summary>
        public List<Phone> GetUniquePhones()
        {
            {
                var list = GetCopyOfPhoneList();
                List<string> alreadyProcessedPhones = new List<string>();
                List<Phone> uniquePhones = new List<Phone>();
                foreach (var phone in list)
                {
                    if (string.IsNullOrWhiteSpace(phone.GetPhoneNumber()))
                    {
                        continue;
                    }
                    var number = phone.GetPhoneNumber();
                    if (!alreadyProcessedPhones.Contains(number))
                    {
                        alreadyProcessedPhones.Add(number);
                        var normNumber = phone.GetPhoneNormNumber();
                        // The normalized form is tracked only when it is non-blank and differs
                        // from the raw number, because an equal value was just added.
                        if (!string.IsNullOrWhiteSpace(normNumber) && !number.Equals(normNumber))
                        {
                            if (alreadyProcessedPhones.Contains(normNumber))
                            {
                                // Facts with the same norm phone number.
                                continue;
                            }
                            alreadyProcessedPhones.Add(normNumber);
                        }
                        uniquePhones.Add(phone);
                    }
                }
                return uniquePhones;
            }
        }

        /// <summary>
        /// BeforeSave rebuilds this table from the reference keys on every save, so rows written
        /// through SetRelationships can be replaced then.
        /// </summary>
        public List<ContactRelationship> GetRelationships()
        {
            return GetCopyOfChildTable<ContactRelationship>("relationships");
        }
        public void SetRelationships(List<ContactRelationship> relations)
        {
            SetChildTable<ContactRelationship>("relationships", relations);
        }

        public DateTime? GetVisitedAt()
        {
            return _visitedAt;
        }
        public void SetVisitedAt(DateTime? value)
        {
            _visitedAt = value;
        }

        /// <summary>
        /// Returns all 35 flat address keys from the static map. The order is the immutable
        /// dictionary's enumeration order, which is not guaranteed to follow the order in which the
        /// keys were added.
        /// </summary>
        public List<string> GetAddressFieldsName()
        {
            return AddressFieldKeyMap.Keys.ToList();
        }

        /// <summary>
        /// Fetches the activity items tied to this contact's record id through the parent client's
        /// repository factory, so a parent client service must be available.
        /// </summary>
        public virtual async Task<VelririxActivityItem[]> GetRelatedActivity()
        {
            return await ClientServiceProvider.GetParent().RepoFactory.GetActivityItemRepository().GetContactRelatedItems(GetRecordId());
        }

        protected IList<string> AfterLoadFully()
        {
            return base.AfterLoadFully();
        }

        /// <summary>
        /// Runs the base preparation, refreshes the sort key and section, and then rebuilds the
        /// relationships table from every reference key whose value yields a ReferenceObject.
        /// Writing the child table can set the changed flag, so the flag is read before the write
        /// and reset afterwards when it was clear. Without that step, every save would look like an
        /// edit.
        /// </summary>
        public override void BeforeSave()
        {
            base.BeforeSave();
            UpdateSortKeyAndSectionName();

            // create the contact relationship from the reference keys
            List<ContactRelationship> relationships = new List<ContactRelationship>();
            foreach (string refKey in GetReferenceKeys())
            {
                ReferenceObject r = ReferenceObject.Create(GetProperty(refKey));
                if (r != null)
                {
                    // The relationship name is the reference key with its suffix removed by
                    // RemoveUnderscoreVelririxSuffix. The target type and id come from the parsed
                    // reference.
                    relationships.Add(new ContactRelationship(GetRecordId(), RemoveUnderscoreVelririxSuffix(refKey), r.GetVelririxType(), r.GetIdentifier()));
                }
            }

            bool anyPropertiesChanged = AnyPropertiesChanged();
            SetChildTable<ContactRelationship>("relationships", relationships);
            if (!anyPropertiesChanged)
            {
                ResetAnyPropertiesChanged();
            }
        }

        /// <summary>
        /// Lets the base load the record, then applies the contact fields from its data object; if
        /// there is no data object, nothing more happens. Flags may arrive as JSON booleans or
        /// integers, where non-zero means true. Each field is touched only when its token is not
        /// empty, so absent keys keep their current values. Address, email and phone arrays are
        /// merged into the current tables through the OnSet...List routines, which send change
        /// notifications, rather than being replaced outright.
        /// </summary>
        public new void FromJson(JObject record)
        {
            base.FromJson(record);
            JObject data = JsonUtils.GetAsJObject(record, "data");
            if (data == null)
            {
                return;
            }

            if (!(JsonUtils.IsEmpty(data["HasAddress"])))
            {
                // Reset first, so a token of any other type, such as a string, leaves the flag
                // null. HasEmail below falls back to false in the same case.
                _hasAddress = null;
                JToken value = data["HasAddress"];
                if (JTokenType.Boolean == value.Type)
                {
                    _hasAddress = value.ToObject<bool?>();
                }
                else
                {
                    if (JTokenType.Integer == value.Type)
                    {
                        _hasAddress = value.ToObject<int?>() != 0;
                    }
                }
                this.SetHasAddress(_hasAddress);
            }

            if (!(JsonUtils.IsEmpty(data["HasEmail"])))
            {
                _hasEmail = false;
                JToken value = data["HasEmail"];
                if (JTokenType.Boolean == value.Type)
                {
                    _hasEmail = value.ToObject<bool>();
                }
                else
                {
                    if (JTokenType.Integer == value.Type)
                    {
                        _hasEmail = value.ToObject<int>() != 0;
                    }
                }
                this.SetHasEmail(_hasEmail);
            }

            if (!(JsonUtils.IsEmpty(data["is_favorite"])))
            {
                bool is_favorite = false;
                JToken value = data["is_favorite"];
                if (JTokenType.Boolean == value.Type)
                {
                    is_favorite = value.ToObject<bool>();
                }
                else
                {
                    if (JTokenType.Integer == value.Type)
                    {
                        is_favorite = value.ToObject<int>() != 0;
                    }
                }
                this.SetIsFavorite(is_favorite);
            }

            if (!(JsonUtils.IsEmpty(data["is_hidden"])))
            {
                // Defaults to true when the token is neither a boolean nor an integer, whereas
                // is_favorite defaults to false.
                bool isHidden = true;
                JToken value = data["is_hidden"];
                if (JTokenType.Boolean == value.Type)
                {
                    isHidden = value.ToObject<bool>();
                }
                else
                {
                    if (JTokenType.Integer == value.Type)
                    {
                        isHidden = value.ToObject<int>() != 0;
                    }
                }
                this.SetIsHidden(isHidden);
            }

            if (!(JsonUtils.IsEmpty(data[SharedConstants.FIELD_OWNERID_VELRIRIX])))
            {
                var value = data[SharedConstants.FIELD_OWNERID_VELRIRIX];
                if (value != null && value.IsNullOrEmpty())
                {
                    SetReference(SharedConstants.FIELD_OWNERID_VELRIRIX, null).GetAwaiter().GetResult();
                }
            }

            if (!(JsonUtils.IsEmpty(data[SharedConstants.FIELD_CREATED_DATE])))
            {
                if (data[SharedConstants.FIELD_CREATED_DATE] is JToken value)
                {
                    if (value.IsNullOrEmpty())
                    {
                        SetLastModifiedDate(null);
                    }
                    else
                    {
                        var valTimeStamp = data[SharedConstants.FIELD_CREATED_DATE];
                        // The server sends the created date as Unix seconds. The explicit cast to
                        // long throws if the token cannot be converted to a number.
                        var serverModifiedTimeUnitDate = DateUtils.UnixTimeSecondsToDateTime((long)valTimeStamp);
                        SetProperty(SharedConstants.FIELD_CREATED_DATE, serverModifiedTimeUnitDate);
                    }
                }
            }

            if (!JsonUtils.IsEmpty(data["local_modified_date"]))
            {
                if ((data["local_modified_date"] is JToken value))
                {
                    this._localModifiedDate = null;
                    if (!value.IsNullOrEmpty())
                    {
                        // The value is treated as a tick count, in 100-nanosecond units, as the
                        // DateTime(long) constructor expects, not as Unix seconds like the created
                        // date. The last modified date then follows it, including when it is null.
                        this._localModifiedDate = new DateTime((long)data["local_modified_date"]);
                    }

                    this.SetLastModifiedDate(this._localModifiedDate);
                }
            }

            if (!(JsonUtils.IsEmpty(data["CompanyName"])))
            {
                var value = data["CompanyName"];
                this._companyName = value.Type == JTokenType.String ? value.ToObject<string>() : string.Empty;
            }

            // Load addresses
            if (!(JsonUtils.IsEmpty(data["addresses_velririx"])))
            {
                // The token is turned into text and parsed, then its text is deserialized as a
                // list. This accepts both an embedded JSON array and a string that holds array
                // text. A parse result of null is skipped.
                var obj = JsonConvert.DeserializeObject(data["addresses_velririx"].ToString());
                if (obj != null)
                {
                    // If the list cannot be produced, InvalidOperationException is thrown.
                    // Otherwise the merge reports each change, and HasAddress follows whether the
                    // incoming array had entries.
                    var addressArray = JsonConvert.DeserializeObject<List<Address>>(obj.ToString()) ?? throw new InvalidOperationException();
                    OnSetAddressList(addressArray);
                    SetHasAddress(addressArray.Any());
                }
            }
            else
            {
                // When the data has no address array, the addresses already held are passed
                // through the merge again. Empty entries are dropped, the rest come back as
                // unchanged, and HasAddress is set to true.
                if (GetCopyOfAddressList().Any())
                {
                    var tempList = new List<Address>(GetCopyOfAddressList());
                    OnSetAddressList(tempList);
                    SetHasAddress(true);
                }
            }

            // Load emails
            if (!(JsonUtils.IsEmpty(data["emails_velririx"])))
            {
                var obj = JsonConvert.DeserializeObject(data["emails_velririx"].ToString());
                if (obj != null)
                {
                    var emailArray = JsonConvert.DeserializeObject<List<Email>>(obj.ToString()) ?? throw new InvalidOperationException();
                    OnSetEmailList(emailArray);
                    SetHasEmail(emailArray.Any());
                }
            }

            // Load phones
            if (!(JsonUtils.IsEmpty(data["phones_velririx"])))
            {
                var obj = JsonConvert.DeserializeObject(data["phones_velririx"].ToString());
                if (obj != null)
                {
                    var phoneArray = JsonConvert.DeserializeObject<List<Phone>>(obj.ToString()) ?? throw new InvalidOperationException();
                    OnSetPhoneList(phoneArray);
                }
            }

            // The sort key and section are rebuilt only when either one is missing, so values that
            // came from the server are kept.
            if (String.IsNullOrWhiteSpace(GetSortKey()) || String.IsNullOrWhiteSpace(GetSectionName()))
            {
                UpdateSortKeyAndSectionName();
            }

            // VisitedAt takes precedence over LastViewedDate, which takes precedence over
            // LastReferencedDate. Each is read as Unix seconds. If none holds a valid long, the
            // visited time is left as it was.
            if (JsonUtils.IsValidLong(data["VisitedAt"]))
            {
                var visitedAt = data["VisitedAt"]?.ToString();
                if (long.TryParse(visitedAt, out long seconds))
                {
                    DateTime? visited_at = DateUtils.UnixTimeSecondsToDateTime(seconds);
                    this.SetVisitedAt(visited_at);
                }
            }
            else if (JsonUtils.IsValidLong(data["LastViewedDate"]))
            {
                var lastViewedDate = data["LastViewedDate"]?.ToString();
                if (long.TryParse(lastViewedDate, out long seconds))
                {
                    DateTime? visited_at = DateUtils.UnixTimeSecondsToDateTime(seconds);
                    this.SetVisitedAt(visited_at);
                }
            }
            else if (JsonUtils.IsValidLong(data["LastReferencedDate"]))
            {
                var lastReferencedDate = data["LastReferencedDate"]?.ToString();
                if (long.TryParse(lastReferencedDate, out long seconds))
                {
                    DateTime? visited_at = DateUtils.UnixTimeSecondsToDateTime(seconds);
                    this.SetVisitedAt(visited_at);
                }
            }
        }
        /// <summary>
        /// Starts from the base serialization and rewrites its data object. For contacts that
        /// IsSalesforce rejects, the owner, creator, modifier and date fields are removed. Every
        /// mapped address key and every numbered street key is first set to null. Then each
        /// address, email and phone writes a flat field named after its key or label, plus an entry
        /// in the matching *_velririx array.
        /// </summary>
        public new JObject ToJson()
        {
            var record = base.ToJson();

            var data = JsonUtils.GetAsJObject(record, "data");
            if (!IsSalesforce())
            {
                data.Remove(SharedConstants.FIELD_OWNERID_VELRIRIX);
                data.Remove(SharedConstants.FIELD_CREATED_BY_VELRIRIX);
                data.Remove(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX);
                data.Remove(SharedConstants.FIELD_CREATED_DATE);
                data.Remove(SharedConstants.FIELD_LAST_MODIFIED_DATE);
            }

            List<string> parsedAddressElements = new List<string>() { "OtherStreet1", "OtherStreet2", "OtherStreet3", "MailingStreet1", "MailingStreet2", "MailingStreet3", "BillingStreet1", "BillingStreet2", "BillingStreet3", "ShippingStreet1", "ShippingStreet2", "ShippingStreet3" };
            foreach (var addressComponent in parsedAddressElements)
            {
                data[addressComponent] = null;
            }

            // Save mapping those fields from our CRM schema
            foreach (var addressField in AddressFieldKeyMap.Keys)
            {
                data[addressField] = null;
            }

            // Addresses
            var addresses = this.GetAddressListReadOnly();
            var addressesObject = new JArray();
            if (addresses.Any())
            {
                foreach (var address in addresses)
                {
                    dynamic jsonAddress = new JObject();
                    string prefix = string.Empty;
                    // The flat-field prefix is whatever comes before "Address", matched
                    // case-insensitively, in the key, or in the label when there is no key. Key
                    // BillingAddress gives the prefix Billing, so the city goes to BillingCity.
                    // Key Address gives an empty prefix and plain City. A label without "Address"
                    // also gives an empty prefix.
                    if (!String.IsNullOrWhiteSpace(address.GetKey()))
                    {
                        jsonAddress.key = address.GetKey();
                        int index = address.GetKey().IndexOf("Address", StringComparison.OrdinalIgnoreCase);
                        if (index != -1)
                        {
                            prefix = address.GetKey().Substring(0, index);
                        }
                    }
                    else
                    {
                        jsonAddress.label = address.GetLabel();
                        int index = address.GetLabel().IndexOf("Address", StringComparison.OrdinalIgnoreCase);
                        if (index != -1)
                        {
                            prefix = address.GetLabel().Substring(0, index);
                        }
                    }
                    // Array entries leave out blank components, while the flat fields are written
                    // even when their value is null.
                    if (!String.IsNullOrWhiteSpace(address.GetStreet1()))
                    {
                        jsonAddress.Street = address.GetStreet1();
                    }
                    data[prefix + "Street"] = address.GetStreet1();
                    if (!String.IsNullOrWhiteSpace(address.GetStreet2()))
                    {
                        jsonAddress.Street2 = address.GetStreet2();
                    }
                    data[prefix + "Street2"] = address.GetStreet2();
                    if (!String.IsNullOrWhiteSpace(address.GetStreet3()))
                    {
                        jsonAddress.Street3 = address.GetStreet3();
                    }
                    if (!String.IsNullOrWhiteSpace(address.GetCity()))
                    {
                        jsonAddress.City = address.GetCity();
                    }
                    data[prefix + "City"] = address.GetCity();
                    if (!String.IsNullOrWhiteSpace(address.GetState()))
                    {
                        jsonAddress.State = address.GetState();
                    }
                    data[prefix + "State"] = address.GetState();
                    if (!String.IsNullOrWhiteSpace(address.GetCountry()))
                    {
                        jsonAddress.Country = address.GetCountry();
                    }
                    data[prefix + "Country"] = address.GetCountry();
                    if (address.GetLatitude().HasValue)
                    {
                        jsonAddress.Latitude = address.GetLatitude();
                        data[prefix + "Latitude"] = address.GetLatitude();
                    }
                    if (address.GetLongitude().HasValue)
                    {
                        jsonAddress.Longitude = address.GetLongitude();
                    }
                    data[prefix + "Longitude"] = address.GetLongitude();
                    if (!String.IsNullOrWhiteSpace(address.GetPostalCode()))
                    {
                        jsonAddress.PostalCode = address.GetPostalCode();
                    }
                    data[prefix + "PostalCode"] = address.GetPostalCode();
                    addressesObject.Add(jsonAddress);
                }
            }
            // The array is written even when it is empty.
            data["addresses_velririx"] = addressesObject;

            // Emails
            var emails = this.GetEmailListReadOnly();
            var emailsObject = new JArray();
            if (emails.Any())
            {
                foreach (var email in emails)
                {
                    dynamic jsonEmail = new JObject();
                    string emailKey;
                    if (!String.IsNullOrWhiteSpace(email.GetKey()))
                    {
                        jsonEmail.key = email.GetKey();
                        emailKey = email.GetKey();
                    }
                    else
                    {
                        jsonEmail.label = email.GetLabel();
                        emailKey = email.GetLabel();
                    }
                    // Only emails that have a value go into the array, but the flat field named by
                    // the key or label is always written, possibly as null.
                    if (!String.IsNullOrWhiteSpace(email.GetEmailValue()))
                    {
                        jsonEmail.value = email.GetEmailValue();
                        emailsObject.Add(jsonEmail);
                    }
                    data[emailKey] = email.GetEmailValue();
                }
            }
            data["emails_velririx"] = emailsObject;

            // Phones
            var phones = this.GetPhoneListReadOnly();
            var phonesObject = new JArray();
            if (phones.Any())
            {
                foreach (var phone in phones)
                {
                    // Phones use the same scheme as emails: the key when present, otherwise the
                    // label, names both the array entry and the flat field.
                    dynamic jsonPhone = new JObject();
                    string phoneKey;
                    if (!String.IsNullOrWhiteSpace(phone.GetKey()))
                    {
                        jsonPhone.key = phone.GetKey();
                        phoneKey = phone.GetKey();
                    }
                    else
                    {
                        jsonPhone.label = phone.GetLabel();
                        phoneKey = phone.GetLabel();
                    }
                    if (!String.IsNullOrWhiteSpace(phone.GetPhoneNumber()))
                    {
                        jsonPhone.value = phone.GetPhoneNumber();
                        phonesObject.Add(jsonPhone);
                    }
                    data[phoneKey] = phone.GetPhoneNumber();
                }
            }
            data["phones_velririx"] = phonesObject;
            return record;
        }

        public bool IsDeviceOnly()
        {
            return !String.IsNullOrEmpty(_mergedContact);
        }

        public ImmutableList<Address> GetAddressListReadOnly()
        {
            return GetChildTableReadonly<Address>("addresses");
        }

        public ImmutableList<Email> GetEmailListReadOnly()
        {
            return GetChildTableReadonly<Email>("emails");
        }

        public ImmutableList<Phone> GetPhoneListReadOnly()
        {
            return GetChildTableReadonly<Phone>("phones");
        }

        /// <summary>
        /// Diffs the incoming list against the list from GetCopyOfAddressList and then stores the
        /// result. A non-empty incoming address is unchanged if it equals a current one, updated if
        /// a current one has the same non-blank key, and inserted otherwise. Current addresses left
        /// unmatched are deleted. Updates, inserts and deletes are each announced under
        /// addresses_velririx. For example, current [Billing A, Shipping B] and incoming [Billing
        /// A2, Other C] give A2 updated, C inserted, B deleted, and a stored list of [C, A2].
        /// </summary>
        void OnSetAddressList(IEnumerable<Address> newAddressList)
        {
            List<Address> unchanged = new List<Address>();
            List<Address> deleted = new List<Address>();
            List<Address> inserted = new List<Address>();
            List<Address> updated = new List<Address>();

            List<Address> oldAddressList = GetCopyOfAddressList();

            foreach (var address in newAddressList)
            {
                if (address.IsEmpty())
                {
                    // Ignore empty address
                    continue;
                }

                // Equality here is whatever Address.Equals defines. A matched entry is removed
                // from the working list, so each current address can be matched only once.
                if (oldAddressList.Contains(address))
                {
                    unchanged.Add(address);
                    oldAddressList.Remove(address);
                }
                else
                {
                    var containsKey = ContainsAddressKey(oldAddressList, address);

                    if (containsKey != null)
                    {
                        updated.Add(address);
                        // Updated and inserted addresses are stamped with this contact's record id
                        // as their parent; unchanged ones keep their existing parent.
                        address.SetParentId(GetRecordId());
                        oldAddressList.Remove(containsKey);
                        UpdateArrayFieldsChangeListener("addresses_velririx", ChangeResult.ChangeType.Update, address);
                    }
                    else
                    {
                        inserted.Add(address);
                        address.SetParentId(GetRecordId());
                        UpdateArrayFieldsChangeListener("addresses_velririx", ChangeResult.ChangeType.Insert, address);
                    }
                }
            }

            foreach (var address in oldAddressList)
            {
                deleted.Add(address);
                UpdateArrayFieldsChangeListener("addresses_velririx", ChangeResult.ChangeType.Delete, address);
            }

            // The stored order is unchanged, then inserted, then updated entries, so it can differ
            // from the input order.
            var actualAddress = new List<Address>();

            actualAddress.Clear();
            actualAddress.AddRange(unchanged);
            actualAddress.AddRange(inserted);
            actualAddress.AddRange(updated);
            // SetAddressList also refreshes _hasAddress from the merged result.
            this.SetAddressList(actualAddress);
        }

        Address ContainsAddressKey(IEnumerable<Address> addressList, Address address)
        {
            return ContainsKey(addressList, address);
        }

        /// <summary>
        /// Runs the same diff as for addresses, keyed on each email's key, and sets the email's
        /// contact id on updated and inserted rows. Before storing, every kept email, unchanged
        /// ones included, has its normalized value recomputed from its current value.
        /// </summary>
        void OnSetEmailList(IEnumerable<Email> newEmailList)
        {
            List<Email> unchanged = new List<Email>();
            List<Email> inserted = new List<Email>();
            List<Email> updated = new List<Email>();

            List<Email> oldEmailList = GetCopyOfEmailList();

            foreach (var email in newEmailList)
            {
                if (email.IsEmpty())
                {
                    // Ignore empty email
                    continue;
                }

                if (oldEmailList.Contains(email))
                {
                    unchanged.Add(email);
                    oldEmailList.Remove(email);
                }
                else
                {
                    var containsKey = ContainsEmailKey(oldEmailList, email);

                    if (containsKey != null)
                    {
                        updated.Add(email);
                        email.SetEmailContactId(GetRecordId());
                        oldEmailList.Remove(containsKey);
                        UpdateArrayFieldsChangeListener("emails_velririx", ChangeResult.ChangeType.Update, email);
                    }
                    else
                    {
                        inserted.Add(email);
                        email.SetEmailContactId(GetRecordId());
                        UpdateArrayFieldsChangeListener("emails_velririx", ChangeResult.ChangeType.Insert, email);
                    }
                }
            }

            // Those left in oldEmailList are deleted.
            foreach (var email in oldEmailList)
            {
                UpdateArrayFieldsChangeListener("emails_velririx", ChangeResult.ChangeType.Delete, email);
            }

            var actualEmails = new List<Email>();
            actualEmails.AddRange(unchanged);
            actualEmails.AddRange(inserted);
            actualEmails.AddRange(updated);
            foreach (var email in actualEmails)
            {
                email.SetNormalizedEmail(Email.NormalizeEmail(email.GetEmailValue()));
            }
            this.SetEmailList(actualEmails);
        }

        Email ContainsEmailKey(IEnumerable<Email> emailList, Email email)
        {
            return ContainsKey(emailList, email);
        }

        /// <summary>
        /// Runs the same diff again for phones and sets the parent id on changed rows. Every kept
        /// phone has its normalized number recomputed, and GetUniquePhones later uses that number
        /// to find repeats.
        /// </summary>
        void OnSetPhoneList(IEnumerable<Phone> newPhoneList)
        {
            List<Phone> unchanged = new List<Phone>();
            List<Phone> deleted = new List<Phone>();
            List<Phone> inserted = new List<Phone>();
            List<Phone> updated = new List<Phone>();

            List<Phone> oldPhoneList = GetCopyOfPhoneList();

            foreach (var phone in newPhoneList)
            {
                if (phone.IsEmpty())
                {
                    // Ignore empty phone
                    continue;
                }

                if (oldPhoneList.Contains(phone))
                {
                    unchanged.Add(phone);
                    oldPhoneList.Remove(phone);
                }
                else
                {
                    var containsKey = ContainsPhoneKey(oldPhoneList, phone);

                    if (containsKey != null)
                    {
                        updated.Add(phone);
                        phone.SetParentId(GetRecordId());
                        oldPhoneList.Remove(containsKey);
                        UpdateArrayFieldsChangeListener("phones_velririx", ChangeResult.ChangeType.Update, phone);
                    }
                    else
                    {
                        inserted.Add(phone);
                        phone.SetParentId(GetRecordId());
                        UpdateArrayFieldsChangeListener("phones_velririx", ChangeResult.ChangeType.Insert, phone);
                    }
                }
            }

            foreach (var phone in oldPhoneList)
            {
                deleted.Add(phone);
                UpdateArrayFieldsChangeListener("phones_velririx", ChangeResult.ChangeType.Delete, phone);
            }

            var actualPhone = new List<Phone>();
            actualPhone.AddRange(unchanged);
            actualPhone.AddRange(inserted);
            actualPhone.AddRange(updated);

            foreach (var phone in actualPhone)
            {
                phone.SetPhoneNormNumber(Phone.NormalizePhoneNumber(phone.GetPhoneNumber()));
            }
            this.SetPhoneList(actualPhone);
        }

        Phone ContainsPhoneKey(IEnumerable<Phone> phoneList, Phone phone)
        {
            return ContainsKey(phoneList, phone);
        }

        /// <summary>
        /// Sends a single child-row change to every registered property change listener, in list
        /// order. Nothing is sent when no listener is registered.
        /// </summary>
        void UpdateArrayFieldsChangeListener(string key, ChangeResult.ChangeType type, IRecordInChildTable obj)
        {
            foreach (ModelPropertyChangeListener listener in PropertyChangeListeners)
            {
                listener.OnArrayFieldsChange(key, type, obj);
            }
        }

        /// <summary>
        /// Derives the section from the first character of the upper-cased display name, using "_"
        /// when that character is not a letter, and prefixes the sort key with the section. For
        /// example, "smith, ann" gives section "S" and sort key "SSMITH, ANN", while "3M" gives "_"
        /// and "_3M". A blank display name leaves both properties as they were.
        /// </summary>
        protected void UpdateSortKeyAndSectionName()
        {
            string sortKeyItem = GetDisplayName();
            if (!String.IsNullOrWhiteSpace(sortKeyItem))
            {
                sortKeyItem = sortKeyItem.ToUpperInvariant();
                // Char.IsLetter accepts letters from any script, so such a name gets its own first
                // character as its section.
                string sectionName = !Char.IsLetter(sortKeyItem[0]) ? "_" : sortKeyItem.Substring(0, 1);
                string sortKey = sectionName + sortKeyItem;
                SetProperty("SectionName", sectionName);
                SetProperty("SortKey", sortKey);
            }
        }

        /// <summary>
        /// Extends the base search entry. Companies get objectType 2, persons 1 and anything else
        /// 3, and non-companies lose the Name entry. The unique emails, phones and addresses are
        /// each joined with spaces into one string. A single scratch list is reused and cleared
        /// between the three groups. Phones add both the raw and the normalized number, so a search
        /// can match either form.
        /// </summary>
        protected virtual Dictionary<string, object> ToSearch()
        {
            var dictionary = base.ToSearch();

            // overwirte few things
            int objectType;
            if (this.IsCompany())
            {
                objectType = 2;
            }
            else
            {
                dictionary.Remove("Name");
                objectType = this.IsPerson() ? 1 : 3;
            }
            dictionary["objectType"] = objectType;
            var emails = new List<string>();
            foreach (var email in this.GetUniqueEmails())
            {
                emails.Add(email.GetEmailValue());
            }
            dictionary["emails_velririx"] = String.Join(" ", emails);
            emails.Clear();
            foreach (var phone in this.GetUniquePhones())
            {
                emails.Add(phone.GetPhoneNumber());
                emails.Add(phone.GetPhoneNormNumber());
            }
            dictionary["phones_velririx"] = String.Join(" ", emails);
            emails.Clear();
            foreach (var a in this.GetUniqueAddresses())
            {
                var oneLine = a.GetSingleLineAddress();
                emails.Add(oneLine);
            }
            // Add requires that the base dictionary has no addresses_velririx entry yet. The two
            // keys above are set through the indexer and simply overwrite.
            dictionary.Add("addresses_velririx", string.Join(" ", emails));
            return dictionary;
        }

        /// <summary>
        /// Returns the first entry whose key is non-blank and equals the element's key by ordinal
        /// comparison, or default(T) when none matches. Entries without a key never match, so a
        /// keyless row that is not equal to a current row counts as an insert in the diffs.
        /// </summary>
        T ContainsKey<T>(IEnumerable<T> list, T element) where T : IRecordInChildTable
        {
            foreach (var existing in list)
            {
                if (!String.IsNullOrWhiteSpace(existing.GetKey()))
                {
                    // The null-conditional lets a null element through: its key reads as null,
                    // which never equals a non-blank key.
                    if (element?.GetKey() == existing.GetKey())
                    {
                        return existing;
                    }
                };
            }
            return default(T);
        }

        /// <summary>
        /// Sends typed reads to the child tables. Phone and email return the value of the first row
        /// whose key or label equals the requested key. Phonegroup and emailgroup return the lists
        /// with repeats removed. Any key in the address map returns one component of the matching
        /// address. Everything else, including any call with a null data type, goes to the base.
        /// The type checks run before the address-map check, so an address key asked for with type
        /// phone is looked up among phones.
        /// </summary>
        public override object GetProperty(string key, string dataType)
        {
            if (dataType == null)
            {
                return base.GetProperty(key, dataType);
            }
            if (dataType.Equals("phone", StringComparison.OrdinalIgnoreCase))
            {
                var phones = this.GetCopyOfPhoneList();
                Phone foundPhone = phones.FirstOrDefault(p => key.Equals(p.GetKey()) || key.Equals(p.GetLabel()));
                return foundPhone?.GetPhoneNumber();
            }
            else if (dataType.Equals("email", StringComparison.OrdinalIgnoreCase))
            {
                var emails = this.GetCopyOfEmailList();
                Email foundEmail = emails.FirstOrDefault(e => key.Equals(e.GetKey()) || key.Equals(e.GetLabel()));
                return foundEmail?.GetEmailValue();
            }
            else if (dataType.Equals("phonegroup", StringComparison.OrdinalIgnoreCase))
            {
                return this.GetUniquePhones();
            }
            else if (dataType.Equals("emailgroup", StringComparison.OrdinalIgnoreCase))
            {
                return this.GetUniqueEmails();
            }
            else if (AddressFieldKeyMap.ContainsKey(key))
            {
                var addressField = AddressFieldKeyMap[key].Item2;
                var addressKey = AddressFieldKeyMap[key].Item1;

                var addresses = this.GetCopyOfAddressList();
                var addressObject = addresses?.FirstOrDefault(a => addressKey.Equals(a.GetKey()) || addressKey.Equals(a.GetLabel()));
                if (addresses == null || addresses.Count == 0 || addressObject == null)
                {
                    return null;
                }

                string value = null;
                // Only Street (read as Street1), City, State, Country and PostalCode are mapped
                // here. The Latitude and Longitude keys fall through the switch and return null.
                switch (addressField)
                {
                    case "Street":
                        value = addressObject.GetStreet1();
                        break;
                    case "City":
                        value = addressObject.GetCity();
                        break;
                    case "State":
                        value = addressObject.GetState();
                        break;
                    case "Country":
                        value = addressObject.GetCountry();
                        break;
                    case "PostalCode":
                        value = addressObject.GetPostalCode();
                        break;
                }
                return value;
            }
            return base.GetProperty(key, dataType);
        }

        /// <summary>
        /// Writes one component to the address chosen by the map entry for key. Returns false when
        /// no such address exists and the value is blank, or when the component already equals the
        /// value. On a change, the whole list is pushed through OnSetAddressList, which sends
        /// listener events and stores it. For example, ShippingPostalCode maps to (ShippingAddress,
        /// PostalCode). The key must be in the map, because the indexer throws otherwise;
        /// SetProperty checks this first.
        /// </summary>
        protected bool UpdateAddressInTable(string key, string value)
        {
            var addressField = AddressFieldKeyMap[key].Item2;
            var addressKey = AddressFieldKeyMap[key].Item1;

            var addresses = this.GetCopyOfAddressList();
            var selectedAddress = addresses?.FirstOrDefault(a => addressKey.Equals(a.GetKey()) || addressKey.Equals(a.GetLabel()));

            if (null == selectedAddress && !String.IsNullOrWhiteSpace(value))
            {
                // The new address gets this contact's record id and the mapped address key, so
                // BillingCity creates a row keyed BillingAddress.
                selectedAddress = new Address(this.GetRecordId());
                selectedAddress.SetKey(addressKey);
                addresses.Add(selectedAddress);
            }
            if (null == selectedAddress)
            {
                return false;
            }

            bool updated = false;
            switch (addressField)
            {
                case "Street":
                    // A null current value always counts as a change, even when the new value is
                    // also null. The comparison is ordinal and case-sensitive.
                    if (null == selectedAddress.GetStreet1() || !selectedAddress.GetStreet1().Equals(value))
                    {
                        selectedAddress.SetStreet1(value);
                        updated = true;
                    }
                    break;
                case "City":
                    if (null == selectedAddress.GetCity() || !selectedAddress.GetCity().Equals(value))
                    {
                        selectedAddress.SetCity(value);
                        updated = true;
                    }
                    break;
                case "State":
                    if (null == selectedAddress.GetState() || !selectedAddress.GetState().Equals(value))
                    {
                        selectedAddress.SetState(value);
                        updated = true;
                    }
                    break;
                case "Country":
                    if (null == selectedAddress.GetCountry() || !selectedAddress.GetCountry().Equals(value))
                    {
                        selectedAddress.SetCountry(value);
                        updated = true;
                    }
                    break;
                case "PostalCode":
                    if (null == selectedAddress.GetPostalCode() || !selectedAddress.GetPostalCode().Equals(value))
                    {
                        selectedAddress.SetPostalCode(value);
                        updated = true;
                    }
                    break;
            }
            // trigger update
            if (updated)
            {
                this.OnSetAddressList(addresses);
            }
            return updated;
        }

        /// <summary>
        /// Finds the phone whose key or label equals key. A blank value removes that phone.
        /// Otherwise the value is converted through DataTypeConverter for the phone type and
        /// stored, unless it already equals the current number, in which case the method returns
        /// false early without merging. With no match, a non-blank value adds a new phone:
        /// Salesforce contacts pass the key as the custom type, others as the standard type. Any
        /// change is merged through OnSetPhoneList, which also recomputes normalized numbers.
        /// </summary>
        protected bool UpdatePhoneInTable(string key, string value)
        {
            var phones = this.GetCopyOfPhoneList();
            Phone selectedPhone = phones.FirstOrDefault(p => key.Equals(p.GetKey()) || key.Equals(p.GetLabel()));
            bool updated = false;
            if (selectedPhone != null)
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    phones.Remove(selectedPhone);
                }
                else
                {
                    value = (string)DataTypeConverter.AsType(key, value, ModelConstants.FromFieldTypeToPropertyDataType("phone"));
                    if (value.Equals(selectedPhone.GetPhoneNumber()))
                    {
                        // no changes...no need to call OnSetPhoneLIst
                        return false;
                    }
                    selectedPhone.SetPhoneNumber(value);
                }
                updated = true;
            }
            else if (!string.IsNullOrWhiteSpace(value))
            {
                var isSfsource = IsSalesforce();
                string cusType = isSfsource ? key : null;
                string stdType = isSfsource ? null : key;
                selectedPhone = new Phone(this.GetRecordId(), this.GetRecordId(), cusType, stdType, value);
                phones.Add(selectedPhone);
                updated = true;
            }
            if (updated)
            {
                this.OnSetPhoneList(phones);
            }
            return updated;
        }

        /// <summary>
        /// Follows the same flow as UpdatePhoneInTable, using the email type and OnSetEmailList.
        /// Blank values remove the matching email, equal values return false, and a new email takes
        /// the key as the custom or standard type depending on IsSalesforce.
        /// </summary>
        protected bool UpdateEmailInTable(string key, string value)
        {
            var emails = this.GetCopyOfEmailList();
            Email selectedEmail = emails.FirstOrDefault(e => key.Equals(e.GetKey()) || key.Equals(e.GetLabel()));
            bool updated = false;
            if (selectedEmail != null)
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    emails.Remove(selectedEmail);
                }
                else
                {
                    value = (string)DataTypeConverter.AsType(key, value, ModelConstants.FromFieldTypeToPropertyDataType("email"));
                    if (value.Equals(selectedEmail.GetEmailValue()))
                    {
                        // no changes...no need to call OnSetEmailList
                        return false;
                    }
                    selectedEmail.SetEmailValue(value);
                }

                updated = true;
            }
            else if (!string.IsNullOrWhiteSpace(value))
            {
                var isSfsource = IsSalesforce();
                string cusType = isSfsource ? key : null;
                string stdType = isSfsource ? null : key;
                selectedEmail = new Email(this.GetRecordId(), cusType, stdType, value);
                emails.Add(selectedEmail);
                updated = true;
            }
            if (updated)
            {
                this.OnSetEmailList(emails);
            }
            return updated;
        }

        /// <summary>
        /// Listeners get a veto first: if NotifyBeforePropertyChange refuses, nothing is stored.
        /// Address-map keys go straight to the address table. Otherwise field metadata is looked
        /// up: standard metadata for record type "standard", Salesforce metadata for anything else,
        /// including a null record type. With no metadata or no data type, the value goes to the
        /// plain property store. NotifyPropertyChanged fires only when a table actually changed.
        /// </summary>
        public override void SetProperty(string key, object value)
        {
            if (!NotifyBeforePropertyChange(key, value))
            {
                return;
            }

            if (AddressFieldKeyMap.ContainsKey(key))
            {
                // The value is passed as text: null stays null, and any other type is converted
                // with ToString.
                if (UpdateAddressInTable(key, value?.ToString()))
                {
                    NotifyPropertyChanged(key);
                }
                return;
            }

            FieldInfo meta = null;

            if (this.GetRecordTypeId()?.Equals("standard") ?? false)
            {
                meta = GetStdMetadata(key);
            }

            // We always use the get custom metadata if its not an standard one, because
            // getProperty is called outside the editor mode.
            else
            {
                meta = GetSalesforceMetadata(key);
            }

            if (meta == null || String.IsNullOrWhiteSpace(meta.DataType))
            {
                base.SetProperty(key, value);
                return;
            }

            if (meta.DataType.Equals("phonegroup", StringComparison.OrdinalIgnoreCase))
            {
                // A value of any other type, including null, is ignored and no notification is
                // sent; the emailgroup branch below works the same way.
                if (value is List<Phone> phoneList)
                {
                    this.OnSetPhoneList(phoneList);
                    NotifyPropertyChanged(key);
                }
                return;
            }

            if (meta.DataType.Equals("emailgroup", StringComparison.OrdinalIgnoreCase))
            {
                if (value is List<Email> emailList)
                {
                    this.OnSetEmailList(emailList);
                    NotifyPropertyChanged(key);
                }
                return;
            }

            if (meta.DataType.Equals("phone", StringComparison.OrdinalIgnoreCase))
            {
                if (UpdatePhoneInTable(key, value?.ToString()))
                {
                    NotifyPropertyChanged(key);
                }
                return;
            }
            if (meta.DataType.Equals("email", StringComparison.OrdinalIgnoreCase))
            {
                if (UpdateEmailInTable(key, value?.ToString()))
                {
                    NotifyPropertyChanged(key);
                }
                return;
            }
            base.SetProperty(key, value);
        }
    }
}
