using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using Shared.Models.CoreModel;
using Shared.Constants;
using System.Diagnostics.Contracts;
using static Shared.Models.Model.ChangeResult;
using System.Globalization;
using System.Text;

namespace Shared.Models.Model {
    /* This class represents a Salesforce User object that is
     * synced with the server. The current user is represented by
     * an instance of this class that is synced at login.
     * The server user and the logged-in user are represented
     * by two separate instances of this class.
     */
    public class SalesforceUser : AbstractModelObject, IReferenceable
    {
        public const string TCT_SECTION = "tct_section";
        public const string TCT_SORT = "tct_sort";
        public const string LANGUAGE_LOCALE_KEY = "LanguageLocaleKey";

        string DefaultISOCurrencyCode;
        string LanguageLocale;
        bool CurrentSalesForceUser;

        public IList<ModelField> FieldDetailsList;

        // Static build from JSON method
        public static SalesforceUser BuildFromJson(JObject jsonObject, IClientServiceProvider csp)
        {
            var user = new SalesforceUser();
            user.SetClientServicesProviders(csp);
            user.FromJson(jsonObject);
            return user;
        }

        #region Constructor and Accessors

        public SalesforceUser() : base(new StandardObjectType(ModelConstants.VelririxObjectType.User))
        { 
        }

        // Prefer the value of the Id field; if it is empty,
        // fall back to the core remote id.
        public string GetRemoteId()
        {
            // Whitespace in the Id field counts as empty, so the core remote id is returned
            // instead.
            if (string.IsNullOrWhiteSpace(GetFieldRemoteId()))
                return base.GetRemoteId();
            else
                return GetFieldRemoteId();
        }

        public void SetRemoteId(string remoteId) {
            // Both stores are written so GetRemoteId returns the same value whichever source it
            // reads.
            base.SetRemoteId(remoteId);
            // for user objects on salesforce,
            // the remoteid is also the Id property.
            SetFieldRemoteId(remoteId);
        }

        #endregion
        #region AbstractModelObject methods

        /* Create an instance from fields in a JSON object.
         * This version overrides the default AbstractModelObject
         * to handle fields that are needed for the User Object model.
         */

        public void FromJson(JObject record) {
            // Section, sort key and locale are read after the base load, because they come from
            // the properties that call populates.
            base.FromJson(record);
            SetSectionName(GetProperty(TCT_SECTION, "string")?.ToString());
            SetSortKey(GetProperty(TCT_SORT, "string")?.ToString());
            SetLanguageLocale(GetProperty(LANGUAGE_LOCALE_KEY, "string")?.ToString());
        }

        public JObject ToJson()
        {
            var obj = base.ToJson();
            return obj;
        }

        /* Returns a string for use as the display name for this record.
         * Overrides of this method are encouraged. The override may
         * assume that the record is fully loaded.
         * Examples:
         * Overriding this method with an Account type record
         * that should return the value of the Name property.
         *
         * Overriding this method with a Contact type record
         * that should return the value of the concatenation of the
         * FirstName and LastName properties.
         *
         * Overriding with a reference to a record from another source
         * that has a Name property.
         */

        public override string GetDisplayName()
        {
            string firstname = GetFirstName(), lastname = GetLastName();
            if (!(string.IsNullOrWhiteSpace(firstname) || string.IsNullOrWhiteSpace(lastname)))
            {
                // Names equal apart from case print once, so "Ann"/"ann" gives "Ann". Sort keys
                // compare case-sensitively instead.
                if (string.Equals(firstname, lastname, StringComparison.InvariantCultureIgnoreCase))
                    return firstname;
                else
                    return firstname + " " + lastname;
            }
            if (!string.IsNullOrWhiteSpace(lastname))
                return lastname;
            if (!string.IsNullOrWhiteSpace(firstname))
                return firstname;

            // Used when both names are blank.
            return "No Name";
        }

        public IList<string> AfterLoadFully()
        {
            var updatedFields = base.AfterLoadFully();
            // Copy the value found under the "id" key into the
            // remote id and the "Id" field.
            SetRemoteId(GetProperty("id").ToString());
            return updatedFields;
        }


        // Store the remote id under the "id" key before saving.
        public override void BeforeSave()
        {
            base.BeforeSave();
            // Mirrors the remote id under the lowercase "id" key. That key is answered from
            // this.Id by GetProperty below.
            SetProperty("id", GetRemoteId());
        }


