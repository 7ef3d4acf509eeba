/*
 * Builds and maintains a merged person that stands for several original contacts. MergedPerson
 * creates a MergedContactHelper once its ClientServiceProvider is set, and hands loading, sorting
 * and field derivation to it. Loading pulls the originals from the contact repository, copies each
 * property from the highest-priority source that has a non-blank value, and sorts the originals by
 * source. Names, company, favorite and last visit are recomputed from the visible originals on
 * request. Most of MergedPerson's list and status getters combine results from the originals that
 * are not hidden.
 */
using Shared.Data.Repository.Interfaces;
using Shared.Models.CoreModel;
using static Shared.Models.CoreModel.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Shared.Models.Model
{
    internal class MergedContactHelper
    {
        /// <summary>
        /// UpdateFromOriginalContacts reads source types in this order, and a property takes its
        /// value from the first source that supplies a non-blank one. ContactSourceComparer uses
        /// its own separate ordering when sorting.
        /// </summary>
        private readonly string[] _sourcePriority = { "salesforce", "evlevex", "syrivex", "device" };
        private readonly IMergedContact _mergedContact;
        private readonly ISourcesProvider _sourcesProvider;
        private readonly IContactRepository _contactRepository;
        private readonly IVelririxLogger _log;
        private readonly IDeviceInfoProvider _deviceInfoProvider;

        /// <summary>
        /// Every dependency is resolved from the provider's parent at construction, so csp must
        /// already have a parent that exposes sources, repositories, logging and device info.
        /// </summary>
        public MergedContactHelper(IMergedContact mergedContact, IClientServiceProvider csp)
        {
            _mergedContact = mergedContact;
            _sourcesProvider = csp.GetParent().SourcesProvider;
            _contactRepository = csp.GetParent().RepoFactory.GetContactRepository();
            _log = csp.GetParent().LogFactory.Create(this);
            _deviceInfoProvider = csp.GetParent().DeviceInfoProvider;
        }

        /// <summary>
        /// The provider is set before SetOriginalContacts because MergedPerson sorts through its
        /// helper there, and it only builds that helper once its ClientServiceProvider is set.
        /// </summary>
        public static T CreateNewMergedContact<T>(string recordId, List<IContact> originalContacts, IClientServiceProvider csp) where T : AbstractContact, IMergedContact, new()
        {
            var mergedContact = new T();
            mergedContact.SetClientServicesProviders(csp);
            mergedContact.SetRecordId(recordId, true);
            mergedContact.SetOriginalContacts(originalContacts);
            return mergedContact;
        }

        /// <summary>
        /// Retrieve Original Contacts associated with this Merged Contact and set the list of Original Contacts in IMergedContact
        /// Doesn't set the MergedContact derived fields to prevent an unnecessary repository update
        /// </summary>
        /// <returns></returns>
        public async Task<List<IContact>> GetOriginalContactsFromDbAsync()
        {
            // A null repository result becomes an empty list. The value returned is read back from
            // the merged contact, so it reflects any sorting that SetOriginalContacts applied.
            var originalContactsList = (await _contactRepository.GetOriginalContactsFullyLoaded<IContact>(_mergedContact.GetRecordId(), false))?.ToList() ?? new List<IContact>();

            _mergedContact.SetOriginalContacts(originalContactsList);

            return _mergedContact.GetOriginalContacts();
        }

        /// <summary>
        /// Sort Contacts by Source
        /// Should be called after <c>GetAllOriginalContacts</c> to sort
        /// </summary>
        public void SortOriginalContactsBySource()
        {
            // Sorts the merged contact's list in place. List.Sort is not stable, so contacts that
            // compare equal may swap places.
            var comparer = new ContactSourceComparer(_sourcesProvider, _deviceInfoProvider);
            _mergedContact.GetOriginalContacts().Sort(comparer);
        }

        public void UpdateDerivedFields()
        {
            // With no originals, the merged contact is hidden and nothing else is recomputed.
            if (_mergedContact.GetOriginalContacts() == null || !_mergedContact.GetOriginalContacts().Any())
            {
                _mergedContact.SetProperty("is_hidden", true);
                return;
            }

            // Having originals again unhides a contact that an earlier call had hidden.
            if (_mergedContact.IsHidden())
            {
                _mergedContact.SetProperty("is_hidden", false);
            }

            if (_mergedContact is MergedPerson mergedPerson)
            {
                UpdateDerivedFields(mergedPerson);
            }
            else
            {
                _log.Debug("IMergedContact of unknown type","UpdateDerivedFields");
            }
        }

        /// <summary>
        /// Walks the originals in list order, skipping hidden ones and any that are not a Person.
        /// Favorite is true if any visible person is a favorite, and the visit time is the latest
        /// seen. Names, job title and company name come from the first person with a non-empty
        /// value, so the source sort decides precedence. Company id takes the first non-null id,
        /// even an empty string.
        /// </summary>
        private static void UpdateDerivedFields(MergedPerson mergedPerson)
        {
            var favoriteNew = false;
            string lastNameNew = null;
            string firstNameNew = null;
            string jobTitleNew = null;
            string companyIdNew = null;
            string companyNameNew = null;
            var visitedAtNew = DateTime.MinValue;

            foreach (var contact in mergedPerson.GetOriginalContacts())
            {
                if (contact.IsHidden()) continue;

                if (contact is Person person)
                {
                    favoriteNew = favoriteNew || person.IsFavorite();
                    // Only persons with a visit time take part, and DateTime.MinValue means none
                    // was found. For example, visits at 09:00 and 11:00 give 11:00.
                    if (person.GetVisitedAt() is DateTime visitedAt && visitedAt > visitedAtNew) visitedAtNew = visitedAt;

                    if (string.IsNullOrEmpty(lastNameNew)) lastNameNew = person.GetLastName();
                    if (string.IsNullOrEmpty(firstNameNew)) firstNameNew = person.GetFirstName();
                    if (string.IsNullOrEmpty(jobTitleNew)) jobTitleNew = person.GetJobTitle();
                    if (string.IsNullOrEmpty(companyNameNew)) companyNameNew = person.GetCompanyName();
                    if (companyIdNew == null) companyIdNew = person.GetCompanyId();
                }
            }

            // Each setter runs only when the ordinal comparison finds a difference, so unchanged
            // names are not rewritten. A null result clears the field.
            if (!string.Equals(mergedPerson.GetLastName(), lastNameNew)) mergedPerson.SetLastName(lastNameNew);
            if (!string.Equals(mergedPerson.GetFirstName(), firstNameNew)) mergedPerson.SetFirstName(firstNameNew);
            if (!string.Equals(mergedPerson.GetJobTitle(), jobTitleNew)) mergedPerson.SetJobTitle(jobTitleNew);

            // A company id from any visible person wins over a plain name: the id is set and the
            // name cleared. Without an id, the merged id is cleared and the first non-empty name
            // is used. That write happens only if an id was present or the name differs.
            if (companyIdNew != null)
            {
                mergedPerson.SetCompanyId(companyIdNew);
                mergedPerson.SetCompanyName(null);
            }
            else if (mergedPerson.GetCompanyId() != null || !string.Equals(mergedPerson.GetCompanyName(), companyNameNew))
            {
                mergedPerson.SetCompanyId(null);
                mergedPerson.SetCompanyName(companyNameNew);
            }

            mergedPerson.SetIsFavorite(favoriteNew);
            // Favorite is always overwritten. The visit time keeps its old value when no visible
            // person had one.
            if (visitedAtNew != DateTime.MinValue) mergedPerson.SetVisitedAt(visitedAtNew);
        }

        /// <summary>
        /// Fills the merged properties source by source in _sourcePriority order, and within one
        /// source visits the originals in list order. The first non-blank string for a key wins and
        /// is recorded in processedFields, so later sources cannot overwrite it. Source types the
        /// provider does not know are skipped. For example, if the salesforce contact has Title ""
        /// and a device contact has Title "CEO", the device value is used.
        /// </summary>
        public void UpdateFromOriginalContacts()
        {
            var processedFields = new HashSet<string>();

            foreach (var sourceType in _sourcePriority)
            {
                var sourceId = _sourcesProvider.GetSourceByType(sourceType)?.Id;
                if (sourceId != null)
                {
                    foreach (var contact in _mergedContact.GetOriginalContacts())
                    {
                        // Hidden originals and those from other sources are skipped. A contact
                        // with a null source id never matches, because sourceId is known to be
                        // non-null here.
                        if (contact.GetSourceId() == sourceId && !contact.IsHidden())
                        {
                            foreach (var modelProperty in contact.GetPropertyCollection())
                            {
                                var key = modelProperty.GetKey();
                                if (key.StartsWith("_meta::")) // don't bother copying meta keys
                                    continue;
                                
                                if (processedFields.Contains(key))
                                    continue; // We've already found the value we want to use for this Field

                                if ("is_favorite".Equals(key))
                                    continue; // is_favorite is handled uniquely via UpdateDerivedFields

                                if ("VisitedAt".Equals(key))
                                    continue; // VisitedAt is handled uniquely via UpdateDerivedFields

                                // Only this key is matched ignoring case; the other skip checks
                                // are exact, case-sensitive comparisons.
                                if ("NeedsSync".Equals(key, StringComparison.CurrentCultureIgnoreCase))
                                    continue; // NeedsSync is handled uniquely via GetNeedsSync

                                // Values are read as strings. A null or whitespace-only value is
                                // not copied, which leaves the key open for a later source.
                                var val = ((IModelPropertyCollection)contact).GetProperty(key, "string")?.ToString();
                                if (!string.IsNullOrWhiteSpace(val))
                                {
                                    _mergedContact.SetProperty(key, val);
                                    processedFields.Add(key);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// When comparing two contacts, returns the one that is sorted higher by source in _sourcePriority
        /// </summary>
        private class ContactSourceComparer : IComparer<IContact>
        {
            private readonly ISourcesProvider _sourcesProvider;
            private readonly IDeviceInfoProvider _deviceInfoProvider;


            public ContactSourceComparer(ISourcesProvider sourcesProvider, IDeviceInfoProvider deviceInfoProvider)
            {
                _sourcesProvider = sourcesProvider ?? throw new ArgumentNullException(nameof(sourcesProvider));
                _deviceInfoProvider = deviceInfoProvider;
            }

            /// <summary>
            /// Contacts with a resolvable source come before those without. Then salesforce comes
            /// first, then SyriVex, then the current device, then other device sources, and each
            /// check decides only when exactly one side has that trait. Remaining ties favor
            /// persons with filled names, with a last name weighing 5 and a first name 1. For
            /// example, X with both names (-6) against Y with only a first name (+1) gives -5, so X
            /// sorts first.
            /// </summary>
            public int Compare(IContact x, IContact y)
            {
                //null source Ids are last by default
                var sourceX = (x?.GetSourceId()).HasValue ? _sourcesProvider.GetSourceById((x.GetSourceId().GetValueOrDefault())) : null;
                var sourceY = (y?.GetSourceId()).HasValue ? _sourcesProvider.GetSourceById((y.GetSourceId().GetValueOrDefault())) : null;

                if (sourceX == null)
                {
                    // Two contacts without a resolvable source compare equal and skip the name
                    // scoring.
                    return sourceY == null ? 0 : 1;
                }

                if (sourceY == null)
                    return -1;

                //Preferred sources first
                if (sourceX.IsSalesforce() && !sourceY.IsSalesforce())
                    return -1;
                if (sourceY.IsSalesforce() && !sourceX.IsSalesforce())
                    return 1;

                if (sourceX.IsSyriVex() && !sourceY.IsSyriVex())
                    return -1;
                if (sourceY.IsSyriVex() && !sourceX.IsSyriVex())
                    return 1;

                if (_deviceInfoProvider.IsCurrentDevice(sourceX) && !_deviceInfoProvider.IsCurrentDevice(sourceY))
                    return -1;
                if (_deviceInfoProvider.IsCurrentDevice(sourceY) && !_deviceInfoProvider.IsCurrentDevice(sourceX))
                    return 1;

                if (sourceX.IsDevice() && !sourceY.IsDevice())
                    return -1;
                if (sourceY.IsDevice() && !sourceX.IsDevice())
                    return 1;

                //Favor populated names otherwise
                var stringComparison = 0;
                // The name score applies only when both contacts are AbstractPerson; any other
                // pair ties at 0.
                if (x is AbstractPerson personX)
                {
                    if (y is AbstractPerson personY)
                    {
                        if (!string.IsNullOrWhiteSpace(personX.GetLastName())) stringComparison -= 5;
                        if (!string.IsNullOrWhiteSpace(personX.GetFirstName())) stringComparison -= 1;
                        if (!string.IsNullOrWhiteSpace(personY.GetLastName())) stringComparison += 5;
                        if (!string.IsNullOrWhiteSpace(personY.GetFirstName())) stringComparison += 1;
                    }
                }

                return stringComparison;
            }
        }
    }


    /// <summary>
    /// A Person that presents a merged view over its original contacts. Its status, list and
    /// related-record getters combine results from the originals that are not hidden.
    /// </summary>
    public sealed class MergedPerson : Person, IMergedContact
    {
        private MergedContactHelper _mergedContactHelper;
        /// <summary>
        /// Each change notification for ClientServiceProvider builds a new helper around the
        /// current provider. Until the first such event, the helper is null.
        /// </summary>
        public MergedPerson()
        {
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(ClientServiceProvider))
                {
                    _mergedContactHelper = new MergedContactHelper(this, ClientServiceProvider);
                }
            };
        }
        public static MergedPerson CreateNewMergedPerson(string recordId, List<IContact> originalContacts, IClientServiceProvider csp)
        {
            return MergedContactHelper.CreateNewMergedContact<MergedPerson>(recordId, originalContacts, csp);
        }

        /// <summary>
        /// Throws instead of returning false, so whenever it returns, the result is true.
        /// </summary>
        private bool VerifyClientServiceProvider()
        {
            if (ClientServiceProvider == null)
                throw new InvalidOperationException("CSP must be set for MergedPerson");
            return true;
        }

        /// <summary>
        /// Loads only while originalContacts is null. It fetches from the repository, which also
        /// sorts through SetOriginalContacts, copies properties by source priority, then sorts
        /// again. Later calls return the cached list, even an empty one, without reloading. Derived
        /// fields are not updated here.
        /// </summary>
        public async Task<List<IContact>> GetAllOriginalContacts()
        {
            VerifyClientServiceProvider();

            if (originalContacts == null)
            {
                originalContacts = await _mergedContactHelper.GetOriginalContactsFromDbAsync();
                _mergedContactHelper.UpdateFromOriginalContacts();
                _mergedContactHelper.SortOriginalContactsBySource();
            }

            return originalContacts;
        }

        public List<IContact> GetOriginalContacts()
        {
            return (originalContacts);
        }

        /// <summary>
        /// The list is stored as given and then sorted in place through the helper, so the caller's
        /// own list is reordered.
        /// </summary>
        public void SetOriginalContacts(List<IContact> newOriginalContacts)
        {
            originalContacts = newOriginalContacts;
            _mergedContactHelper.SortOriginalContactsBySource();
        }

        /// <summary>
        /// Update Person properties that are dependent on the comblined data from Original Contacts
        /// Original Contacts must have already been loaded
        /// </summary>
        public void UpdateDerivedFields()
        {
            VerifyClientServiceProvider();
            _mergedContactHelper.UpdateDerivedFields();
        }

        public override bool IsMergedContact()
        {
            return true;
        }

        public override void SetMergedContactRecordId(string value)
        {
            throw new NotSupportedException("Can't set MergedContactRecordId for an merged contact");
        }

        public override string GetMergedContactRecordId()
        {
            return null;
        }

        public override bool IsSalesforce()
        {
            foreach (var originalContact in originalContacts)
            {
                if (!originalContact.IsHidden() && originalContact.IsSalesforce())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the status of the first visible original, in list order, that is not Success.
        /// The result is Success only when every visible original succeeded or none are visible.
        /// </summary>
        public override RecordSyncStatus GetRecordSyncStatus()
        {
            foreach (var originalContact in originalContacts)
            {
                if (!originalContact.IsHidden() && originalContact.GetRecordSyncStatus() != RecordSyncStatus.Success)
                {
                    return originalContact.GetRecordSyncStatus();
                }
            }

            return RecordSyncStatus.Success;
        }

        /// <summary>
        /// A null NeedsSync on an original counts as false, so this result is never null.
        /// </summary>
        public override bool? GetNeedsSync()
        {
            foreach (var originalContact in originalContacts)
            {
                if (!originalContact.IsHidden() && (originalContact.GetNeedsSync() == true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The combined phones of the visible originals replace the merged person's stored phone
        /// list before being returned, so calling this getter changes stored state.
        /// </summary>
        public override List<Phone> GetCopyOfPhoneList()
        {
            var phoneList = new List<Phone>();
            foreach (var originalContact in originalContacts)
            {
                if (!originalContact.IsHidden())
                {
                    phoneList.AddRange(originalContact.GetCopyOfPhoneList());
                }
            }

            SetPhoneList(phoneList);
            return phoneList;
        }

        /// <summary>
        /// Replaces the stored address list with the combined visible addresses, in the same way as
        /// the phone list.
        /// </summary>
        public override List<Address> GetCopyOfAddressList()
        {
            var addressList = new List<Address>();
            foreach (var originalContact in originalContacts)
            {
                if (!originalContact.IsHidden())
                {
                    addressList.AddRange(originalContact.GetCopyOfAddressList());
                }
            }

            SetAddressList(addressList);
            return addressList;
        }

        /// <summary>
        /// Replaces the stored email list with the combined visible emails. Duplicates across
        /// originals are kept.
        /// </summary>
        public override List<Email> GetCopyOfEmailList()
        {
            var emailList = new List<Email>();
            foreach (var originalContact in originalContacts)
            {
                if (!originalContact.IsHidden())
                {
                    emailList.AddRange(originalContact.GetCopyOfEmailList());
                }
            }

            SetEmailList(emailList);
            return emailList;
        }

        /// <summary>
        /// The merged record's own activities come first, then each visible original's in list
        /// order. Each original's activities are awaited one at a time.
        /// </summary>
        public override async Task<Models.ActivityItem.VelririxActivityItem[]> GetRelatedActivity()
        {
            var relatedActivities = new List<Models.ActivityItem.VelririxActivityItem>();

            var activities = await base.GetRelatedActivity();
            relatedActivities.AddRange(activities);
            foreach (var orignialContact in originalContacts)
            {
                if (!orignialContact.IsHidden())
                {
                    var origRelatedActivities = await orignialContact.GetRelatedActivity();
                    relatedActivities.AddRange(origRelatedActivities);
                }
            }

            return relatedActivities.ToArray();
        }

        /// <summary>
        /// Built the same way as the activities: the base results first, then each visible
        /// original's opportunities, awaited one at a time.
        /// </summary>
        public override async Task<IEnumerable<OpportunityLite>> GetRelatedOpportunity()
        {
            var relatedOpportunities = new List<OpportunityLite>();

            var opportunities = await base.GetRelatedOpportunity();
            relatedOpportunities.AddRange(opportunities);
            foreach (var orignialContact in originalContacts)
            {
                if (!orignialContact.IsHidden())
                {
                    var origRelatedOpportunities = await orignialContact.GetRelatedOpportunity();
                    relatedOpportunities.AddRange(origRelatedOpportunities);
                }
            }

            return relatedOpportunities;
        }

        /// <summary>
        /// These explicit interface members forward to the class's own methods, so calls through
        /// IContact or IModelObject reach the same code.
        /// </summary>
        ModelConstants.AddressType[] IContact.GetSupportedAddressTypes()
        {
            return GetSupportedAddressTypes();
        }

        void IModelObject.FromJson(Newtonsoft.Json.Linq.JObject recordJson)
        {
            FromJson(recordJson);
        }

        Newtonsoft.Json.Linq.JObject IModelObject.ToJson()
        {
            return ToJson();
        }
    }
}
