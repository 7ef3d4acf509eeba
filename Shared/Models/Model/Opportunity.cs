/*
 * Presents a generic property-bag model as an opportunity record. Typed properties read and write
 * named entries through GetProperty/SetProperty with a type hint, and the linked company is
 * resolved on demand through a ReferenceObject and cached. Contact roles live in the "roles" child
 * table: FromJson merges metadata.contact_roles into it and tells listeners about each insert,
 * update and delete, while ToJson writes the roles back into metadata. AddOrUpdateRole and
 * DeleteRole edit a fetched role list and write the whole list back. The remote id is kept in step
 * with the "Id" property: loading copies Id into it, saving copies it back, and GetRemoteId falls
 * back to Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Models.CoreModel;
using Shared.Utils;

namespace Shared.Models.Model
{
    public class Opportunity : AbstractModelObject
    {
        /// <summary>
        /// Cached result of ResolveCompany. Title reads it, and it is cleared whenever
        /// CompanyRecordId changes so the next ResolveCompany looks the account up again.
        /// </summary>
        private IReferenceable _accountRef;

        private string _companyRecordId;

        /// <summary>
        /// An unset (null) flag counts as false.
        /// </summary>
        private bool IsTrue(bool? x) => x.HasValue && x.Value;
        /// <summary>
        /// Joins key parts with no separator, so role keys are compared as one string; e.g.
        /// ["o1","c2","Buyer"] gives "o1c2Buyer", null elements add nothing, and a null list gives
        /// "".
        /// </summary>
        private string ListToStr(IList<string> data)
        {
            return data != null ? string.Join("", data) : string.Empty;
        }

        /// <summary>
        /// Ten nullable slots addressed 1..10 by GetIsInList/SetIsInList, so index 1 is element 0;
        /// all start as null.
        /// </summary>
        private int?[] _isInList = new int?[10];


        #region PublicMethods

        public Opportunity(IAnyObjectType objectType) : base(objectType)
        {
        }

        public Opportunity() : base(new StandardObjectType(ModelConstants.VelririxObjectType.Opportunity))
        {
        }

        public override string GetDisplayName()
        {
            return Name;
        }

        /// <summary>
        /// Null until ResolveCompany has stored a reference.
        /// </summary>
        public string Title => _accountRef?.GetDisplayName();

        public string SubTitle
        {
            get
            {
                var owner = (string)GetProperty("OwnerName", "string");
                // Returns "" rather than null when there is no owner, e.g. owner "Sam" gives
                // "Owned by Sam".
                return string.IsNullOrEmpty(owner) ? "" : "Owned by " + owner;
            }
        }

        public bool IsStarred
        {
            get => IsTrue((bool?)GetProperty("IsStarred", "boolean"));
            set => SetProperty("IsStarred", value);
        }


        public bool? IsWon
        {
            // The getter always yields true or false, never null: an unset value reads as false.
            get => IsTrue((bool?)GetProperty("IsWon", "boolean"));
            set => SetProperty("IsWon", value);
        }

        public bool? IsClosed
        {
            get => IsTrue((bool?)GetProperty("IsClosed", "boolean"));
            set => SetProperty("IsClosed", value);
        }

        /// <summary>
        /// Field Id
        /// </summary>
        public string FieldRemoteId
        {
            get
            {
                // Reads the same "Id" property that GetRemoteId falls back to and BeforeSave
                // overwrites.
                return GetProperty("Id", "string")?.ToString();
            }
            set
            {
                SetProperty("Id", value);
            }
        }

        public DateTime? CloseDate
        {
            get => (DateTime?)GetProperty("CloseDate", "date");
            set => SetProperty("CloseDate", value);
        }

        public decimal? Amount
        {
            // Only a value stored as a double is returned, converted to decimal; any other stored
            // type, or none, gives null.
            get => GetProperty("Amount", "double") is double amount ? (decimal?)amount : null;
            set => SetProperty("Amount", value);
        }

        public decimal? ExpectedRevenue
        {
            get => GetProperty("ExpectedRevenue", "double") is double revenue ? (decimal?)revenue : null;
            set => SetProperty("ExpectedRevenue", value);
        }

        public double? Probability
        {
            get => (double?)GetProperty("Probability", "double");
            set => SetProperty("Probability", value);
        }

        public double? Quantity
        {
            get
            {
                // The stored quantity may be a string or a double. A string is parsed with
                // double.Parse, so a non-numeric string throws. Anything else, including no value,
                // reads as 0 rather than null.
                if (GetProperty("TotalOpportunityQuantity", "double") is string qtyAsStr)
                {
                    return double.Parse(qtyAsStr);
                }
                if (GetProperty("TotalOpportunityQuantity", "double") is double qtyAsDouble)
                {
                    return qtyAsDouble;
                }
                return 0;
            }
            set => SetProperty("TotalOpportunityQuantity", value);
        }

        public string NextStep
        {
            get => (string)GetProperty("NextStep", "string");
            set => SetProperty("NextStep", value);
        }

        public string Name
        {
            get => (string)GetProperty("Name", "string");
            set => SetProperty("Name", value);
        }

        public string ForecastCategory
        {
            get => (string)GetProperty(SharedConstants.FIELD_FORECAST_CATEGORY_NAME, "string");
            set => SetProperty(SharedConstants.FIELD_FORECAST_CATEGORY_NAME, value);
        }

        public string LeadSource
        {
            get => (string)GetProperty("LeadSource", "string");
            set => SetProperty("LeadSource", value);
        }

        public string Description
        {
            get => (string)GetProperty("Description", "textarea");
            set => SetProperty("Description", value);
        }

        public string OwnerName
        {
            get => (string)GetProperty("OwnerName", "string");
            set => SetProperty("OwnerName", value);
        }

        public string OpportunityType
        {
            get => (string)GetProperty("Type", "string");
            set => SetProperty("Type", value);
        }

        public string StageName
        {
            get => (string)GetProperty(SharedConstants.FIELD_STAGE_NAME, "string");
            set => SetProperty(SharedConstants.FIELD_STAGE_NAME, value);
        }

        public string CompanyRecordId
        {
            get => _companyRecordId;
            // Changing the id drops the cached account. If a client service provider is set,
            // ResolveCompany is started but not awaited, so Title and AccountName may still be
            // stale when the setter returns.
            set
            {
                _companyRecordId = value;
                _accountRef = null;
                if (ClientServiceProvider != null)
                {
                    ResolveCompany();
                }
            }
        }

        /// <summary>
        /// Filled by ResolveCompany from the resolved company's display name; otherwise a plain
        /// stored value.
        /// </summary>
        public string AccountName { get; set; }

        public override void FromJson(JObject record)
        {
            // The base load runs first so GetRecordId is available when the roles are stamped with
            // this opportunity's id. Roles are merged only for a non-empty contact_roles array; an
            // absent or empty array leaves the existing roles untouched.
            base.FromJson(record);
            if (record["metadata"] is JObject metadata && metadata.HasValues)
            {
                if (metadata["contact_roles"] is JArray opportunityRoles && opportunityRoles.HasValues)
                {
                    var opportunityRoleList = opportunityRoles.Select(x => x.ToObject<OpportunityRole>()).ToList();
                    OnSetOpportunityRoleList(opportunityRoleList);
                }
            }
        }

        public override JObject ToJson()
        {
            JObject result = base.ToJson();
            if (result["metadata"] is JObject metadata)
            {
                List<OpportunityRole> opportunityRoleList = GetCopyOfOpportunityRoles();

                // With no roles, whatever the base wrote for contact_roles is kept; the key is
                // removed before Add because JObject.Add throws on a duplicate name.
                if (opportunityRoleList?.Count > 0)
                {
                    metadata.Remove("contact_roles");
                    metadata.Add("contact_roles", JArray.FromObject(opportunityRoleList));
                }

                int? sourceId = GetSourceId();
                // A record whose source is SourcesProvider.SyriVexSource is marked to be pushed to
                // SourcesProvider.SalesforceSource, if that source is available.
                if (sourceId.HasValue && sourceId == SourcesProvider.SyriVexSource.Id)
                {
                    Source source = SourcesProvider.SalesforceSource;
                    if (source != null)
                    {
                        metadata.Add("push_to_source_ids", new JArray() { source.Id });
                    }
                }
            }
            return result;
        }

        public override Dictionary<string, object> ToSearch()
        {
            var data = base.ToSearch();
            // The search entry is the space-joined display names of roles whose Contact is loaded;
            // roles without a Contact are skipped, and none gives "".
            data["contact_roles"] = string.Join(" ", GetCopyOfOpportunityRoles()
                .Select(x => x.Contact).Where(x => x != null)
                .Select(x => x.GetDisplayName()).ToArray());

            return data;
        }

        public override string GetRemoteId()
        {
            // When the base has no remote id, the "Id" property is used and stored as the remote
            // id; if both are null, null is stored and returned.
            string accountId = base.GetRemoteId();
            if (accountId == null)
            {
                accountId = (string)GetProperty("Id", "string");
                SetRemoteId((string)accountId);
            }
            return accountId;
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
            string recordId = GetRemoteId();
            // Writes the remote id back into "Id" so the saved property matches it.
            SetProperty("Id", recordId);
        }

        protected override List<string> AfterLoadFully()
        {
            var changedProperties = base.AfterLoadFully();
            // After a full load the "Id" property wins and overwrites the remote id.
            string accountId = (string)GetProperty("Id", "string");
            SetRemoteId(accountId);
            return changedProperties;
        }

        public async Task<Company> ResolveCompany()
        {
            // A cached reference is returned as a Company, or null if it is another kind of
            // reference.
            if (_accountRef != null)
            {
                return _accountRef as Company;
            }
            if (ClientServiceProvider == null)
            {
                throw new Exception("CSP Not Set");
            }
            // An empty id or the literal "nil" means no company, so null is returned without a
            // lookup.
            if (string.IsNullOrEmpty(CompanyRecordId) || CompanyRecordId.Equals("nil"))
            {
                return null;
            }
            var referenceObject = new ReferenceObject("Account", CompanyRecordId);
            referenceObject.SetClientServiceCallbacks(ClientServiceProvider);
            IReferenceable reference = await referenceObject.GetReference(true);
            // The field is assigned before the null check, so a failed lookup leaves it null and
            // the next call tries again.
            _accountRef = reference;
            if (_accountRef == null)
            {
                throw new Exception("Failed to resolve reference object");
            }
            AccountName = (_accountRef as Company)?.GetDisplayName();
            // A failure while storing the account reference is swallowed; the cached reference and
            // AccountName stay set.
            try
            {
                await SetReference(SharedConstants.FIELD_ACCOUNTID_VELRIRIX, _accountRef);
            }
            catch (Exception)
            {
                // Ignore
            }
            return _accountRef as Company;
        }

        public DateTime? VisitedAt
        {
            get => GetProperty("VisitedAt", "date") as DateTime?;
            // Stored as Unix seconds through DateUtils; the getter returns null when the value it
            // reads is not a DateTime.
            set => SetProperty("VisitedAt", DateUtils.DateTimeToUnixTimeSeconds(value));
        }

        public int? GetIsInList(int index)
        {
            // Index is 1-based, so only 1..10 is accepted.
            if (index < 1 || index > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(index), string.Format("GetIsInList({0}): index out of range [1..10].", index));
            }
            return _isInList[index - 1];
        }

        public void SetIsInList(int index, int? value)
        {
            if (index < 1 || index > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(index), string.Format("SetIsInList({0},{1}): index out of range [1..10].", index, value.ToString()));
            }
            _isInList[index - 1] = value;
        }

        public List<OpportunityRole> GetCopyOfOpportunityRoles()
        {
            // The editing methods below work on this list and write it back whole through
            // SetChildTable.
            return GetCopyOfChildTable<OpportunityRole>("roles");
        }

        /// <summary>
        /// Merges an incoming role list into the table. Each non-empty incoming role is stamped
        /// with this record's id and matched on its joined key (opportunity, contact, role). A
        /// match is reported as an Update, anything else as an Insert, and stored roles left
        /// unmatched as a Delete and dropped. Example: stored [c1/Buyer, c2/User], incoming
        /// [c1/Buyer, c3/User] gives c1 updated, c3 inserted, c2 deleted, and a table of [c3/User,
        /// c1/Buyer].
        /// </summary>
        private void OnSetOpportunityRoleList(List<OpportunityRole> newOpportunityRoleList)
        {
            var unchanged = new List<OpportunityRole>();
            var deleted = new List<OpportunityRole>();
            var inserted = new List<OpportunityRole>();
            var updated = new List<OpportunityRole>();
            var remaining = GetCopyOfOpportunityRoles();
            if (newOpportunityRoleList == null)
            {
                newOpportunityRoleList = new List<OpportunityRole>();
            }
            foreach (var item in newOpportunityRoleList)
            {
                // Roles without a contact id are skipped, so a stored role they would have matched
                // ends up deleted.
                if (!item.IsEmpty())
                {
                    item.OpportunityId = GetRecordId();
                    var found = FindByEffectivePrimaryKeyValues(remaining, item.GetEffectivePrimaryKeyValues());
                    if (found != null)
                    {
                        // Reference comparison: roles built by ToObject in FromJson are new
                        // objects, so a match from there counts as updated.
                        if (found == item)
                        {
                            unchanged.Add(item);
                        }
                        else
                        {
                            updated.Add(item);
                        }
                        // Removing the match means a duplicate incoming key finds nothing the
                        // second time and is inserted.
                        remaining.Remove(found);
                        UpdateArrayFieldsChangeListener("contact_roles", ChangeResult.ChangeType.Update, item);
                    }
                    else
                    {
                        inserted.Add(item);
                        UpdateArrayFieldsChangeListener("contact_roles", ChangeResult.ChangeType.Insert, item);
                    }
                }
            }
            foreach (var item in remaining)
            {
                item.OpportunityId = GetRecordId();
                deleted.Add(item);
                UpdateArrayFieldsChangeListener("contact_roles", ChangeResult.ChangeType.Delete, item);
            }
            // The new table order is unchanged, then inserted, then updated, not the incoming
            // order.
            List<OpportunityRole> opportunityRoleList = new List<OpportunityRole>();
            opportunityRoleList.AddRange(unchanged);
            opportunityRoleList.AddRange(inserted);
            opportunityRoleList.AddRange(updated);
            SetChildTable("roles", opportunityRoleList);
        }

        private OpportunityRole FindByEffectivePrimaryKeyValues(List<OpportunityRole> opportunityRoleList, List<string> find)
        {
            string key = ListToStr(find);
            // The first role whose joined key equals the joined search key wins.
            return opportunityRoleList.FirstOrDefault(x => ListToStr(x.GetEffectivePrimaryKeyValues()) == key);
        }

        private void UpdateArrayFieldsChangeListener(string key, ChangeResult.ChangeType type, IRecordInChildTable obj)
        {
            foreach (ModelPropertyChangeListener listener in PropertyChangeListeners)
            {
                listener.OnArrayFieldsChange(key, type, obj);
            }
        }

        public void SetOpportunityRoleList(List<OpportunityRole> opportunityRoleList)
        {
            // Replaces the table as given, without the diff or listener calls that
            // OnSetOpportunityRoleList makes.
            SetChildTable("roles", opportunityRoleList);
        }

        public void AddOrUpdateRole(List<string> oldKey, OpportunityRole newOpportunityRole)
        {
            // Inserts or replaces one role, then enforces the primary rule. A role matches if its
            // key equals oldKey (when oldKey is given) or the new role's key. The first match is
            // replaced and later matches are removed, and with no match the role is appended. A
            // primary new role makes all other roles of the same contact primary and clears
            // primary on every other contact. Example: [c1/Buyer primary, c2/User] plus c2/User
            // primary gives c1/Buyer not primary.
            var updateOpportunityRoleList = GetCopyOfOpportunityRoles();
            var added = false;
            var oldOppoRoleId = ListToStr(oldKey);
            for (int i = 0; i < updateOpportunityRoleList.Count; i++)
            {
                var opportunityRole = updateOpportunityRoleList[i];
                // && binds tighter than ||, so this reads (oldKey given and matches) or (matches
                // the new role's key).
                if (oldKey != null && oldOppoRoleId == ListToStr(opportunityRole.GetEffectivePrimaryKeyValues())
                    || ListToStr(newOpportunityRole.GetEffectivePrimaryKeyValues())
                        == ListToStr(opportunityRole.GetEffectivePrimaryKeyValues()))
                {
                    if (!added)
                    {
                        added = true;
                        updateOpportunityRoleList[i] = newOpportunityRole;
                    }
                    else
                    {
                        // Later matches are nulled here and filtered out below, which collapses
                        // duplicates of the key.
                        updateOpportunityRoleList[i] = null;
                    }
                }
            }

            updateOpportunityRoleList = updateOpportunityRoleList.Where(x => x != null).ToList();

            if (!added)
            {
                updateOpportunityRoleList.Add(newOpportunityRole);
            }

            if (newOpportunityRole.IsPrimary)
            {
                foreach (var opportunityRole in updateOpportunityRoleList)
                {
                    if (ListToStr(opportunityRole.GetEffectivePrimaryKeyValues())
                        != ListToStr(newOpportunityRole.GetEffectivePrimaryKeyValues()))
                    {
                        if (opportunityRole.ContactRecordId == newOpportunityRole.ContactRecordId)
                        {
                            if (!opportunityRole.IsPrimary)
                            {
                                opportunityRole.IsPrimary = true;
                            }
                        }
                        else if (opportunityRole.IsPrimary)
                        {
                            opportunityRole.IsPrimary = false;
                        }
                    }
                }
            }
            else
            {
                foreach (var opportunityRole in updateOpportunityRoleList)
                {
                    if (ListToStr(opportunityRole.GetEffectivePrimaryKeyValues())
                        != ListToStr(newOpportunityRole.GetEffectivePrimaryKeyValues())
                        && opportunityRole.ContactRecordId == newOpportunityRole.ContactRecordId
                        && opportunityRole.IsPrimary)
                    {
                        // A non-primary role is refused while another role for the same contact is
                        // primary; the throw comes before the write, so the table is unchanged.
                        throw new Exception("OpportunityRoleShouldBePrimaryException");
                    }
                }
            }
            // Written back without listener notifications.
            SetOpportunityRoleList(updateOpportunityRoleList);
        }
        public bool DeleteRole(List<string> oldKey)
        {
            List<OpportunityRole> opportunityRoleList = GetCopyOfOpportunityRoles();
            var roleId = ListToStr(oldKey);
            // Drops every role whose joined key equals the joined oldKey; a null oldKey joins to
            // "".
            List<OpportunityRole> updateOpportunityRoleList = opportunityRoleList
                .Where(x => ListToStr(x.GetEffectivePrimaryKeyValues().ToList()) != roleId).ToList();
            bool isChanged = opportunityRoleList.Count != updateOpportunityRoleList.Count;
            // The table is rewritten only when at least one role was removed, and the result
            // reports that.
            if (isChanged)
            {
                SetOpportunityRoleList(updateOpportunityRoleList);
            }
            return isChanged;
        }

        #endregion
    }
}