        public override object GetProperty(string key, string dataType)
        {
            // Ordinal and case-sensitive: only "id" is redirected, while "Id" still reads the
            // stored Id field.
            if ("id".Equals(key))
                return this.Id;
            return base.GetProperty(key, dataType);
        }

        public object OnGetProperty(string key, ModelConstants.PropertyDataType type)
        {
            return base.OnGetProperty(key, type);
        }

        #endregion
        #region searching

        public Dictionary<string, object> ToSearch()
        {
            Dictionary<string, object> search = base.ToSearch();
            // collect email values
            List<string> emails = new List<string>();
            foreach (Email email in GetEmailListReadonly())
                emails.Add(email.GetEmailValue());

            search["emails_velririx"] = string.Join(" ", emails);

            // The list is reused for phones, so it must be cleared first or the email values would
            // leak into phones_velririx.
            emails.Clear();
            foreach (Phone phone in GetPhoneListReadonly())
                emails.Add(phone.GetPhoneNumber());

            search["phones_velririx"] = string.Join(" ", emails);
            return search;
        }

        #endregion

        #region SFUSerSpecific

        // Get the list of fields that are documented in the
        // field_details table
        public IList<ModelField> GetRawFieldDetailList()
        {
            return this.FieldDetailsList;
        }

        // Check if this instance represents the
        // current user (the person using the app)
        public bool IsCurrentSalesforceUser() {
            return this.CurrentSalesForceUser;
        }

        // Set this instance as representing the
        // current user.
        public void SetCurrentSalesforceUser(bool value) {
            this.CurrentSalesForceUser = value;
        }

        // Get the default currency option.
        public string GetDefaultISOCurrencyCode()
        {
            return DefaultISOCurrencyCode;
        }

        public void SetDefaultISOCurrencyCode(string value)
        {
            DefaultISOCurrencyCode = value;
        }

        #endregion
        #region Profile

        /* Profile doesn't require a special getter for remoteid.
         * Use CoreModel's Id property. All others use the salesforce
         * column Id so we need to make sure the property is passed
         * in the changeset, and that it is sent to the save observer
         */
        public string GetFieldRemoteId()
        {
            return GetProperty("Id", "string")?.ToString();
        }

        public void SetFieldRemoteId(string remoteId)
        {
            // for user objects on salesforce,
            // the remoteid is also the Id field.
            SetProperty("Id", remoteId);
        }

        #endregion
        #region User
        /// <summary>
        // Getter for isActive field
        /// </summary>
        /// <returns>true if used is active, false if deactivated/suspended/deleted</returns>
        public bool? IsActive()
        {
            var isActive = (bool?)GetProperty(SharedConstants.FIELD_USER_IS_ACTIVE, "boolean");
            // Never returns null. A missing value and false both read as false.
            return isActive.HasValue && isActive.Value ? true : false;
        }

        public void SetIsActive(bool? isActive)
        {
            SetProperty(SharedConstants.FIELD_USER_IS_ACTIVE, isActive);
        }

        /// <summary>
        // Getter for CompanyName field
        /// </summary>
        /// <returns>CompanyName of current user</returns>
        public string GetCompanyName() {
            return GetProperty("CompanyName", "string")?.ToString();
        }
        
        public void SetCompanyName(string companyName) {
            SetProperty("CompanyName", companyName);
        }

        /// <summary>
        // Getter for firstName field
        /// </summary>
        /// <returns>first name of current user</returns>
        public string GetFirstName() {
            return GetProperty(SharedConstants.FIELD_USER_FIRST_NAME, "string")?.ToString();
        }

        /// <summary>
        // Setter for firstName field
        /// </summary>
        /// <param name="firstName">value to set first name to</param>
        public void SetFirstName(string firstName) {
            SetProperty(SharedConstants.FIELD_USER_FIRST_NAME, firstName);
            UpdateSortKey();
        }
        /// <summary>
        /// Getter for LanguageLocale field
        /// </summary>
        /// <returns>the locale userlanguage key denoted by what the user selects in their global profile settings</returns>
        public string GetLanguageLocale()
        {
            return LanguageLocale;
        }
        /// <summary>
        /// Setter for languageLocale field
        /// </summary>
        /// <param name="value">locale for the language to use</param>
        public void SetLanguageLocale(string value)
        {
            LanguageLocale = value;
        }
        /// <summary>
        // Getter for lastName field
        /// </summary>
        /// <returns>last name of current user</returns>
        public string GetLastName() {
            return GetProperty(SharedConstants.FIELD_USER_LAST_NAME, "string")?.ToString();
        }

