/*
 * Holds one contact role of an opportunity: a parent opportunity id, a contact id, a role name and
 * primary and deleted flags. Opportunity matches and edits roles on GetEffectivePrimaryKeyValues,
 * the three values opportunity id, contact id and role, while GetKey is the contact id alone.
 * Clone, GetValue and SetValue go through JSON, so the JsonIgnore-marked Contact does not travel
 * with them; CopyFrom does copy it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class OpportunityRole : IRecordInChildTable, IModelField
    {
        private string _contactRecordId;

        public const string OPPORTUNITY_ROLE_RECORD_TYPE_NAME = "SalesforceDefault";
        public const string CONTACT_FIELD = "ContactId";
        public const string ROLE_FIELD = "Role";
        public const string PRIMARY_FIELD = "IsPrimary";

        public OpportunityRole()
        {
        }

        public OpportunityRole(string opportunityId, string contactRecordId, string role, bool isDeleted, bool isPrimary)
        {
            OpportunityId = opportunityId;
            ContactRecordId = contactRecordId;
            Role = role;
            IsDeleted = isDeleted;
            IsPrimary = isPrimary;
        }
        /// <summary>
        /// Opportunity Id.
        /// </summary>
        public string OpportunityId { get; set; }

        /// <summary>
        /// Contact record Id. Maps to 'Opportunity_Contact_Role.Contact_Id'
        /// [NOT TO BE UPDATED]
        /// </summary>
        public string ContactRecordId
        {
            get => _contactRecordId;
            set
            {
                _contactRecordId = value;
                // A non-empty contact id drops the loaded Contact; a null or empty one leaves it
                // as it was.
                if (!string.IsNullOrEmpty(_contactRecordId))
                {
                    Contact = null;
                }
            }
        }
        /// <summary>
        /// Name for opportunity role. Maps to 'Opportunity_Contact_Role.Role'
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// Flag to indicate if this item is a deleted version stored on Salesforce.
        /// </summary>
        public bool IsDeleted { get; set; }


        /// <summary>
        /// Flag to indicate if this item is a primary
        /// </summary>
        public bool IsPrimary { get; set; }

        /// <summary>
        /// Contact that corresponds to this contact role
        /// </summary>
        [JsonIgnore]
        public AbstractContact Contact { get; private set; }

        public List<string> GetEffectivePrimaryKeyValues()
        {
            // Opportunity joins these three values into one string to compare roles, so all three
            // must match for two roles to be the same.
            return new List<string> { OpportunityId, ContactRecordId, Role };
        }

        public T Clone<T>() where T : IRecordInChildTable
        {
            // The JSON round trip leaves Contact unset on the copy, and the ContactRecordId setter
            // runs during deserialization.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(this,
                Formatting.None));
        }

        public void CopyFrom<T>(T item) where T : IRecordInChildTable
        {
            if (item is OpportunityRole thatItem)
            {
                OpportunityId = thatItem.OpportunityId;
                // ContactRecordId is assigned before Contact, because its setter would otherwise
                // clear the copied Contact.
                ContactRecordId = thatItem.ContactRecordId;
                Role = thatItem.Role;
                IsDeleted = thatItem.IsDeleted;
                IsPrimary = thatItem.IsPrimary;
                Contact = thatItem.Contact;
            }
        }

        public object FindInListByKey<T>(IList<T> list, string keyToFind) where T : IRecordInChildTable
        {
            // Returns the first item whose key (contact id) equals keyToFind ignoring case, or
            // null for a blank key or an empty list.
            if (!string.IsNullOrWhiteSpace(keyToFind))
            {
                if (list != null && list.Any())
                {
                    foreach (var item in list)
                    {
                        if (keyToFind.Equals(item.GetKey(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        public IList<string> GetAdditionalKeyValues()
        {
            return new List<string> { Role };
        }

        public ImmutableList<string> GetEffectivePrimaryKeyValues<T>(IList<T> list, string parentRecordId) where T : IRecordInChildTable
        {
            // Same shape as the parameterless overload, but the parent id comes from the caller
            // instead of OpportunityId.
            var ret = new List<string>
            {
                parentRecordId,
                GetKey(),
            };
            ret.AddRange(GetAdditionalKeyValues());
            return ret.ToImmutableList();
        }

        public string GetKey()
        {
            return ContactRecordId;
        }

        public string GetLabel()
        {
            return string.Empty;
        }

        public bool IsEmpty()
        {
            // A role without a contact id is empty, and Opportunity skips such roles when merging.
            return string.IsNullOrEmpty(ContactRecordId);
        }

        public string SalesforceType => "OpportunityContactRole";
        public string GetParentRecordId()
        {
            return OpportunityId;
        }

        public void SetParentRecordId(string value)
        {
            OpportunityId = value;
        }

        public int GetMergedId()
        {
            // Merged ids are not tracked for roles; this always returns 0.
            return 0;
        }

        public void SetMergedId(int mergedId)
        {
        }


        public void SetKey(string value)
        {
            ContactRecordId = value;
        }

        public string GetValue()
        {
            // Serializes the public values except Contact; SetValue populates from such JSON and
            // overwrites only the values present in it.
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public void SetValue(string value)
        {
            JsonConvert.PopulateObject(value, this);
        }
    }
}
