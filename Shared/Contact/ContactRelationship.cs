/*
 * Represents one link from a contact to a typed record, stored as a row in a child table owned by
 * that contact. The four values sit in private properties that Json.NET still reads and writes
 * through their JsonProperty attributes, which lets Clone round-trip the object. Lookups match on
 * the key, while HashKey and ToReferenceObject use the type and id value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;

namespace Shared.Contact
{
    public class ContactRelationship : IRecordInChildTable, IModelField
    {
        /// <summary>
        /// The property is private, so callers reach it only through the Get and Set methods, but
        /// the attribute keeps it in the JSON form.
        /// </summary>
        [JsonProperty("ContactId")]
        private string ContactId { get; set; }

        [JsonProperty("Key")]
        private string Key { get; set; }

        [JsonProperty("SalesforceType")]
        private string SalesforceType { get; set; }

        [JsonProperty("IdValue")]
        private string IdValue { get; set; }

        public ContactRelationship()
        {
        }

        public ContactRelationship(string id, string key, string salesforceType, string idValue)
        {
            ContactId = id;
            Key = key;
            SalesforceType = salesforceType;
            IdValue = idValue;
        }

        /// <summary>
        /// Copies by serializing this object and deserializing the text as T, so T must accept this
        /// JSON shape.
        /// </summary>
        public T Clone<T>() where T : IRecordInChildTable
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// An item of any other type is ignored, and this object stays unchanged.
        /// </summary>
        public void CopyFrom<T>(T item) where T : IRecordInChildTable
        {
            if (item is ContactRelationship contactRelationship)
            {
                ContactId = contactRelationship.GetContactId();
                IdValue = contactRelationship.GetIdValue();
                SalesforceType = contactRelationship.GetSalesforceType();
                Key = contactRelationship.GetKey();
            }
        }

        /// <summary>
        /// Returns the first item whose key equals keyToFind ignoring case. Returns null for a
        /// blank key, a null or empty list, or no match.
        /// </summary>
        public object FindInListByKey<T>(IList<T> list, string keyToFind) where T : IRecordInChildTable
        {
            if (!string.IsNullOrWhiteSpace(keyToFind) && list != null && list.Any())
            {
                foreach (var phoneNumber in list)
                {
                    if (keyToFind.Equals(phoneNumber.GetKey(), StringComparison.InvariantCultureIgnoreCase))
                        return phoneNumber;
                }
            }

            return null;
        }

        public IList<string> GetAdditionalKeyValues()
        {
            return null;
        }

        /// <summary>
        /// Puts the parent id first and this key second. GetAdditionalKeyValues returns null here,
        /// so the result is always two entries, for example ("c1", "home").
        /// </summary>
        public ImmutableList<string> GetEffectivePrimaryKeyValues<T>(IList<T> list, string parentRecordId) where T : IRecordInChildTable
        {
            var listKeys = new List<string>() { parentRecordId, GetKey() };

            listKeys.AddRange(GetAdditionalKeyValues() ?? new List<string>());

            return listKeys.ToImmutableList();
        }

        public string GetKey()
        {
            return Key;
        }

        public string GetLabel()
        {
            return string.Empty;
        }

        /// <summary>
        /// A relationship without an id value counts as empty even when its key and type are set.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(IdValue);
        }

        public string GetParentRecordId()
        {
            return GetContactId();
        }

        public void SetParentRecordId(string parentRecordId)
        {
            SetContactId(parentRecordId);
        }

        /// <summary>
        /// Merged ids are not kept. The getter always returns 0 and the setter discards its input.
        /// </summary>
        public int GetMergedId()
        {
            return 0;
        }

        public void SetMergedId(int mergedId)
        {
        }

        public string GetContactId()
        {
            return ContactId;
        }

        public void SetContactId(string value)
        {
            ContactId = value;
        }

        public string GetIdValue()
        {
            return IdValue;
        }

        public void SetIdValue(string value)
        {
            IdValue = value;
        }

        public void SetKey(string value)
        {
            Key = value;
        }

        public string GetValue()
        {
            return string.Empty;
        }

        public void SetValue(string fieldValue)
        {
        }

        public string GetSalesforceType()
        {
            return SalesforceType;
        }

        public void SetSalesforceType(string value)
        {
            SalesforceType = value;
        }

        public ReferenceObject ToReferenceObject()
        {
            return new ReferenceObject(SalesforceType, IdValue);
        }

        /// <summary>
        /// Joins contact id, type and id value with no separator, so "c1", "Lead" and "00Q1" give
        /// "c1Lead00Q1".
        /// </summary>
        public string HashKey()
        {
            return ContactId + SalesforceType + IdValue;
        }
    }
}