        /// <summary>
        // Setter for lastName field
        /// </summary>
        /// <param name="lastName">value to set last name to</param>
        public void SetLastName(string lastName) {
            SetProperty(SharedConstants.FIELD_USER_LAST_NAME, lastName);
            UpdateSortKey();
        }

        /// <summary>
        // Getter for photoUrl field
        /// </summary>
        /// <returns>the photo url for the current user</returns>
        public string GetPhotoUrl() {
            return GetProperty("SmallPhotoUrl")?.ToString();
        }

        /// <summary>
        // Setter for photoUrl field
        /// </summary>
        /// <param name="photoUrl">value to set photo url to</param>
        public void SetPhotoUrl(string photoUrl) {
            SetProperty("SmallPhotoUrl", photoUrl);
        }        

        /// <summary>
        // Getter for sectionName field
        /// </summary>
        /// <returns>Section name for current user</returns>
        public string GetSectionName()
        {
            return GetProperty("SectionName")?.ToString();
        }

        /// <summary>
        // Setter for sectionName field
        /// </summary>
        /// <param name="sectionName">value to set section to</param>
        public void SetSectionName(string sectionName)
        {
             SetProperty("SectionName", sectionName);
        }

        /// <summary>
        // Getter for sortKey field
        /// </summary>
        /// <returns>Sort key for current user</returns>
        public string GetSortKey()
        {
            return GetProperty("SortKey")?.ToString();
        }

        /// <summary>
        // Setter for sortKey field
        /// </summary>
        /// <param name="sortKey">value to set sort key to</param>
        public void SetSortKey(string sortKey)
        {
            SetProperty("SortKey", sortKey);
        }
        #endregion
        #region Email

        public Email FindEmailByKey(string emailKey) {
            foreach (Email email in GetEmailListReadonly()) {
                // Keys and labels here compare ordinally and case-sensitively. A blank argument
                // never matches.
                if (!string.IsNullOrWhiteSpace(emailKey) && emailKey.Equals(email.GetKey()))
                    return email;
            }
            return null;
        }

        public Email FindEmailByLabel(string emailLabel) {
            foreach (Email email in GetEmailListReadonly()) {
                if (!string.IsNullOrWhiteSpace(emailLabel) && emailLabel.Equals(email.GetEmailLabel()))
                    return email;
            }
            return null;
        }

        public List<Email> GetEmailListReadonly()
        {
            return GetChildTableReadonly<Email>("emails").ToList();
        }

        public List<Email> GetUniqueEmails()
        {
            List<Email> emails = GetEmailListReadonly();
            List<string> emailValues = new List<string>();
            List<Email> uniqueEmails = new List<Email>();

            foreach (Email email in emails)
            {
                if (!string.IsNullOrWhiteSpace(email.GetEmailValue()))
                {
                    string emailValue = email.GetEmailValue().ToLowerInvariant();
                    if (!emailValues.Contains(emailValue))
                    {
                        uniqueEmails.Add(email);

                        emailValues.Add(emailValue);
                    }
                }
            }

            return uniqueEmails;
        }

#endregion
        #region Phone

        public Phone FindPhoneByKey(string phoneKey) {
            foreach (Phone phone in GetPhoneListReadonly()) {
                if (!string.IsNullOrWhiteSpace(phoneKey) && phoneKey.Equals(phone.GetKey()))
                    return phone;
            }
            return null;
        }

        public Phone FindPhoneByLabel(string phoneLabel) {
            foreach (Phone phone in GetPhoneListReadonly()) {
                if (!string.IsNullOrWhiteSpace(phoneLabel) && phoneLabel.Equals(phone.GetPhoneLabel()))
                    return phone;
            }
            return null;
        }

        public List<Phone> GetPhoneListReadonly()
        {
            return GetChildTableReadonly<Phone>("phones").ToList();
        }

