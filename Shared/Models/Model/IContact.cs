/*
 * Contract for a contact record that combines the model, property collection, reference and
 * serialization contracts. Address, email, phone and relationship data are read and replaced as
 * whole lists rather than item by item. The merged-contact members link a contact to an
 * IMergedContact, which groups original contacts. Related activity and opportunities are loaded
 * asynchronously.
 */
namespace Shared.Models.Model
{
    using Shared.Contact;
    using Shared.Models.ActivityItem;
    using Shared.Models.CoreModel;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using static ModelConstants;

    public interface IContact : IModelObject, IModelPropertyCollection, IReferenceable, ISerializable
    {
        string GetDivision();

        string GetMergedContactRecordId();

        void SetMergedContactRecordId(string value);

        /// <summary>
        /// Resolves the merged contact object. The record id it relates to is read and written
        /// through the two members above.
        /// </summary>
        IMergedContact GetMergedContact();

        List<Address> GetCopyOfAddressList();

        void SetAddressList(List<Address> addresses);

        List<Email> GetCopyOfEmailList();

        void SetEmailList(List<Email> emailList);

        /// <summary>
        /// Nullable, unlike GetHasEmail, so the address flag can be left unset (null) as well as
        /// true or false.
        /// </summary>
        bool? GetHasAddress();

        void SetHasAddress(bool? hasAddress);

        bool GetHasEmail();

        void SetHasEmail(bool hasEmail);

        bool IsFavorite();

        void SetIsFavorite(bool isFavorite);

        string GetInitials();

        void SetIsHidden(bool hidden);

        bool IsCompany();

        bool IsLead();

        bool IsMergedContact();

        bool IsOriginalContact();

        bool IsPerson();

        bool IsSalesforce();

        List<Phone> GetCopyOfPhoneList();

        void SetPhoneList(List<Phone> phoneList);

        string GetPhotoURL();

        void SetPhotoURL(string photoURL);

        string GetSectionName();

        void SetSectionName(string sectionName);

        string GetSortKey();

        void SetSortKey(string sortKey);

        /// <summary>
        /// Repeats the ISerializable member so it can be called through IContact. Implementations
        /// fill info when the contact is serialized.
        /// </summary>
        void GetObjectData(SerializationInfo info, StreamingContext context);

        int? GetSourceId();

        List<string> GetSupportedAddressFieldNames();

        AddressType[] GetSupportedAddressTypes();

        List<Address> GetUniqueAddresses();

        List<Email> GetUniqueEmails();

        List<Phone> GetUniquePhones();

        List<ContactRelationship> GetRelationships();

        void SetRelationships(List<ContactRelationship> relations);

        DateTime? GetVisitedAt();

        void SetVisitedAt(DateTime? visitedAt);

        List<string> GetAddressFieldsName();

        Task<VelririxActivityItem[]> GetRelatedActivity();

        Task<IEnumerable<OpportunityLite>> GetRelatedOpportunity();
    }
}
