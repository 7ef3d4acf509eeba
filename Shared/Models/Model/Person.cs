/*
 * Extends AbstractPerson with building from JSON, the supported address types, search indexing
 * that leaves out merged records, and a cached link to a company. GetCompany prefers the stored
 * account reference and otherwise loads by the cached company id through the contact repository.
 * SetCompany asks each listener before changing the link, updates the id and cached object, then
 * tells the listeners it changed.
 */
using System.Threading.Tasks;
using Shared.Constants;
using Shared.Models.CoreModel;
using Shared.Utils;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Models.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Person : AbstractPerson
    {
        #region PublicMethods

        public static Person BuildFromJson(JObject json, IClientServiceProvider csp)
        {
            var person = new Person();
            // The service provider is attached before the JSON is loaded.
            person.SetClientServicesProviders(csp);
            person.FromJson(json);
            return person;
        }

        public Person() : base(ModelConstants.VelririxObjectType.Person)
        {
            // default displays visible
            SetProperty("is_hidden", false);
        }

        #region metadata

        public ModelConstants.AddressType[] GetSupportedAddressTypes()
        {
            return new[]
            {
                ModelConstants.AddressType.MailingAddress,
                ModelConstants.AddressType.OtherAddress
            };
        }
        #endregion

        /// <summary>
        /// This hides rather than overrides the base method, so it runs only through a Person-typed
        /// reference. A merged record yields null and is left out of search.
        /// </summary>
        public new Dictionary<string, object> ToSearch()
        {
            return GetMergedContactRecordId() == null ? base.ToSearch() : null;
        }

        #endregion

        private Company _companyObject;
        public async Task<Company> GetCompany()
        {
            // With a reference present the company is loaded again on each call and the cache is
            // replaced. Without one, the cached company or the id-based load is used, and null is
            // returned when no company id is known.
            var icompany = await GetReference(SharedConstants.FIELD_ACCOUNTID_VELRIRIX);
            if (icompany != null)
            {
                // Have a reference so return it
                _companyObject = await ClientServiceProvider.GetParent().RepoFactory.GetContactRepository().GetByRecordId<Company>(icompany.GetRecordId(), true, true);
            }
            else
            {
                // Must not load company details
                if (this._companyId == null)
                {
                    return null;
                }
                // Only grab the model if don't have yet
                if (this._companyObject == null)
                {
                    _companyObject = await ClientServiceProvider.GetParent().RepoFactory.GetContactRepository().GetByRecordId<Company>(_companyId, false, true);
                }
            }
            return _companyObject;
        }

        public void SetCompany(Company company)
        {
            // A company that has no record id is ignored.
            if (company != null && string.IsNullOrEmpty(company.GetRecordId()))
            {
                return;
            }
            // Equals doesn't work null so checking manually cause if others property don't get updated 
            if (company == null && this._companyId == null)
            {
                return;
            }
            foreach (var listener in PropertyChangeListeners)
            {
                // Any listener returning false cancels the change before anything is modified.
                if (!listener.OnBeforeReferenceChange(SharedConstants.FIELD_ACCOUNTID_VELRIRIX, company))
                {
                    return;
                }
            }
            // The same company id only fills an empty cache and sends no change notification.
            if (Equals(this._companyId, company?.GetCompanyId()))
            {
                // If they're the company id then existing... could just be trying to update cached object
                if (_companyObject == null)
                {
                    _companyObject = company;
                }
                return;
            }
            if (company == null)
            {
                _companyId = null;
                this._companyId = null;
                _companyObject = null;
            }
            else
            {
                _companyId = company.GetCompanyId();
                this._companyId = company.GetRecordId();
                _companyObject = company;
            }
            foreach (var listener in PropertyChangeListeners)
            {
                listener.OnReferenceChanged(SharedConstants.FIELD_ACCOUNTID_VELRIRIX);
            }
        }
    }
}
