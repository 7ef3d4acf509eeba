/*
 * Models a lead as a person whose company name lives in the "Company" property. Loading from JSON
 * copies that property into the company name, and JSON output removes the separate "CompanyName"
 * entry from its data object.
 */
using Newtonsoft.Json.Linq;
using Shared.Utils;
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]

    public sealed class Lead : AbstractPerson
    {
        public static Lead BuildFromJson(JObject json, IClientServiceProvider csp)
        {
            var lead = new Lead();
            lead.SetClientServicesProviders(csp);
            lead.FromJson(json);
            return lead;
        }

        public Lead() : base(ModelConstants.VelririxObjectType.Lead) { }

        public override ModelConstants.AddressType[] GetSupportedAddressTypes()
        {
            return new ModelConstants.AddressType[1];
        }

        /// <summary>
        /// This hides the base FromJson rather than overriding it, so a call through an
        /// AbstractPerson reference does not run the "Company" copy step.
        /// </summary>
        public new void FromJson(JObject record)
        {
            base.FromJson(record);

            // Runs after the base load so that FieldCollection already holds the parsed fields;
            // records without "Company" keep whatever the base load set.
            if (FieldCollection.ContainsKey("Company"))
            {
                var tmpCompanyName = FieldCollection["Company"].GetValue();
                base.SetCompanyName(tmpCompanyName);
            }
        }

        public new JObject ToJson()
        {
            var temp = base.ToJson();
            var dataJson = JsonUtils.GetAsJObject(temp, "data");

            dataJson.Remove("CompanyName");

            return temp;
        }

        public override string GetCompanyName()
        {
            return GetProperty("Company", _companyName)?.ToString();
        }

        /// <summary>
        /// Writes both the cached field and the "Company" property, keeping the two in step.
        /// </summary>
        public override void SetCompanyName(string value)
        {
            _companyName = value;
            SetProperty("Company", _companyName);
        }

        public string GetCompany()
        {
            return GetCompanyName();
        }

    }
}
