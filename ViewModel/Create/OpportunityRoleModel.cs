/*
 * Adapts an OpportunityRoleLite to the field value interface so a contact role can be edited key
 * by key. SetValue and GetValue map four keys onto the role's primary flag, division, role and
 * contact id. SetValue ignores any other key, and GetValue returns null for it. Setting the
 * contact also updates Name and recomputes the primary flag against PrimaryContact.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Models;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;
using ViewModel.Models.Interface;

namespace ViewModel.Create
{
    public class OpportunityRoleModel : IFieldValueProvider
    {
        public OpportunityRoleModel(OpportunityRoleLite role, string name, string primaryContact)
        {
            Base = role;
            Name = name;
            PrimaryContact = primaryContact;
        }

        public void SetValue(string key, object value)
        {
            switch (key)
            {
                case "IsPrimary":
                    // A null value becomes false; a value that is not a bool fails the cast.
                    Base.IsPrimary = ((bool?)value).GetValueOrDefault();
                    break;
                case "Division__s":
                    Base.Division = value as string;
                    break;
                case "Role":
                    Base.Role = value?.ToString();
                    break;
                case "Contact_velririx":
                    if (value == null) break;
                    // Only a JObject is read, taking its identifier and label; other non-null
                    // values are ignored.
                    if (value is JObject json)
                    {
                        Base.ContactId = json["identifier"].ToString();
                        Name = json["label"].ToString();
                        // Goes back through the IsPrimary case; a contact id equal to
                        // PrimaryContact sets IsPrimary to true, and any other id sets it to
                        // false.
                        SetValue("IsPrimary", Base.ContactId == PrimaryContact);
                    }
                    break;
            }
        }

        public object GetValue(string key)
        {
            switch (key)
            {
                case "IsPrimary":
                    return Base.IsPrimary;
                case "Role":
                    return Base.Role;
                case "Division__s":
                    return Base.Division;
                case "Contact_velririx":
                    // Returns a JObject with type and identifier only, without the label that
                    // SetValue reads, and returns null when no contact id is set.
                    if (!string.IsNullOrEmpty(Base.ContactId))
                    {
                        return new JObject
                        {
                            ["type"] = "Contact",
                            ["identifier"] = Base.ContactId
                        };
                    }

                    break;
            }

            return null;
        }

        public object GetValue(string key, string dataType) => GetValue(key);

        public string MetaDataTypeName => "OpportunityContactRole";
        public bool IsSalesForce => false;
        public bool IsSalesforceEditable => false;
        public OpportunityRoleLite Base { get; }
        public string Name { get; set; }

        public string PrimaryContact { get; }

        /// <summary>
        /// Completes at once without doing anything.
        /// </summary>
        public async Task RefreshAsync() { }

        public RecordSyncStatus GetRecordSyncStatus() => RecordSyncStatus.Unknown;

        public async Task<IReferenceable> GetResolvedReferenceAsync(string fieldName,
            IClientServiceProvider csp = null)
        {
            return new Models.Opportunities.TinyReference("Contact", Base.ContactId, string.Empty, "Contact", Name);
        }

        public ReferenceObject AsReferenceObject() => null;
    }
}
