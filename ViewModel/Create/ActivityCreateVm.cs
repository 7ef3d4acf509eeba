/*
 * Runs the create form for activity items (notes, logs, tasks and events) by overriding the hooks
 * of CreateObjectVm. The constructor makes sure the wrapped activity is change-tracked, picks a
 * header from its concrete type, and turns on Status handling for logs and tasks. Field setup
 * removes fields by subtype and by customization rules. A shared ActivityCreateEditHelper handles
 * dirtiness, view creation and reference-field follow-ups. On save, an optional master event from
 * the resolver is cross-linked with the activity, and both are queued together as one change set.
 */
using Shared;
using Shared.Constants;
using Shared.Data;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Salesflow;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using ViewModel.ActivityItems;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;

namespace ViewModel.Create {
    public class ActivityCreateVm : CreateObjectVm {
        
        /// <summary>
        /// Optional factory invoked once during InsertToDbAsync; when it returns an event, the new
        /// activity is linked to it and both are queued in the same change set.
        /// </summary>
        private readonly Func<VelririxMasterEvent> _masterResolver;
        private readonly ActivityItemQueue _activityItemQueue;
        private readonly IActivityItem _iActivityItem;
        private readonly ActivityCreateEditHelper _activityCreateEditHelper;
        private bool _isDefaultValueSetToObjectFields = false;
        /// <summary>
        /// True only for logs and tasks; gates the Status-to-IsClosed sync in
        /// FieldsPropertyChangedHandler.
        /// </summary>
        private readonly bool _handleStatusChange = false;



        /// <summary>
        /// Logs and common events are treated as CRM-only: SetRecordType marks them for push to
        /// source, and CreateFields drops salesforceField for them.
        /// </summary>
        private bool _isCrmOnly(VelririxActivityItem item) {
            return item is VelririxLog || item is VelririxCommonEvent;
        }

        /// <summary>
        /// Built anew on every read, chaining the previous context with Create mode and the
        /// activity being created.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new(PreviousSalesflowContext, Shared.Salesflow.Context.Mode.Create, new Shared.Salesflow.Context.ModelObject(_iActivityItem));

        public ActivityCreateVm(IActivityItem iActivityItem, IViewModelStack viewModelStack,
            SalesflowContext previousContext, IServiceInteractions serviceInteractions,
            Func<VelririxMasterEvent> masterResolver = null)
            : base(iActivityItem, viewModelStack, previousContext, serviceInteractions) {
            _iActivityItem = iActivityItem;

            // Starting tracking here lets edits made through the form be recorded; the check
            // avoids restarting tracking that is already running.
            if (!_iActivityItem.GetVelririxActivityItem().IsChangeTrackingEnabled()) {
                _iActivityItem.GetVelririxActivityItem().BeginChangeTracking();
            }

            _activityItemQueue = serviceInteractions.RepoFactory.GetActivityItemQueue();

            _activityCreateEditHelper = new ActivityCreateEditHelper(_iActivityItem);
            _masterResolver = masterResolver;

            // Types not listed here, such as VelririxCommonEvent, leave Header untouched.
            switch (_iActivityItem.GetVelririxActivityItem()) {
                case VelririxNote:
                    Header = Application.Current.Resources["Act_NewNote"]?.ToString();
                    break;
                case VelririxLog:
                    _handleStatusChange = true;
                    Header = Application.Current.Resources["Act_NewLog"]?.ToString();
                    break;
                case VelririxTask:
                    _handleStatusChange = true;
                    Header = Application.Current.Resources["Act_NewTask"]?.ToString();
                    break;
                case VelririxOriginalEvent:
                    // The company name is upper-cased and formatted into the event header
                    // resource; a null CompanyName formats as an empty string.
                    Header = string.Format(Application.Current.Resources["Act_NewCrmEvent"]?.ToString(), CompanyName?.ToUpperInvariant());
                    break;
            }
        }

        /// <summary>
        /// The CRM-only check runs before IsSalesforce(), so a log always takes the first branch
        /// whatever IsSalesforce() returns; only non-CRM items that are not IsSalesforce() fall
        /// back to the standard record type.
        /// </summary>
        protected override void SetRecordType() {
            VelririxActivityItem activity = _iActivityItem.GetVelririxActivityItem();
            if (_isCrmOnly(activity)) {
                SetUserSelectedOrDefaultRecordType();
                // Only when the provider's metadata type is exactly "Event" is the item flagged
                // VelririxIgnoresSyriVexComponent, and this happens before it is marked for push.
                if (fieldValueProvider.MetaDataTypeName.Equals("Event")) {
                    ((IActivityItem)fieldValueProvider).GetVelririxActivityItem().SetProperty("VelririxIgnoresSyriVexComponent", true);
                }
                _activityCreateEditHelper.AddSfIdToPushToSourceId();
            } else if (activity.IsSalesforce()) {
                SetUserSelectedOrDefaultRecordType();
            } else {
                SetStandardRecordType();
            }
        }

