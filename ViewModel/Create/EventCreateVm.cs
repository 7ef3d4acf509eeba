/*
 * Drives the event creation form by running each base-class field step (creating fields, choosing
 * view fields, filling values, reacting to field changes) and then the matching step of an
 * EventVmHelper. The helper gets callbacks that rebuild the view fields and replace AllField. A
 * PropertyChanged subscription hands each new AllField back to the helper, so both work on the
 * same field list. In CRM view override mode the form locks the date, all-day, location and
 * subject fields and sets the start and end field types from IsAllDayEvent. Outside that mode it
 * clears the start and end values before prefilling them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Shared;
using Shared.Models;
using Shared.Salesflow;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;

namespace ViewModel.Create
{
    /// <summary>Viewmodel for event creation.</summary>
    internal class EventCreateVm : ActivityCreateVm
    {
        private readonly Event _eventModel;
        private readonly EventVmHelper _eventVmHelper;
        /// <summary>
        /// Field names hidden from the creation form, but only when the record type id is
        /// "standard"; see the filter in CreateViewFields.
        /// </summary>
        private readonly string[] _eventFieldsToHideInCreate = new[] { "Organizer", "CalendarName" };


        private System.Windows.Input.ICommand _onAttendeesFieldClickedCmd;
        public System.Windows.Input.ICommand OnAttendeesFieldClickedCmd
        {
            get => _onAttendeesFieldClickedCmd;
            set
            {
                if (Equals(value, _onAttendeesFieldClickedCmd))
                    return;
                _onAttendeesFieldClickedCmd = value;
                OnPropertyChanged("OnAttendeesFieldClickedCmd");
            }
        }


        /// <summary>
        /// Set once in the constructor; SetFieldsValue reads it to choose between fixing the date
        /// field types and clearing the date values.
        /// </summary>
        private readonly bool IsCrmViewOverride;
        public override Shared.Salesflow.SalesflowContext CurrentSalesflowContext
            => new Shared.Salesflow.SalesflowContext(PreviousSalesflowContext, Shared.Salesflow.Context.Mode.Creation, new Shared.Salesflow.Context.ModelObject(_eventModel), null);

        public EventCreateVm(Event @event, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions, bool crmViewOverride = false)
            : base(@event, viewModelStack, previousContext, serviceInteractions)
        {
            IsCrmViewOverride = crmViewOverride;
            if(crmViewOverride)
            {
                AddSfIdToPushToSourceId();

                // Override mode turns on field disabling and locks the date, all-day, location and
                // subject fields.
                SupportsDisablingFields = true;
                DisabledFields = new string[] {
                                                "IsAllDayEvent",
                                                "EndDateTime",
                                                "StartDateTime",
                                                "Location",
                                                Shared.Constants.SharedConstants.FIELD_SUBJECT
                                            };

                // If the stored value is missing or is not an ArrayList, the cast gives null and
                // the value is replaced by a list holding only "Description".
                var detached_fields = @event.GetValue("detached_fields") as System.Collections.ArrayList;
                if(detached_fields == null || !detached_fields.Contains("Description"))
                {
                    // A new list is built rather than changing the stored one; for example
                    // ["Location"] becomes ["Location", "Description"], and a list that already
                    // holds "Description" is left unchanged.
                    var l = new System.Collections.ArrayList(detached_fields ?? new System.Collections.ArrayList()) { "Description" };
                    @event.SetValue("detached_fields", l);
                }
            }
            // Must be assigned before the helper is built, because CurrentSalesflowContext, read
            // in the next statement, wraps _eventModel.
            _eventModel = @event;
            _eventVmHelper = new EventVmHelper(false, @event, DivisionContext, FieldsPropertyChangedHandler, () => SetViewFields(),
                newAllFields => AllField = newAllFields, serviceInteractions, ViewModelStack, CurrentSalesflowContext);

            // Pushes the field list to the helper whenever a change notification for AllField is
            // raised, including after the helper's own replacement callback.
            this.PropertyChanged += (obj, args) =>
            {
                if (args.PropertyName == nameof(AllField))
                {
                    _eventVmHelper.SetAllFields(AllField);
                }
            };

            OnAttendeesFieldClickedCmd = new RelayCommand(_eventVmHelper.OnAttendeesFieldClicked);
        }

        public override System.ComponentModel.ICollectionView CreateViewFields
        {
            get
            {
                // Each read builds a fresh view over the current AllField, and the CRM source is
                // fetched once per read, not once per item.
                System.ComponentModel.ICollectionView view = new CollectionViewSource() { Source = AllField }.View;
                var currentCrmSource = ServiceInterface.SourcesProvider.CurrentCrmSource;
                view.Filter = (item) =>
                {

                    Field field = item as Field;

                    if (field == null)
                        return false;
                        
                    // A null record type makes this test false, so Organizer and CalendarName are
                    // hidden only for the "standard" record type.
                    if(recordType?.RecordTypeId.Equals("standard") == true && _eventFieldsToHideInCreate.Contains(field.Name))
                        return false;

                    if (EnumFieldType.Reference == field.FieldType && (!IsSupportedReferenceField(field) || field.IsCustom))
                            return false;

                    // Salesforce object fields are always kept; every other field must be editable
                    // on creation for the current CRM source.
                    return (EnumFieldType.SalesforceObject == field.FieldType) || field.IsEditableOnCreation(currentCrmSource);
                };

                return view;
            }
        }

        protected override void CreateFields()
        {
            base.CreateFields();
            _eventVmHelper.CreateFields_Common();
        }

        protected override void SetViewFields()
        {
            base.SetViewFields();
            _eventVmHelper.SetViewFields_Common();
        }

        protected override void SetFieldsValue()
        {
            // Prefers the StartDateTime field and falls back to VelririxStartDateTime; First
            // throws if neither is present, and the same holds for the end field.
            var eventStartDateField = AllField.FirstOrDefault(x => x.Name == nameof(_eventModel.StartDateTime)) ?? AllField.First(x => x.Name == "VelririxStartDateTime");
            var eventEndDateField = AllField.FirstOrDefault(x => x.Name == nameof(_eventModel.EndDateTime)) ?? AllField.First(x => x.Name == "VelririxEndDateTime");

            if (IsCrmViewOverride)
            {
                // The types are set before base.SetFieldsValue so they are already in place when
                // the base class fills the values; an all-day event gets date fields, any other
                // event gets datetime fields.
                if (_eventModel.IsAllDayEvent)
                {
                    eventStartDateField.FieldType = EnumFieldType.Date;
                    eventStartDateField.StrFieldType = "date";
                    eventEndDateField.FieldType = EnumFieldType.Date;
                    eventEndDateField.StrFieldType = "date";
                }
                else
                {
                    eventStartDateField.FieldType = EnumFieldType.DateTime;
                    eventStartDateField.StrFieldType = "datetime";
                    eventEndDateField.FieldType = EnumFieldType.DateTime;
                    eventEndDateField.StrFieldType = "datetime";
                }
            }

            base.SetFieldsValue();
            
            if (!IsCrmViewOverride)
            {
                // Outside override mode the start and end values are cleared on both the fields
                // and the activity item before PrefillStartEndDateFields runs at the end.
                eventStartDateField.FieldValue = null;
                eventEndDateField.FieldValue = null;
                _eventModel.GetVelririxActivityItem().SetValue(eventStartDateField.Name, eventStartDateField.FieldValue);
                _eventModel.GetVelririxActivityItem().SetValue(eventEndDateField.Name, eventEndDateField.FieldValue);
            }

            _eventVmHelper.SetFieldsValue_Common();

            // Field IsAllDayEvent should be false if prepopulates a datetime field.
            // EventVmHelper.PrefillStartEndDateFields() updates the value of the field
            // IsAllDayEvent using this condition if (RecordTypeId == "standard") {...}. On the other hand,
            // in whitelabel IsAllDayEvent is set to undefined, and this sets it to false to match
            // the matadata.
            if (recordType?.RecordTypeId.Equals("standard") == true)
            {
                // Only reached for the standard record type; a null value becomes false on the
                // field, the activity item and the helper, while an existing value is kept.
                var isAllDayEventField = AllField.First(x => x.Name == "VelririxIsAllDayEvent");
                if (isAllDayEventField.FieldValue == null)
                {
                    isAllDayEventField.FieldValue = false;
                    _eventModel.GetVelririxActivityItem().SetValue("VelririxIsAllDayEvent", false);
                    _eventVmHelper.IsAllDayEvent = false;
                }
            }

            // Runs last, after the helper's common values and the all-day default are in place.
            _eventVmHelper.PrefillStartEndDateFields();
        }

        protected override void FieldsPropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.FieldsPropertyChangedHandler(sender, e);
            _eventVmHelper.FieldsPropertyChangedHandler_Common(sender, e.PropertyName);
        }
    }
}
