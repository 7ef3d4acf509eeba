/*
 * Models an organisation contact whose single Name property drives its display name and initials,
 * with related and master-account opportunities fetched by the company's record id through the
 * repository factory.
 */
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Shared.Models.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public sealed class Company : AbstractContact
    {
        /// <summary>
        /// Creates the company, attaches the service provider and only then loads the JSON, so the
        /// provider is already set while FromJson runs.
        /// </summary>
        public static Company BuildFromJson(JObject json, IClientServiceProvider csp)
        {
            Company c = new Company();
            c.SetClientServicesProviders(csp);
            c.FromJson(json);
            return c;
        }

        private readonly ImmutableList<string> TABLE_FIELDS = new List<string> { "_meta::", "Name" }.ToImmutableList();

        public Company() : base(ModelConstants.VelririxObjectType.Company)
        {
        }

        #region Field accessors
        /// <summary>
        /// Uses the first two characters of the trimmed name, upper-cased, or one when the name has
        /// a single character, e.g. "acme" gives "AC" and "x" gives "X"; a blank name yields null.
        /// </summary>
        public override string GetInitials()
        {
            string name = GetName()?.Trim();
            return string.IsNullOrWhiteSpace(name) ? null : name.Substring(0, name.Length > 1 ? 2 : 1).ToUpperInvariant();
        }

        #region Related opportunities
        public override async Task<IEnumerable<OpportunityLite>> GetRelatedOpportunity()
        {
            return await ClientServiceProvider.GetParent().RepoFactory.GetOpportunitiesLiteRepo().GetAccountRelatedOpportunities(GetRecordId());
        }

        public override async Task<IEnumerable<OpportunityLite>> GetMasterAccountRelatedOpportunities()
        {
            return await ClientServiceProvider.GetParent().RepoFactory.GetOpportunitiesLiteRepo().GetMasterAccountRelatedOpportunities(GetRecordId());
        }
        #endregion

        public string GetName()
        {
            return GetProperty("Name")?.ToString();
        }

        public void SetName(string value)
        {
            SetProperty("Name", value);
        }

        public override string GetDisplayName()
        {
            return GetName();
        }
        #endregion
    }
}
