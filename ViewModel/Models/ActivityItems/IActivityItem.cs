/*
 * Abstract base for the list-view wrappers around Velririx activity items. Subclasses supply the
 * wrapped item through GetVelririxActivityItem plus their own field access and reload logic. This
 * class builds shared behaviour on that accessor: sync state and error details, reference
 * resolution, change tracking and the refresh cycle. RefreshAsync and ReplaceAsync first let the
 * subclass reload its wrapped item and only then call NotifyListViewItemChanged, so change
 * notifications follow the new data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Shared.Models;
using Shared.Models.ActivityItem;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;
using System.Threading.Tasks;
using ViewModel.Models.Interface;

namespace ViewModel.Models.ActivityItems
{
    public abstract class IActivityItem : VmBase, IFieldValueProvider, IListViewItem, IVelririxObject
    {
        private bool _isRemoved;

        /// <summary>
        /// A null NeedSync value is treated as not pending.
        /// </summary>
        public bool IsSyncPending => GetVelririxActivityItem().GetNeedSync() ?? false;

        public string ModelType => MetaDataTypeName;

        public string SearchBasedOn => GetVelririxActivityItem()?.GetSubject();

        public bool IsRemoved
        {
            get => _isRemoved;
            // Raises change notification on every assignment, even when the value is unchanged.
            set
            {
                _isRemoved = value;
                OnPropertyChanged(nameof(IsRemoved));
            }
        }

        /// <summary>
        /// Called to refresh this model's underlying data.
        /// </summary>
        public async System.Threading.Tasks.Task RefreshAsync()
        {
            await RefreshBaseItemAsync();
            NotifyListViewItemChanged();
        }

        /// <summary>
        /// Called to reload this model's underlying data by record ID. Use when the record will have a
        /// new record ID as a result of the refresh.
        /// </summary>
        public async System.Threading.Tasks.Task ReplaceAsync(string newId)
        {
            await ReplaceBaseItemAsync(newId);
            NotifyListViewItemChanged();
        }

        public async Task<IReferenceable> GetResolvedReferenceAsync(string fieldName, Shared.IClientServiceProvider csp)
        {
            if (csp == null)
            {
                throw new ArgumentNullException(nameof(csp));
            }

            IReferenceable retVal = null;
            // The field is read with the "reference" data type. The value may already be a
            // ReferenceObject, or ReferenceObject.Create converts it; when neither yields an
            // object, the method returns null.
            var val = GetVelririxActivityItem().GetValue(fieldName, "reference");
            var referenceObject = val as ReferenceObject ?? ReferenceObject.Create(val);
            if (referenceObject != null)
            {
                // The client service provider is attached before GetReference is awaited, which is
                // why a null csp is rejected up front.
                referenceObject.SetClientServiceCallbacks(csp);
                retVal = await referenceObject.GetReference(true);
            }
            return retVal;
        }

        public ReferenceObject AsReferenceObject()
        {
            // Builds a new reference from the wrapped item's type and identifier on each call.
            return new ReferenceObject(GetVelririxActivityItem().GetActivityItemType(), GetVelririxActivityItem().GetIdentifier());
        }

        protected abstract System.Threading.Tasks.Task RefreshBaseItemAsync();

        protected abstract System.Threading.Tasks.Task ReplaceBaseItemAsync(string newId);

        /// <summary>
        /// Event and Task override this, call the base first, and then raise their own properties.
        /// </summary>
        protected virtual void NotifyListViewItemChanged()
        {
            foreach (PrimaryDisplayField field in ListViewFields)
            {
                field.Refresh();
            }
            OnPropertyChanged(nameof(IsSalesForce));
        }

        public abstract VelririxActivityItem GetVelririxActivityItem();

        public abstract List<PrimaryDisplayField> ListViewFields { get; set; }

        public bool IsSelected { get; set; }

        public abstract string Id { get; }

        public abstract ReferenceObject GetReferenceFieldValue(string key);

        public abstract object GetValue(string key);

        public abstract object GetValue(string key, string dataType);

        public void BeginChangeTracking()
        {
            VelririxActivityItem velririxActivityItem = GetVelririxActivityItem();
            // Skips a null item and one that already tracks changes, so repeat calls do not call
            // BeginChangeTracking again.
            if (velririxActivityItem != null && !velririxActivityItem.IsChangeTrackingEnabled())
            {
                velririxActivityItem.BeginChangeTracking();
            }
        }

        public abstract string MetaDataTypeName { get; }
        public abstract bool IsSalesForce { get; }
        public abstract bool IsSalesforceEditable { get; }
        public abstract void SetValue(string key, object value);

        public abstract DateTime? FallsUnderDate { get; }

        public abstract RecordSyncStatus GetRecordSyncStatus();

        public abstract DateTime? Timestamp { get; }

        public string GetSyncErrorCode()
        {
            return GetVelririxActivityItem()?.GetSalesforceErrorCode();
        }

        public string GetSyncErrorMessage()
        {
            return GetVelririxActivityItem()?.GetSalesforceErrorMessage();
        }

        public string[] GetSyncErrorFields()
        {
            // Returns an empty array instead of null when there is no wrapped item or no error
            // fields.
            return GetVelririxActivityItem()?.GetSalesforceErrorFields() ?? new string[0];
        }
    }
}
