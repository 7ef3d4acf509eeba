/*
 * Gives a contact person-style naming: first name, last name, job title and company name are
 * stored as record properties, and the combined Name, display name, initials and sort key are all
 * derived from the first and last name. ToJson writes the combined name into the serialized data
 * object, and related opportunities are looked up by this contact's record id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Utils;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Shared.Models.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AbstractPerson : AbstractContact
    {
        protected AbstractPerson(ModelConstants.VelririxObjectType type) : base(type) { }

        public void FromJson(JObject record)
        {
            base.FromJson(record);
        }

        public JObject ToJson()
        {
            JObject jo = base.ToJson();
            // Name is overwritten only when the base output has a data object; otherwise the JSON
            // is returned unchanged.
            JObject data = jo.GetAsJObject("data");
            if (data != null)
            {
                data["Name"] = CreateNameFromFirstAndLastNames();
            }
            return jo;
        }

        /// <summary>
        /// Joins the non-blank first and last names with a space, e.g. "Jane" and "Doe" give "Jane
        /// Doe", and returns null rather than an empty string when both are blank.
        /// </summary>
        public string CreateNameFromFirstAndLastNames()
        {
            string fullName = string.Empty;
            string firstName = GetFirstName();
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                fullName += firstName + " ";
            }
            string lastName = GetLastName();
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                fullName += lastName;
            }
            return string.IsNullOrWhiteSpace(fullName) ? null : fullName;
        }

        /// <summary>
        /// One blank name yields the other, both blank yield "...", names equal ignoring case yield
        /// the first name once (first "Ann", last "ANN" gives "Ann"), otherwise first then last
        /// with a space.
        /// </summary>
        public override string GetDisplayName()
        {
            string firstName = GetFirstName();
            string lastName = GetLastName();
            if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName))
            {
                return string.IsNullOrWhiteSpace(firstName) ? (string.IsNullOrWhiteSpace(lastName) ? "..." : lastName) : firstName;
            }
            return string.Equals(firstName, lastName, System.StringComparison.InvariantCultureIgnoreCase) ? firstName : firstName + (string.IsNullOrEmpty(firstName) ? "" : " ") + lastName;
        }

        public virtual Dictionary<string, object> ToSearch()
        {
            return base.ToSearch();
        }

        /// <summary>
        /// Orders by last name then first name: first "jane" and last "doe" become "DOE JANE",
        /// section "D" and sort key "DDOE JANE"; a name not starting with a letter, such as last
        /// name "3M" alone, gets section "_" and sort key "_3M".
        /// </summary>
        protected void UpdateSortKeyAndSectionName()
        {
            string firstName = GetFirstName();
            StringBuilder fullName = new StringBuilder(GetLastName());
            if (!string.IsNullOrEmpty(firstName))
            {
                if (!string.IsNullOrEmpty(fullName.ToString()))
                {
                    fullName.Append(" ");
                }
                fullName.Append(firstName);
            }
            if (string.IsNullOrEmpty(fullName.ToString()))
            {
                // With neither name set the base class decides sort key and section.
                base.UpdateSortKeyAndSectionName();
                return;
            }
            string upperName = fullName.ToString().ToUpperInvariant();
            string sectionName = char.IsLetter(upperName, 0) ? upperName.Substring(0, 1) : "_";
            string sortKey = sectionName + upperName;
            SetProperty("SectionName", sectionName);
            SetProperty("SortKey", sortKey);
        }

        #region Related opportunities
        public override async Task<IEnumerable<OpportunityLite>> GetRelatedOpportunity()
        {
            return await ClientServiceProvider.GetParent().RepoFactory.GetOpportunitiesLiteRepo().GetContactRelatedOpportunities(GetRecordId());
        }

        /// <summary>
        /// Persons have no master account here, so this completes with an empty sequence and no
        /// repository is queried.
        /// </summary>
        public override async Task<IEnumerable<OpportunityLite>> GetMasterAccountRelatedOpportunities()
        {
            return new OpportunityLite[0];
        }
        #endregion

        #region Field accessors
        /// <summary>
        /// Upper-cases the first character of each non-blank name, e.g. "jane doe" gives "JD"; one
        /// name gives one letter and none gives an empty string.
        /// </summary>
        public override string GetInitials()
        {
            string firstInitial = string.IsNullOrWhiteSpace(GetFirstName()) ? string.Empty : GetFirstName().Substring(0, 1);
            string lastInitial = string.IsNullOrWhiteSpace(GetLastName()) ? string.Empty : GetLastName().Substring(0, 1);
            return (firstInitial + lastInitial).ToUpperInvariant();
        }

        public string GetFirstName()
        {
            return GetProperty("FirstName")?.ToString();
        }

        public void SetFirstName(string firstName)
        {
            SetProperty("FirstName", firstName);
        }

        public string GetLastName()
        {
            return GetProperty("LastName")?.ToString();
        }

        public void SetLastName(string lastName)
        {
            SetProperty("LastName", lastName);
        }

        public string GetJobTitle()
        {
            // The job title is kept under the "Title" property key.
            return GetProperty("Title")?.ToString();
        }

        public void SetJobTitle(string jobTitle)
        {
            SetProperty("Title", jobTitle);
        }

        public virtual string GetCompanyName()
        {
            return GetProperty("CompanyName")?.ToString();
        }

        public virtual void SetCompanyName(string companyName)
        {
            SetProperty("CompanyName", companyName);
        }
        #endregion
    }
}