        public List<Phone> GetUniquePhones()
        {
            List<Phone> phones = GetPhoneListReadonly();
            List<string> phoneValues = new List<string>();
            List<Phone> uniquePhones = new List<Phone>();

            foreach (Phone phone in phones)
            {
                if (!string.IsNullOrWhiteSpace(phone.GetPhoneNumber()))
                {
                    String phoneValue = phone.GetPhoneNumber();
                    if (!phoneValues.Contains(phoneValue))
                    {
                        // Raw and normalized forms share one seen-list. ["555-1234", "5551234"]
                        // keeps only the first, because the second's raw value was recorded as the
                        // first's normalized one. ["5551234", "555-1234"] also keeps only the
                        // first, since the second's normalized form is already present.
                        phoneValues.Add(phoneValue);

                        String phoneNormal = phone.GetPhoneNormNumber();
                        // phone format is an added field we have to account for.  If not set, proceed
                        if (!string.IsNullOrWhiteSpace(phoneNormal))
                        {
                            // if they are the same, there is no point in adding it; it is a duplicate
                            if (!phoneValue.Equals(phoneNormal))
                            {
                                // The skipped phone's raw value stays recorded, so a later
                                // identical raw number is also dropped.
                                if (phoneValues.Contains(phoneNormal))
                                    continue;
                                else
                                    phoneValues.Add(phoneNormal);
                            }
                        }
                        uniquePhones.Add(phone);
                    }
                }
            }

            return uniquePhones;
        }

        public DateTime? GetVisitedAt() {
            return (DateTime?)GetProperty("VisitedAt", "date");
        }
        /// <summary>
        /// Set the last visited date for this object.
        /// </summary>
        /// <param name="value"></param>
        public void SetVisitedAt(DateTime? value) {
            SetProperty("VisitedAt", value);
        }

        private void SetEmailList(List<Email> emailList) {
            SetChildTable<Email>("emails", emailList);
        }

        private void SetPhoneList(List<Phone> phoneList) {
            foreach (Phone phone in phoneList)
            {
                // Normalized numbers are recomputed before storing, so the stored list never
                // carries stale forms.
                phone.SetPhoneNormNumber(Phone.NormalizePhoneNumber(phone.GetPhoneNumber()));
            }
            SetChildTable<Phone>("phones", phoneList);
        }

        private void UpdateArrayFieldsChangeListener(string key, ChangeResult.ChangeType type, IRecordInChildTable obj)
        {
            foreach (ModelPropertyChangeListener listener in PropertyChangeListeners)
            {
                listener.OnArrayFieldsChange<IRecordInChildTable>(key, type, obj);
            }
        }
        #endregion
        #region sorting

        public string GetSectionlessSortKey()
        {
            var sortKey = GetProperty("SortKey")?.ToString();
            if (!string.IsNullOrWhiteSpace(sortKey))
                return sortKey.Substring(1);
            return null;
        }

        public void SetSectionlessSortKey(string sectionlessSortKey)
        {
            // Upper-cased before the prefix is taken, so the section is always upper case.
            sectionlessSortKey = sectionlessSortKey.ToUpperInvariant();
            if (!string.IsNullOrWhiteSpace(sectionlessSortKey))
            {
                string section = sectionlessSortKey.Substring(0, 1);
                // FormD splits an accented letter into base letter plus mark, so "É" passes the
                // letter test while the stored section stays "É". Digits and symbols get "_". For
                // example, "1ABC" gives key "_1ABC".
                if (!Char.IsLetter(section.Normalize(NormalizationForm.FormD)[0]))
                {
                    section = "_";
                }
                SetProperty("SortKey", (section + sectionlessSortKey));
                SetProperty("SectionName", section);
            }
            else
            {
                // Blank input gives both key and section "_", so these records sort together with
                // the non-letter ones.
                SetProperty("SortKey", "_");
                SetProperty("SectionName", "_");
            }
        }

        public void UpdateSortKey()
        {
            string firstName = GetFirstName(), lastName = GetLastName();
            if (!string.IsNullOrWhiteSpace(firstName) && !string.IsNullOrWhiteSpace(lastName))
            {
                // Last name comes first, and an identical name is used once. "Smith"/"John" gives
                // sort key "SSMITH JOHN" in section "S".
                SetSectionlessSortKey(lastName.Equals(firstName) ? lastName : (lastName + " " + firstName));
            }
            else if (!string.IsNullOrWhiteSpace(lastName))
            {
                SetSectionlessSortKey(lastName);
            }
            else if (!string.IsNullOrWhiteSpace(firstName))
            {
                SetSectionlessSortKey(firstName);
            }
            else
            {
                SetSectionlessSortKey(string.Empty);
            }
        }
        #endregion

        #region IReferenceable

        public string GetProfileId()
        {
            var profileRefJSONObject = GetProperty(SharedConstants.FIELD_PROFILE_VELRIRIX, "reference") as JObject;
            // Returns null when the profile property is missing or not a JSON object.
            return profileRefJSONObject != null ? Shared.Models.ReferenceObject.FromJson(profileRefJSONObject).GetIdentifier() : null;
        }

        #endregion

        private void LoadFieldDetails()
        {
        }
    }
}
