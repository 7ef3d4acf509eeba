/*
 * Abstract base for contact view models. Subclasses supply the wrapped AbstractContact and its
 * display titles, and nearly every other member delegates to that object, so values reflect
 * whichever instance the subclass holds at the time. RefreshAsync and ReplaceAsync first let the
 * subclass reload or swap its record, then raise change notifications for the list-facing
 * properties. Selection, removal and favorite state are exposed for list binding, and GroupName
 * applies the same initial-letter rule as ContactListItem.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.CoreModel;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;

namespace ViewModel.Models.Contact
{
    public abstract class IContactModel : VmBase, Interface.IFieldValueProvider, IListViewItem, IVelririxObject
    {
        private bool _isRemoved;
        private bool _isSelected;

        /// <summary>
        /// Called on each access by the delegating members, so after a reload they read the new
        /// record without further wiring.
        /// </summary>
        public abstract AbstractContact GetAbstractContact();
        public abstract string NameInitials { get; }
        public abstract string PhotoUrl { get; }
        public abstract string LeftTitle { get; }
        public abstract string RightTitle { get; }
        public abstract string LeftSubTitle { get; }
        public abstract string RightSubTitle { get; }
        public string SearchBasedOn => GetAbstractContact().GetDisplayName();
        /// <summary>
        /// Only an explicit true from the record counts as pending.
        /// </summary>
        public bool IsSyncPending => GetAbstractContact().GetNeedsSync() == true;
        public IList<Phone> GetUniquePhones() => GetAbstractContact().GetUniquePhones();
        public IList<Email> GetUniqueEmails() => GetAbstractContact().GetUniqueEmails();
        public IList<Address> GetUniqueAddresses() => GetAbstractContact().GetUniqueAddresses();
        public IList<string> GetAddressFieldsName() => GetAbstractContact().GetAddressFieldsName();
        public string GetRecordId() => GetAbstractContact().GetRecordId();
        public int? GetSourceId() => GetAbstractContact().GetSourceId();
        public bool IsCompany() => GetAbstractContact().IsCompany();
        public bool IsContact() => GetAbstractContact().IsPerson();
        public bool IsLead() => GetAbstractContact().IsLead();
        /// <summary>
        /// The value is stored on the record, not here; the setter raises a notification even when
        /// the value is unchanged.
        /// </summary>
        public bool IsFavorite
        {
            get => GetAbstractContact().IsFavorite();
            set
            {
                GetAbstractContact().SetIsFavorite(value);
                OnPropertyChanged(nameof(IsFavorite));
            }
        }
        public string GroupName
        {
            get
            {
                // Initials "mk" give "M"; blank or missing initials give "-", matching
                // ContactListItem so both kinds of row land in the same groups.
                if (!string.IsNullOrWhiteSpace(NameInitials)) return NameInitials.Substring(0, 1).ToUpper();
                return "-";
            }
        }
        public abstract string Name { get; }
        public abstract string MetaDataTypeName { get; }
        public abstract bool IsSalesForce { get; }
        public abstract bool IsSalesforceEditable { get; }
        public abstract void SetValue(string key, object value);
        protected abstract Task RefreshBaseItemAsync();
        protected abstract Task ReplaceBaseItemAsync(string id);
        public abstract RecordSyncStatus GetRecordSyncStatus();

        /// <summary>
        /// Subclasses extend this by calling the base version and adding their own property names,
        /// as Contact does.
        /// </summary>
        protected virtual void NotifyListViewItemChanged()
        {
            OnPropertyChanged(nameof(NameInitials));

            OnPropertyChanged(nameof(PhotoUrl));
            OnPropertyChanged(nameof(LeftTitle));
            OnPropertyChanged(nameof(RightTitle));
            OnPropertyChanged(nameof(LeftSubTitle));
            OnPropertyChanged(nameof(RightSubTitle));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(IsSalesForce));
            OnPropertyChanged(nameof(GroupName));
            OnPropertyChanged(nameof(IsFavorite));
        }

        public object GetValue(string key) => GetAbstractContact().GetProperty(key);
        public object GetValue(string key, string dataType) => GetAbstractContact().GetProperty(key, dataType);
        
        public virtual string Id => throw new NotImplementedException("Must implement this method");

        /// <summary>
        /// Defaults to the subclass's metadata type name, such as "Account" or "Contact".
        /// </summary>
        public virtual string ModelType => MetaDataTypeName;

        /// <summary>
        /// Unlike IsSelected, this setter notifies even when the value does not change.
        /// </summary>
        public bool IsRemoved
        {
            get => _isRemoved;
            set
            {
                _isRemoved = value;
                OnPropertyChanged(nameof(IsRemoved));
            }
        }

        public async Task RefreshAsync()
        {
            // The order matters: notifications fired before the await completes would make
            // bindings re-read the old record.
            await RefreshBaseItemAsync();
            NotifyListViewItemChanged();
        }

        public async Task ReplaceAsync(string id)
        {
            await ReplaceBaseItemAsync(id);
            NotifyListViewItemChanged();
        }

        public async Task<IReferenceable> GetResolvedReferenceAsync(string fieldName, IClientServiceProvider csp = null)
        {
            // Resolution goes entirely through the record's GetReference; the service provider
            // argument is not consulted here.
            return await GetAbstractContact().GetReference(fieldName);
        }

        public ReferenceObject AsReferenceObject()
        {
            // Builds the reference from the record's display name, its metadata type and its
            // record id.
            return new ReferenceObject(GetAbstractContact().GetDisplayName(), GetAbstractContact().GetVelririxType().GetMetaType(), GetRecordId());
        }

        public void SetVisitedAt(DateTime utcDateTime)
        {
            // The null-conditional call makes a model with no record do nothing here rather than
            // throw.
            GetAbstractContact()?.SetVisitedAt(utcDateTime);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }


        public async Task<VelririxActivityItem[]> GetRelatedActivity()
        {
            return await GetAbstractContact().GetRelatedActivity();
        }

        public async Task<IEnumerable<OpportunityLite>> GetRelatedOpportunity()
        {
            return await GetAbstractContact().GetRelatedOpportunity();
        }

        public async Task<IEnumerable<OpportunityLite>> GetMasterAccountRelatedOpportunities()
        {
            return await GetAbstractContact().GetMasterAccountRelatedOpportunities();
        }
    }
}