        /// <summary>
        /// All removals run after base.CreateFields and the helper's OnCreateFields, so they act on
        /// the fully built list.
        /// </summary>
        protected override void CreateFields() {
            base.CreateFields();
            _activityCreateEditHelper.OnCreateFields();

            VelririxActivityItem activity = _iActivityItem.GetVelririxActivityItem();
            if (_isCrmOnly(activity)) {
                AllField.Remove(salesforceField);
            }

            if (activity is VelririxLog) {
                Field recordTypeIdField = AllField.FirstOrDefault(f => f.Name == "RecordTypeId");
                AllField.Remove(recordTypeIdField);
            }

            // salesforceField can also be dropped here when customizations forbid creating the
            // standard object; if an earlier step already removed it, this second Remove finds
            // nothing and changes nothing.
            if (!ServiceInterface.CustomizationsProvider.CanCreateStandardObject(fieldValueProvider.MetaDataTypeName,
                    false)) {
                AllField.Remove(salesforceField);
            }

            // Tasks and logs lose the who field named by FIELD_DATA_WHOID_VELRIRIX; the
            // null-conditional on field.Name tolerates null entries in the list.
            if (activity is VelririxTask or VelririxLog) {
                Field whoField =
                    AllField.FirstOrDefault(field => string.Equals(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, field?.Name));

                if (whoField != null) {
                    AllField.Remove(whoField);
                }
            }
        }

        /// <summary>
        /// Layout defaults are applied first, so the base value pass runs on top of them.
        /// </summary>
        protected override void SetFieldsValue() {
            SetLayoutFieldsDefaultValue();
            base.SetFieldsValue();
        }

        protected override bool IsDirty() {
            return _activityCreateEditHelper.IsDirty();
        }

        protected override void AddSfIdToPushToSourceId() {
            _activityCreateEditHelper.AddSfIdToPushToSourceId();
            if (!_isDefaultValueSetToObjectFields) _isDefaultValueSetToObjectFields = true;
        }

        protected override void RemoveSfIdFromPushToSourceId() {
            _isDefaultValueSetToObjectFields = true;
            _activityCreateEditHelper.RemoveSfIdFromPushToSourceId();
        }

        /// <summary>
        /// The sync runs only after the view exists, so values set while the form is being built
        /// don't overwrite IsClosed. For example, choosing a task Status whose picklist item has
        /// IsClosed true writes IsClosed = true to the provider.
        /// </summary>
        protected override void FieldsPropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
            base.FieldsPropertyChangedHandler(sender, e);

            if (!_handleStatusChange) return;
            if (!IsViewCreated || e.PropertyName != "FieldValue") return;

            Field field = sender as Field;
            if (field != null && field.Name == "Status") {
                PickListItem status = field.FieldValue as PickListItem;
                if (status != null) {
                    fieldValueProvider.SetValue("IsClosed", status.IsClosed);
                }
            }
        }

        protected override void OnViewCreated() {
            _activityCreateEditHelper.OnViewCreated();
        }

        /// <summary>
        /// Completes synchronously: saving means queueing a change set, not awaiting a write. When
        /// a master event exists it is added first, so the change set lists it before the activity.
        /// </summary>
        protected override Task InsertToDbAsync() {
            ArrayList modelItems = new();

            if (_masterResolver != null) {
                IVelririxLogger log = ServiceInterface.LogFactory.Create(this);
                VelririxMasterEvent masterEvent = _masterResolver.Invoke();
                if (masterEvent != null) {
                    log.Info("Master event created for Type = " + _iActivityItem?.MetaDataTypeName, nameof(InsertToDbAsync));
                    // Linking before both items are added means the queued master already holds
                    // the activity's id, and the activity already holds the master's id.
                    AssociateCreatedActivityWithMasterEvent(masterEvent);
                    modelItems.Add(masterEvent);
                    log.Info("Master event associated", nameof(InsertToDbAsync));
                    
                } else {
                    log.Info("Failed to create master event for Type = " + _iActivityItem?.MetaDataTypeName, nameof(InsertToDbAsync));
                }
            }

            modelItems.Add(_iActivityItem.GetVelririxActivityItem());
            ActivityItemChangeSet activityChangeSet = new ActivityItemChangeSet(SyncSource.SalesforceMobileApp, modelItems);

            _activityItemQueue.Update(activityChangeSet);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds the activity's identifier to the master's note, log or task list, according to its
        /// type. Every activity then gets SetMasterId pointing back at the master; other types get
        /// only that back-reference. The master's last-modified time uses local time.
        /// </summary>
        private void AssociateCreatedActivityWithMasterEvent(VelririxMasterEvent masterEvent) {
            if (!masterEvent.IsChangeTrackingEnabled()) {
                masterEvent.BeginChangeTracking();
            }
            
            masterEvent.SetLastModifiedAt(DateTime.Now);
            switch (_iActivityItem.GetVelririxActivityItem()) {
                case VelririxNote:
                    masterEvent.AddNoteId(_iActivityItem.GetVelririxActivityItem().GetIdentifier());
                    break;
                case VelririxLog:
                    masterEvent.AddLogId(_iActivityItem.GetVelririxActivityItem().GetIdentifier());
                    break;
                case VelririxTask:
                    masterEvent.AddTaskId(_iActivityItem.GetVelririxActivityItem().GetIdentifier());
                    break;
            }

            _iActivityItem.GetVelririxActivityItem().SetMasterId(masterEvent.GetIdentifier());
        }
        
        /// <summary>
        /// The base update runs first. The helper then receives the full field list and a callback,
        /// so it can push a related value into another field (its whatIdField) through
        /// UpdateReferenceFieldValue.
        /// </summary>
        protected override async Task SetReferenceFieldValueAsync(Field field) {
            await base.SetReferenceFieldValueAsync(field);
            await _activityCreateEditHelper.SetReferenceFieldValueAsync(field, AllField, async (whatIdField, referenceObject) => {
                await UpdateReferenceFieldValue(whatIdField, referenceObject);
            });
        }
    }
}
