/*
 * Drives the edit screen for one activity item (note, log, task or event) on top of EditVm. The
 * constructor starts change tracking on the underlying activity model and picks a localized header
 * from its concrete type. For logs and tasks it also sets a flag so that a later Status picklist
 * change copies its IsClosed value into the field values. CreateFields trims the field list by
 * activity type, while dirty checks, push-to-source toggles, view setup and reference lookups go
 * through a shared ActivityCreateEditHelper. Saving validates the rules, queues a client-sourced
 * change set holding the activity, and then closes the view with true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using Shared;
using Shared.Constants;
using Shared.Data;
using Shared.Data.Repository;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.ActivityItem;
using static Shared.Models.CoreModel.Enums;
using Shared.Salesflow.Context;
using ViewModel.ActivityItems;
using ViewModel.Api;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using ViewModel.Salesflow;

namespace ViewModel.Edit
{
    public class ActivityEditVm : EditVm
    {
        /// <summary>
        /// A new context is built on every read: the edited activity is wrapped in EditView mode
        /// and chained to PreviousSalesflowContext, which is the context to return to on close.
        /// </summary>
        public override Shared.Salesflow.SalesflowContext CurrentSalesflowContext
        {
            get
            {
                return new Shared.Salesflow.SalesflowContext
                (
                PreviousSalesflowContext, Shared.Salesflow.Context.Mode.EditView,
                    new ModelObject(_iActivityItem)
                );
            }
        }

        /// <summary>
        /// Constructor for ActivityEditVm.
        /// </summary>
        /// <param name="iActivityItem">The activity object being edited.</param>
        /// <param name="initialActivityItem">The same activity object as <paramref name="iActivityItem"/>.</param>
        /// <param name="previousContext">The salesflow context to return to upon closing the edit view.</param>
        /// <param name="serviceInteractions">Access to various services.</param>
        public ActivityEditVm
        (
            IActivityItem iActivityItem, IActivityItem initialActivityItem, IViewModelStack viewModelStack,
            Shared.Salesflow.SalesflowContext previousContext, IServiceInteractions serviceInteractions
        ) : base(iActivityItem, initialActivityItem, viewModelStack, previousContext, serviceInteractions)
        {
            _iActivityItem = iActivityItem;
            // Tracking is started only when it is off, so an item that is already being tracked is
            // left as it is.
            if (!_iActivityItem.GetVelririxActivityItem().IsChangeTrackingEnabled())
            {
                _iActivityItem.GetVelririxActivityItem().BeginChangeTracking();
            }

            // The queue is kept for UpdateActivityItem, which hands the saved activity to it.
            _activityItemQueue = serviceInteractions.RepoFactory.GetActivityItemQueue();

            _activityCreateEditHelper = new ActivityCreateEditHelper(_iActivityItem);

            // Only the four listed model types get a header, so any other type leaves Header as
            // the base class set it. Only logs and tasks turn on _handleStatusChange.
            switch (_iActivityItem.GetVelririxActivityItem())
            {
                case VelririxNote _:
                    Header = Application.Current.Resources["Act_EditNote"]?.ToString();
                    break;
                case VelririxLog _:
                    _handleStatusChange = true;
                    Header = Application.Current.Resources["Act_EditLog"]?.ToString();
                    break;
                case VelririxTask _:
                    _handleStatusChange = true;
                    Header = Application.Current.Resources["Act_EditTask"]?.ToString();
                    break;
                case VelririxOriginalEvent _:
                    Header = Application.Current.Resources["Act_EditEvent"]?.ToString();
                    break;
            }
        }

        private readonly ActivityItemQueue _activityItemQueue;

        private readonly IActivityItem _iActivityItem;

        // Helper class used for common behaviour between Activity Edit and Create
        private readonly ActivityCreateEditHelper _activityCreateEditHelper;

        /// <summary>
        /// True only for logs and tasks. It gates the Status-to-IsClosed copy in
        /// FieldsPropertyChangedHandler.
        /// </summary>
        private readonly bool _handleStatusChange;

        /// <inheritdoc />
        protected override void CreateFields()
        {
            // The base list is built first, so the helper and the removals below work on the
            // complete AllField set.
            base.CreateFields();
            _activityCreateEditHelper.OnCreateFields();

            VelririxActivityItem model = _iActivityItem.GetVelririxActivityItem();
            // Logs and common events never show salesforceField.
            switch (model)
            {
                case VelririxLog _:
                case VelririxCommonEvent _:
                    AllField.Remove(salesforceField);
                    break;
            }

            // Tasks and logs lose the WhoId field and notes lose the ParentId field. The null-safe
            // name test tolerates null entries, and a field that is not present is simply skipped.
            switch (model)
            {
                case VelririxTask _:
                case VelririxLog _:
                {
                    Field field = AllField.FirstOrDefault(f => f?.Name == SharedConstants.FIELD_DATA_WHOID_VELRIRIX);
                    if (field != null)
                    {
                        AllField.Remove(field);
                    }
                    break;
                }
                case VelririxNote _:
                {
                    Field field = AllField.FirstOrDefault(f => f?.Name == SharedConstants.FIELD_PARENTID_VELRIRIX);
                    if (field != null)
                    {
                        AllField.Remove(field);
                    }
                    break;
                }
            }

            // Any other activity also loses salesforceField when its model is not from Salesforce
            // and the customizations do not allow creating the standard object for this metadata
            // type.
            if (!model.IsSalesforce() && !ServiceInterface.CustomizationsProvider.CanCreateStandardObject(fieldValueProvider.MetaDataTypeName, false))
            {
                AllField.Remove(salesforceField);
            }
        }

        /// <inheritdoc />
        protected override void RemoveRecordTypeField()
        {
            // The record type field is kept, because base handling is skipped, for common events,
            // tasks, and local items that have no Salesforce id. For example, a note with status
            // Local and a null Salesforce id sets isCommonEvent to true, so
            // base.RemoveRecordTypeField is not called.
            VelririxActivityItem sfModel = _iActivityItem.GetVelririxActivityItem();
            bool isCommonEvent = sfModel is VelririxCommonEvent || sfModel is VelririxTask;
            if (!isCommonEvent && sfModel.GetRecordSyncStatus() == RecordSyncStatus.Local && sfModel.GetSalesforceId() == null)
            {
                isCommonEvent = true;
            }

            if (!isCommonEvent)
            {
                base.RemoveRecordTypeField();
            }
        }

        /// <summary>
        /// After the helper adds the id and the owner is set, a task has its IsClosed field value
        /// read as a nullable bool and written back through SetClosed, so its closed state follows
        /// the field.
        /// </summary>
        protected override void AddSfIdToPushToSourceId()
        {
            _activityCreateEditHelper.AddSfIdToPushToSourceId();
            SetOwnerId();
            if (_iActivityItem.GetVelririxActivityItem() is VelririxTask task)
            {
                var isClosedValue = (bool?)task.GetValue("IsClosed", "boolean");
                task.SetClosed(isClosedValue);
            }
        }

        protected override void RemoveSfIdFromPushToSourceId()
        {
            _activityCreateEditHelper.RemoveSfIdFromPushToSourceId();
        }

        protected override void OnViewCreated()
        {
            _activityCreateEditHelper.OnViewCreated();
        }

        /// <inheritdoc />
        protected override void FieldsPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            base.FieldsPropertyChangedHandler(sender, e);

            // The copy runs only after the view exists, so values loaded while the fields are
            // populated are not copied. It also needs the changed property to be FieldValue, the
            // field to be named Status, and the new value to be a PickListItem.
            if (_handleStatusChange && IsViewCreated && e.PropertyName == "FieldValue")
            {
                if (sender is Field field && field.Name == "Status")
                {
                    if (field.FieldValue is PickListItem value)
                    {
                        fieldValueProvider.SetValue("IsClosed", value.IsClosed);
                    }
                }
            }
        }

        /// <summary>
        /// Dirtiness is decided entirely by the helper, which OnViewCreated also notifies.
        /// </summary>
        protected override bool IsDirty()
        {
            return _activityCreateEditHelper.IsDirty();
        }

        /// <summary>
        /// When validation fails, the method returns without updating or closing. Otherwise the
        /// update is queued before NotifyClose fires.
        /// </summary>
        protected override async void SaveClicked(object param)
        {
            if (! await ValidateRules(true))
                return;

            UpdateActivityItem();

            NotifyClose?.Invoke(true);
        }

        private void UpdateActivityItem()
        {
            VelririxActivityItem sfActivityItem = _iActivityItem.GetVelririxActivityItem();

            // The change set is marked as coming from the client and carries just this one
            // activity.
            var ac = new ActivityItemChangeSet(SyncSource.Client
                , new ArrayList(){sfActivityItem} );

            _activityItemQueue.Update(ac);
        }

        /// <inheritdoc />
        protected override async Task SetReferenceFieldValueAsync(Field field)
        {
            // The base lookup runs first. The helper then gets the full field list plus a callback
            // into UpdateReferenceFieldValue, so it can update a related WhatId field from the
            // chosen reference.
            await base.SetReferenceFieldValueAsync(field);
            await _activityCreateEditHelper.SetReferenceFieldValueAsync
            (
                field, AllField, async (whatIdField, referenceObject) => await UpdateReferenceFieldValue(whatIdField, referenceObject)
            );
        }
    }
}
