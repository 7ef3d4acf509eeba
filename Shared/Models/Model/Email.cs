using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    /// <summary>
    /// Encapsulates a Email address
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Email : IRecordInChildTable, IModelField, IParentIdInChildObject, IChildObjectWithLabel
    {

        /// <summary>
        /// These constants double as the JSON property names for key, label and value, so renaming
        /// one changes the serialized form that Clone reads back.
        /// </summary>
        public const string LABEL = "label";
        public const string KEY = "key";
        public const string VALUE = "value";

        /// <summary>
        /// With MemberSerialization.OptIn only fields marked JsonProperty are written; a new field
        /// without the attribute is dropped by Clone.
        /// </summary>
        [JsonProperty("allowsMatches")] private int _allowsMatches;
        [JsonProperty("emailContactId")] private string _emailContactId;
        [JsonProperty("z3contact")] private int? _z3Contact;
        [JsonProperty("emailUserId")] private string _emailUserId;
        [JsonProperty(VALUE)] private string _emailValue;
        [JsonProperty(KEY)] private string _emailKey;
        [JsonProperty(LABEL)] private string _emailLabel;
        [JsonProperty("normalizedEmail")] private string _emailNormalized;

        /// <summary>
        /// Make a new empty email
        /// </summary>
        public Email()
        {
        }
        /// <summary>
        /// Make a new email with the passed in values
        /// </summary>
        public Email(string emailContactId, string emailKey, string emailLabel, string emailValue)
        {
            // Only this constructor enables matching; the empty constructor leaves _allowsMatches
            // at 0.
            _allowsMatches = 1;
            _emailContactId = emailContactId;
            _z3Contact = null;
            _emailKey = emailKey;
            _emailLabel = emailLabel;
            _emailValue = emailValue;
            // The normalized form is derived only here; a later SetEmailValue leaves it unchanged
            // unless SetNormalizedEmail is also called.
            _emailNormalized = NormalizeEmail(emailValue);
        }


        /// <summary>
        /// Finds the first item in the list whose label matches
        /// </summary>
        /// <param name="list">list of labelTypes</param>
        /// <param name="labelToFind">case insensitive match of name</param>
        /// <returns>The first object in the list that matches or <code>null</code></returns>
        public IChildObjectWithLabel FindInListByLabel(List<IChildObjectWithLabel> list, string labelToFind)
        {
            // A blank label or an empty list yields null. Items whose label is null never match,
            // and with duplicate labels the first one in list order wins.
            if (string.IsNullOrWhiteSpace(labelToFind)) return null;
            if (list == null || !list.Any()) return null;
            foreach (var item in list)
            {
                if (labelToFind.Equals(item.GetLabel(), StringComparison.InvariantCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        public string GetParentId()
        {
            return GetEmailContactId();
        }

        public void SetParentId(string value)
        {
            SetEmailContactId(value);
        }




        /// <summary>
        /// Copies by a JSON round-trip, so only the JsonProperty fields carry over, and T must be
        /// able to read this Email's JSON.
        /// </summary>
        public T Clone<T>() where T : IRecordInChildTable
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this, Formatting.None));
        }


        public void CopyFrom<T>(T item) where T: IRecordInChildTable
        {
            // Anything that is not an Email is ignored without error and leaves this instance
            // unchanged.
            var model = item as Email;
            if (model == null) return;

            // Copies every serialized field, so the result matches what Clone would produce.
            _allowsMatches = model.GetAllowsMatches();
            _emailContactId = model.GetEmailContactId();
            _z3Contact = model.GetZ3Contact();
            _emailUserId = model.GetEmailUserId();
            _emailValue = model.GetEmailValue();
            _emailKey = model.GetKey();
            _emailLabel = model.GetEmailLabel();
            _emailNormalized = model.GetNormalizedEmail();
        }

        public object FindInListByKey<T>(IList<T> list, string keyToFind) where T: IRecordInChildTable
        {
            // Same rules as FindInListByLabel: blank key or empty list gives null, the
            // case-insensitive match ignores culture, and the first match wins.
            if (!string.IsNullOrWhiteSpace(keyToFind) && list != null && list.Any())
            {
                foreach (var item in list)
                {
                    if (keyToFind.Equals(item.GetKey(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        public IList<string> GetAdditionalKeyValues()
        {
            return new List<string>();
        }

        public ImmutableList<string> GetEffectivePrimaryKeyValues<T>(IList<T> list, string parentRecordId)
            where T : IRecordInChildTable
        {
            // Key order is parent id, then email key, then any additional values. Example: parent
            // "c1", key "home" gives ["c1", "home"].
            var primaryKeys = new List<string>() { parentRecordId, GetKey() };
            primaryKeys.AddRange(GetAdditionalKeyValues());
            return primaryKeys.ToImmutableList();
        }

        #region implement IChildObjectWithLabel
        public string GetKey()
        {
            return _emailKey;
        }

        public string GetLabel()
        {
            return _emailLabel;
        }

        public bool IsEmpty()
        {
            // Null, empty and whitespace-only values all count as empty.
            return string.IsNullOrEmpty(_emailValue?.Trim());
        }

        public string GetParentRecordId()
        {
            return _emailContactId;
        }

        public void SetParentRecordId(string value)
        {
            _emailContactId = value;
        }

        public int GetMergedId()
        {
            // Emails carry no merged id; this always returns 0 and SetMergedId discards its
            // argument.
            return default(int);
        }

        public void SetMergedId(int mergedId)
        {
        }
        #endregion

        #region IModelField implementation
        /// <summary>
        /// Table Field: email_value - The value For The email
        /// </summary>
        /// <returns>string</returns>
        public string GetValue()
        {
            return _emailValue;
        }

        /// <summary>
        /// Table Field: email_value - The value For The email, which is an email
        /// </summary>
        /// <param name="value">data as string</param>
        public void SetValue(string value)
        {
            _emailValue = value;
        }
        #endregion

        #region constants define database table columns

        /// <summary>
        /// Whether this email may be used for matching
        /// </summary>
        /// <returns>int</returns>
        public int GetAllowsMatches()
        {
            return _allowsMatches;
        }

        /// <summary>
        /// Whether this email may be used for matching
        /// </summary>
        /// <param name="value">int</param>
        public void SetAllowsMatches(int value)
        {
            _allowsMatches = value;
        }

        /// <summary>
        /// Table Field: email_contact_id - primary key for to link with contact table
        /// </summary>
        /// <returns>string</returns>
        public string GetEmailContactId()
        {
            return _emailContactId;
        }

        /// <summary>
        /// Table Field: email_contact_id - primary key for to link with contact table
        /// </summary>
        /// <param name="value">string</param>
        public void SetEmailContactId(string value)
        {
            _emailContactId = value;
        }

        /// <summary>
        /// Table Field: email_user_id - uniquely identify this VELRIRIX user
        /// </summary>
        /// <returns>string</returns>
        public string GetEmailUserId()
        {
            return _emailUserId;
        }

        /// <summary>
        /// Table Field: email_user_id - uniquely identify this VELRIRIX user
        /// </summary>
        /// <param name="value">string</param>
        public void SetEmailUserId(string value)
        {
            _emailUserId = value;
        }



        /// <summary>
        /// Table Field: email_key - unique key for an email data item (think classification)
        /// </summary>
        /// <param name="value">string</param>
        public void SetKey(string value)
        {
            _emailKey = value;
        }

        /// <summary>
        /// Table Field: email_label - user readable tag for email key
        /// </summary>
        /// <returns>string</returns>
        public string GetEmailLabel()
        {
            return _emailLabel;
        }

        /// <summary>
        /// Table Field: email_label - user readable tag for email key
        /// </summary>
        /// <param name="value">string</param>
        public void SetEmailLabel(string value)
        {
            _emailLabel = value;
        }

        /// <summary>
        /// Table Field: email_value - The value of the email
        /// </summary>
        /// <returns>string</returns>
        public string GetEmailValue()
        {
            return _emailValue;
        }

        /// <summary>
        /// Table Field: email_value - The value of the email
        /// </summary>
        /// <param name="value">string</param>
        public void SetEmailValue(string value)
        {
            _emailValue = value;
        }

        /// <summary>
        /// Table Field: normalized_value - The normalized value of the email
        /// </summary>
        /// <returns>string</returns>
        public string GetNormalizedEmail()
        {
            return _emailNormalized;
        }

        /// <summary>
        /// Table Field: normalized_value - The normalized value of the email
        /// </summary>
        /// <param name="value">string</param>
        public void SetNormalizedEmail(string value)
        {
            _emailNormalized = value;
        }

        /// <summary>
        /// The z3 contact reference id
        /// </summary>
        /// <returns>int?</returns>
        public int? GetZ3Contact()
        {
            return _z3Contact;
        }

        /// <summary>
        /// The z3 contact reference id
        /// </summary>
        /// <param name="value">int?</param>
        public void SetZ3Contact(int? value)
        {
            _z3Contact = value;
        }
        #endregion

        #region utility

        public string AsString()
        {
            return "emailkey " + _emailKey + " label " + _emailLabel + " email value " + _emailValue;
        }

        private string HashKey()
        {
            // Each part is trimmed and a null part becomes empty, but the separators stay.
            // Example: key " home", label null, value "a@b" gives "home::::a@b".
            return _emailKey?.Trim() + "::" + _emailLabel?.Trim() + "::" + _emailValue?.Trim();
        }

        #endregion


        public static string NormalizeEmail(string email)
        {
            if (!string.IsNullOrEmpty(email))
            {
                // FormD only splits accented characters into a base letter plus a combining mark,
                // so "é" becomes "e" followed by U+0301. Case and surrounding spaces are left as
                // given.
                return email.Normalize(NormalizationForm.FormD);
            }
            // Null and empty input both give an empty string, so the constructor never stores a
            // null normalized value.
            return string.Empty;
        }
    }
}
