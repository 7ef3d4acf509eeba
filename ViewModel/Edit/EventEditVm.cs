/*
 * Edits a calendar event by extending the shared activity editor and passing event-specific field
 * work to an EventVmHelper. Each override of field creation, value setting, view setup and field
 * change handling runs the base step first, then the helper's matching step. The helper gets a
 * callback that replaces AllField, and a PropertyChanged handler passes each AllField change back
 * to it, so both hold the same field list. With crmViewOverride, the editor adds the
 * sync-to-source step, disables the date, location and subject fields, and marks Description as
 * detached on the event.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Shared;
using Shared.Constants;
using Shared.Models;
using Shared.Salesflow;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using EnumFieldType = ViewModel.Models.MetaData.EnumFieldType;
using Context = Shared.Salesflow.Context;

namespace ViewModel.Edit
{
    public class EventEditVm : ActivityEditVm
    {
        private readonly Event _eventModel;
        private readonly EventVmHelper _eventVmHelper;
        /// <summary>
        /// Field names hidden in edit for standard-record-type events; the EditViewFields filter
        /// compares them with Field.Name.
        /// </summary>
        private readonly string[/*Field.APITerm*/] _eventFieldsToHideInEdit = new[] { "Organizer", "CalendarName" };
        private ICommand _onAttendeesFieldClickedCmd;

        public EventEditVm(
            Event @event, 
            Event initialEvent,
            IViewModelStack viewModelStack, 
            SalesflowContext previousContext,
            IServiceInteractions serviceInteractions,
            bool crmViewOverride = false)
            : base(@event, initialEvent, viewModelStack, previousContext, serviceInteractions)
        {
            // This block runs before _eventVmHelper is created, so nothing in it can use the
            // helper.
            if (crmViewOverride)
            {
                AddSfIdToPushToSourceId();
                SupportsDisablingFields = true;
                DisabledFields = new[] { "IsAllDayEvent", "EndDateTime", "StartDateTime", "Location", SharedConstants.FIELD_SUBJECT };

                // Description is added only once. An existing detached_fields list is copied with
                // Description appended, and a missing list becomes one holding only Description.
                // Example: ["Location"] becomes ["Location", "Description"], while a list already
                // holding Description is left alone.
                var detachedFields = @event.GetValue("detached_fields") as ArrayList;
                if (detachedFields == null || !detachedFields.Contains("Description"))
                {
                    var fields = new ArrayList(detachedFields ?? new ArrayList()) { "Description" };
                    @event.SetValue("detached_fields", fields);
                }
            }

            _eventModel = @event;
            // The helper gets the live event and callbacks into this editor; its last callback
            // replaces AllField.
            _eventVmHelper = new EventVmHelper(false, @event, DivisionContext, FieldsPropertyChangedHandler, SetViewFields, newAllFields =>
            {
                AllField = newAllFields;
            }, serviceInteractions, ViewModelStack, PreviousSalesflowContext);

            // Keeps the helper's field list in step with every AllField change, including the ones
            // its own callback makes.
            PropertyChanged += (obj, args) =>
            {
                if (args.PropertyName == nameof(AllField))
                {
                    _eventVmHelper.SetAllFields(AllField);
                }
            };

            // The attendees field click is handled entirely by the helper.
            OnAttendeesFieldClickedCmd = new RelayCommand(_eventVmHelper.OnAttendeesFieldClicked);
        }

        /// <summary>
        /// Builds a new filtered view over AllField on every read. The Salesforce id, the sync
        /// error and the CRM source are captured at that moment, so a later change to them needs a
        /// fresh read.
        /// </summary>
        public override ICollectionView EditViewFields
        {
            get
            {
                var collectionViewSource = new CollectionViewSource { Source = AllField };
                var sfId = HasSalesforceIdentifier();
                var sfError = HasSalesforceSyncError();
                var source = ServiceInterface.SourcesProvider.CurrentCrmSource;

                collectionViewSource.View.Filter = item =>
                {
                    if (item is Field field)
                    {
                        // only show Outlook salesforce-only field in detail view
                        if (fieldValueProvider.MetaDataTypeName.Equals("Event")
                            && recordType?.RecordTypeId.Equals("standard") == true
                            && _eventFieldsToHideInEdit.Contains(field.Name))
                            return false;

                        // Salesforce object fields always show and skip the editability checks
                        // below.
                        if (field.FieldType == EnumFieldType.SalesforceObject)
                            return true;

                        if (field.FieldType == EnumFieldType.Reference)
                        {
                            // do not show salesforce relations in edit views because saving may cause errors
                            if (!IsSupportedReferenceField(field) || field.IsCustom)
                                return false;
                        }

                        // A record with no Salesforce id but with a sync error is treated as not
                        // yet created and gets creation-time editability; every other record gets
                        // edit-time editability.
                        if (!sfId && sfError)
                            return field.IsEditableOnCreation(source);

                        return field.IsEditableOnEdit(source);
                    }

                    // Items that are not Field instances are hidden.
                    return false;
                };

                return collectionViewSource.View;
            }
        }

        public ICommand OnAttendeesFieldClickedCmd
        {
            get
            {
                return _onAttendeesFieldClickedCmd;
            }
            set
            {
                if (Equals(value, _onAttendeesFieldClickedCmd))
                {
                    return;
                }
                _onAttendeesFieldClickedCmd = value;
                OnPropertyChanged(nameof(OnAttendeesFieldClickedCmd));
            }
        }

        /// <summary>
        /// Built anew on each read, chaining the previous context with this event as its model.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext =>
            new SalesflowContext(PreviousSalesflowContext, 
            Context.Mode.ActivityEdit,
            new Context.ModelObject(_eventModel),
            null);

        /// <summary>
        /// Sealed, so no subclass can override this step, which this constructor calls before any
        /// subclass constructor runs.
        /// </summary>
        protected sealed override void AddSfIdToPushToSourceId()
        {
            base.AddSfIdToPushToSourceId();
        }

        protected override void CreateFields()
        {
            base.CreateFields();
            
            _eventVmHelper.CreateFields_Common();
        }

        protected override void SetFieldsValue()
        {
            base.SetFieldsValue();

            _eventVmHelper.SetFieldsValue_Common();
        }

        protected override void SetViewFields()
        {
            base.SetViewFields();
            
            _eventVmHelper.SetViewFields_Common();
        }

        protected override void FieldsPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            base.FieldsPropertyChangedHandler(sender, e);
            
            _eventVmHelper.FieldsPropertyChangedHandler_Common(sender, e.PropertyName);
        }
    }
}
