/*
 * Holds one phone entry of a contact's child table: a key, label and number, a normalized number
 * with common separators removed, and contact, aux and user owner ids. Only the four members with
 * JsonProperty attributes (PhoneContactId, key, label, value) are serialized by default Newtonsoft
 * rules, so Clone uses CopyFrom to carry more. The effective key is the parent id plus the phone
 * key, and lookups by key or label ignore case. The merged-id and value accessors throw
 * NotSupportedException.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Shared.Models.CoreModel;

namespace Shared.Models.Model
{
    public class Phone : IRecordInChildTable, IModelField, IParentIdInChildObject, IChildObjectWithLabel
    {
        protected int? PhoneId;

        [JsonProperty(PropertyName = "PhoneContactId")]
        protected string PhoneContactId;

        protected string PhoneContactAuxId;
        protected string PhoneUserId;

        public const string LABEL = "label";
        public const string KEY = "key";
        public const string VALUE = "value";

        [JsonProperty(PropertyName = KEY)]
        protected string PhoneKey;
        [JsonProperty(PropertyName = LABEL)]
        protected string PhoneLabel;
        [JsonProperty(PropertyName = VALUE)]
        protected string PhoneNumber;
        protected string NormalizedPhoneNumber;

        public Phone(string phoneContactId, string phoneContactAuxId, string phoneKey,
            string phoneLabel, string phoneNumber)
        {
            PhoneContactId = phoneContactId;
            PhoneContactAuxId = phoneContactAuxId;
            PhoneKey = phoneKey;
            PhoneLabel = phoneLabel;
            PhoneNumber = phoneNumber;
            // The normalized number is derived once here; SetPhoneNumber keeps it in step, while
            // SetPhoneNormNumber sets it on its own.
            NormalizedPhoneNumber = NormalizePhoneNumber(phoneNumber);
        }

        public IChildObjectWithLabel FindInListByLabel(List<IChildObjectWithLabel> list, string labelToFind)
        {
            // A blank label or an empty list gives null; otherwise the first case-insensitive
            // label match is returned.
            if (string.IsNullOrWhiteSpace(labelToFind))
            {
                return null;
            }
            if (list == null || !list.Any())
            {
                return null;
            }

            foreach (IChildObjectWithLabel item in list) 
                if (labelToFind.Equals(item.GetLabel(), System.StringComparison.InvariantCultureIgnoreCase))
                    return item;

            return null;
        }

        public string GetParentId() => GetPhoneContactId();
        public void SetParentId(string value) => SetPhoneContactId(value);

        public T Clone<T>() where T : IRecordInChildTable
        {
            var clone = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(
                Newtonsoft.Json.JsonConvert.SerializeObject(this, Formatting.None));
            // JSON carries only four values, so CopyFrom then copies the six fields it handles,
            // including the aux id and normalized number.
            if (clone is Phone clonedPhone)
                clonedPhone.CopyFrom(this);
            return clone;
        }

        public void CopyFrom<T>(T item) where T : IRecordInChildTable
        {
            if (item is Phone thatPhone)
            {
                PhoneContactId = thatPhone.GetPhoneContactId();
                PhoneContactAuxId = thatPhone.GetPhoneContactAuxId();
                PhoneKey = thatPhone.GetKey();
                PhoneLabel = thatPhone.GetPhoneLabel();
                PhoneNumber = thatPhone.GetPhoneNumber();
                NormalizedPhoneNumber = thatPhone.GetPhoneNormNumber();
            }
        }

        public object FindInListByKey<T>(IList<T> list, string keyToFind) where T : IRecordInChildTable
        {
            // Returns the first item whose key equals keyToFind ignoring case, or null for a blank
            // key or an empty list.
            if (!string.IsNullOrWhiteSpace(keyToFind))
            {
                if (list != null && list.Any())
                {
                    foreach (var item in list)
                    {
                        if (keyToFind.Equals(item.GetKey(), System.StringComparison.InvariantCultureIgnoreCase))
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
            // With no extra parts the effective key is [parentRecordId, PhoneKey].
            return new List<string>();
        }

        public ImmutableList<string> GetEffectivePrimaryKeyValues<T>(IList<T> list, string parentRecordId) where T : IRecordInChildTable
        {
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
            return PhoneKey;
        }

        public string GetLabel()
        {
            return PhoneLabel;
        }

        /// <summary>
        /// A null, empty or whitespace-only number counts as empty.
        /// </summary>
        public bool IsEmpty() => string.IsNullOrEmpty(PhoneNumber?.Trim());
        public string GetParentRecordId()
        {
            return GetPhoneContactId();
        }

        public void SetParentRecordId(string parentRecordId)
        {
            SetPhoneContactId(parentRecordId);
        }

        public int GetMergedId()
        {
            throw new System.NotSupportedException();
        }

        public void SetMergedId(int mergedId)
        {
            throw new System.NotSupportedException();
        }

        public void SetKey(string value)
        {
            PhoneKey = value;
        }

        public string GetValue()
        {
            throw new System.NotSupportedException();
        }

        public void SetValue(string fieldValue)
        {
            throw new System.NotSupportedException();
        }

        public string GetPhoneContactId()
        {
            return PhoneContactId;
        }

        private void SetPhoneContactId(string value)
        {
            PhoneContactId = value;
        }

        public string GetPhoneContactAuxId()
        {
            return PhoneContactAuxId;
        }

        public void SetPhoneContactAuxId(string value)
        {
            PhoneContactAuxId = value;
        }

        public string GetPhoneUserId()
        {
            return PhoneUserId;
        }

        public void SetPhoneUserId(string value)
        {
            PhoneUserId = value;
        }

        public string GetPhoneLabel()
        {
            return PhoneLabel;
        }

        public void SetPhoneLabel(string value)
        {
            PhoneLabel = value;
        }

        public string GetPhoneNumber()
        {
            return PhoneNumber;
        }

        public void SetPhoneNumber(string value)
        {
            PhoneNumber = value;
            // Setting the number also refreshes the normalized form.
            SetPhoneNormNumber(NormalizePhoneNumber(PhoneNumber));
        }

        public string GetPhoneNormNumber()
        {
            return NormalizedPhoneNumber;
        }

        public void SetPhoneNormNumber(string value)
        {
            NormalizedPhoneNumber = value;
        }

        public string AsString()
        {
            return "phonekey " + PhoneKey + " phonelabel " + PhoneLabel + " phonenumber " + PhoneNumber;
        }

        public static string NormalizePhoneNumber(string phoneNumber)
        {
            // Null or empty gives ""; otherwise separators are stripped, e.g. "+1 (23) 45-6"
            // becomes "123456".
            return string.IsNullOrEmpty(phoneNumber) ? string.Empty : StripPhoneNumberSeparators(phoneNumber);
        }

        /// <summary>
        /// Joins key, label and number with "::", using "" for missing parts; e.g. key "k", no
        /// label and number "1" give "k::::1".
        /// </summary>
        protected string HashKey() => (string.IsNullOrEmpty(PhoneKey) ? string.Empty : PhoneKey) + "::" +
               (string.IsNullOrEmpty(PhoneLabel) ? string.Empty : PhoneLabel) + "::" +
               (string.IsNullOrEmpty(PhoneNumber) ? string.Empty : PhoneNumber);

        private static string StripPhoneNumberSeparators(string s)
        {
            // Only spaces, hyphens, commas, plus signs and parentheses are removed; dots and
            // letters are kept.
            return s.Trim().
                Replace(" ", string.Empty).
                Replace("-", string.Empty).
                Replace(",", string.Empty).
                Replace("+", string.Empty).
                Replace("(", string.Empty).
                Replace(")", string.Empty);
        }
    }
}
