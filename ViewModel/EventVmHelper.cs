/*
 * Supplies the event-specific behaviour for an event view model: it injects an Attendees section
 * and field into the shared field list, resolves attendee display names, and keeps the start and
 * end date fields consistent with the all-day setting. The owner passes callbacks in the
 * constructor: _resetAllFields receives each replacement field list, and _baseSetViewFields runs
 * after each all-day toggle. AllFields must be supplied through SetAllFields before any method
 * that reads it. Change handling stays off until SetViewFields_Common runs. The date helpers set
 * _ignoreChanges while they write fields and restore its previous value afterwards, so
 * FieldsPropertyChangedHandler_Common ignores their own writes.
 */
using Shared;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Shared.Salesflow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using ViewModel.Models.User;
using ViewModel.ReferencePicker;
using Task = System.Threading.Tasks.Task;

namespace ViewModel
{
    internal class EventVmHelper
    {
        /// <summary>
        /// Field for the attendee list; it is created here and enters AllFields only through
        /// CreateFields_Common, in detail view, when the event has attendees.
        /// </summary>
        public Field AttendeesField { get; }
        private bool _isAllDayEvent;
        /// <summary>
        /// Setting this reruns the whole date pipeline, even for an unchanged value. Order matters:
        /// ChangeDateDataType must save the times of day before PrefillStartEndDateFields cuts
        /// all-day values down to their date, and on the way back it restores those times before
        /// Prefill keeps the existing values; ValidateDuration then clamps the end, and the owner's
        /// refresh runs last.
        /// </summary>
        public bool IsAllDayEvent
        {
            get { return _isAllDayEvent; }
            set
            {
                _isAllDayEvent = value;
                ChangeDateDataType(_isAllDayEvent);
                PrefillStartEndDateFields();
                ValidateDuration();
                _baseSetViewFields.Invoke();
            }
        }
        private ObservableCollection<Field> _allFields;

        /// <summary>
        /// Unlike SetAllFields, assigning this property hands the new collection to the owner
        /// through _resetAllFields.
        /// </summary>
        private ObservableCollection<Field> AllFields
        {
            get { return _allFields; }
            set
            {
                _allFields = value;
                _resetAllFields(_allFields);
            }
        }
        private readonly bool _isDetailView;
        private readonly Event _eventModel;
        private readonly string _divisionContext;
        /// <summary>
        /// Re-read and cast on every access, so it follows whatever activity item the event model
        /// returns at that moment.
        /// </summary>
        private VelririxCommonEvent _event => (VelririxCommonEvent)_eventModel.GetVelririxActivityItem();
        private readonly PropertyChangedEventHandler _basePropertyChangedHandler;
        private readonly Action _baseSetViewFields;
        private readonly Field _attendeesSection;
        private readonly IViewModelStack _viewModelStack;
        private readonly SalesflowContext _currentContext;
        private readonly ContactRepository _contactRepository;
        private readonly OpportunitiesRepository _opptyRepository;
        private readonly SalesforceUserRepository _userRepository;
        private readonly IServiceInteractions _serviceInteractions;
        private readonly Action<ObservableCollection<Field>> _resetAllFields;

        /// <summary>
        /// Limits used by ValidateDuration and defaults used when prefilling or when the start
        /// changes; the all-day default and minimum are zero, so an all-day event defaults to
        /// starting and ending on the same date.
        /// </summary>
        private readonly TimeSpan _defaultMeetingDurationNotAllDay = TimeSpan.FromMinutes(30);
        private readonly TimeSpan _minMeetingDurationNotAllDay = TimeSpan.FromMinutes(5);
        private readonly TimeSpan _maxMeetingDurationNotAllDay = TimeSpan.FromDays(13);
        private readonly TimeSpan _defaultMeetingDurationAllDay = TimeSpan.FromDays(0);
        private readonly TimeSpan _minMeetingDurationAllDay = TimeSpan.FromDays(0);
        private readonly TimeSpan _maxMeetingDurationAllDay = TimeSpan.FromDays(13);
        /// <summary>
        /// Times of day saved when switching to all-day and added back to midnight values when
        /// switching off; zero until the first switch.
        /// </summary>
        private TimeSpan _oldStartTime = TimeSpan.Zero;
        private TimeSpan _oldEndTime = TimeSpan.Zero;

        // Flag to temporarily disable change tracking/recursion
        private bool _ignoreChanges = true;

        /// <summary>
        /// The all-day state is read straight into the backing field, so construction touches no
        /// fields and fires no callbacks; AllFields stays null until SetAllFields is called.
        /// </summary>
        public EventVmHelper(bool isDetailView, Event eventModel, string divisionContext, PropertyChangedEventHandler basePropChangedHandler, Action setViewFields, Action<ObservableCollection<Field>> resetAllFields, IServiceInteractions serviceInteractions, IViewModelStack viewModelStack, SalesflowContext currentContext)
        {
            _isDetailView = isDetailView;
            _eventModel = eventModel;
            _divisionContext = divisionContext;
            _viewModelStack = viewModelStack;
            _currentContext = currentContext;
            _basePropertyChangedHandler = basePropChangedHandler;
            _baseSetViewFields = setViewFields;
            _serviceInteractions = serviceInteractions;
            _resetAllFields = resetAllFields;
            _contactRepository = serviceInteractions.RepoFactory.GetContactRepository();
            _opptyRepository = serviceInteractions.RepoFactory.GetOpportunitiesRepository();
            _userRepository = serviceInteractions.RepoFactory.GetSalesforceUserRepository();
            AttendeesField = new Field(EnumFieldType.SalesforceAttendeesList, "SalesforceAttendeesList")
            {
                Name = "Attendees",
                IsEditable = true,
                IsCreateable = true,
                LabelText = "Attendees"
            };
            _attendeesSection = new Field(EnumFieldType.Section, "Section")
            {
                TabOrder = 0,
                SectionOrder = 0,
                IsEditable = true,
                IsCreateable = true,
                SectionHeading = "Attendees",
                FieldValue = "Attendees"
            };
            _isAllDayEvent = _event.IsAllDay();
        }

        /// <summary>
        /// Stores the list directly, without the _resetAllFields callback that the AllFields setter
        /// would run.
        /// </summary>
        public void SetAllFields(ObservableCollection<Field> allFields)
        {
            _allFields = allFields;
        }

        /// <summary>
        /// Converts each EventRelation into a ReferenceObject with the same type and identifier,
        /// keeping order; items of other types are skipped, so the result may be shorter than the
        /// input.
        /// </summary>
        private static List<ReferenceObject> EventRelationsToReferenceObjects(ArrayList eventRelations)
        {
            List<ReferenceObject> attendeesList = new List<ReferenceObject>();
            foreach (object o in eventRelations)
            {
                if (o is EventRelation eventRelation)
                    attendeesList.Add(new ReferenceObject(eventRelation.GetEventRelationType(), eventRelation.GetIdentifier()));
            }
            return attendeesList;
        }

        /// <summary>
        /// Non-Salesforce events are left untouched. Outside detail view the field named by
        /// FIELD_DATA_WHOID_VELRIRIX is dropped and nothing is added; in detail view the Attendees
        /// section and field are added only when there is at least one attendee.
        /// </summary>
        public void CreateFields_Common()
        {
            if (!_event.IsSalesforce())
                return;

            // Remove attendees field
            if (!_isDetailView)
            {
                Field attendeesToRemove = AllFields.FirstOrDefault(field => string.Equals(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, field?.Name));
                if (attendeesToRemove != null)
                    AllFields.Remove(attendeesToRemove);

                return;
            }

            ArrayList attendees = _event.GetSalesforceAttendees();
            if (_isDetailView && (attendees == null || attendees.Count <= 0))
                return;

            // Add attendees field before section 'Calendar Details'
            if (_basePropertyChangedHandler != null)
                AttendeesField.PropertyChanged += _basePropertyChangedHandler;
            // Both inserts use the same index, so the section lands just before the field: with
            // [A, Calendar Details] the index is 1, and the list becomes [A, Section, Attendees,
            // Calendar Details]. Without a Calendar Details section, both go to the top.
            List<Field> fields = AllFields.ToList();
            Field calendarDetailsSectionField = fields.FirstOrDefault(x => x.FieldType == EnumFieldType.Section && (string)x.FieldValue == "Calendar Details");
            int index = fields.IndexOf(calendarDetailsSectionField);
            index = index == -1 ? 0 : index;
            fields.Insert(index, AttendeesField);
            fields.Insert(index, _attendeesSection);
            // Replacing the collection through the property passes the new list to
            // _resetAllFields.
            AllFields = new ObservableCollection<Field>(fields);
        }


        public void SetFieldsValue_Common()
        {
            if (!_event.IsSalesforce())
                return;

            // The field is cleared to an empty list at once; the resolved list is assigned later
            // from a background task, so the attendees appear only after that task finishes.
            AttendeesField.FieldValue = new List<ReferenceObject>();
            ArrayList attendees = _event.GetSalesforceAttendees();
            List<ReferenceObject> attendeesList = attendees != null && attendees.Count > 0 ? EventRelationsToReferenceObjects(attendees) : null;

            if (attendeesList == null) return;
            // Names are looked up one at a time, awaiting each repository call; an attendee whose
            // lookup returns a blank name keeps its existing label.
            Task.Run(async () =>
            {
                foreach (ReferenceObject referenceObject in attendeesList)
                {
                    string displayName = await GetAmoDisplayName(referenceObject);
                    if(!string.IsNullOrWhiteSpace(displayName))
                    referenceObject.SetDisplayLabel(displayName);
                }

                AttendeesField.FieldValue = attendeesList;
            });
        }

        public void SetViewFields_Common()
        {
            // Only the all-day case converts the date fields here; a non-all-day event keeps
            // whatever field types it was loaded with.
            if (_isAllDayEvent)
                ChangeDateDataType(_isAllDayEvent);

            // From here on, FieldsPropertyChangedHandler_Common reacts to edits; before this,
            // every call returns at once because the flag starts true.
            _ignoreChanges = false;
        }

        public void OnAttendeesFieldClicked(object param)
        {
            // The picker offers Contact, User and Lead records and starts from the clicked field's
            // current value; a value that is not a List<ReferenceObject> is passed as null.
            CxMultiReferencePickerVm multiReferencePicker = new CxMultiReferencePickerVm(_divisionContext,
                _serviceInteractions, _viewModelStack, _currentContext, new[] { "Contact", "User", "Lead" },
                AttendeesField.Name, null, null, ((Field)param).FieldValue as List<ReferenceObject>);
            // On close, the picker is popped from the stack, and a non-null result replaces the
            // attendee list; a null result leaves the list unchanged.
            multiReferencePicker.NotifyCloseMultipleItems += o =>
            {
                _viewModelStack.Pop(false);
                if (o != null)
                {
                    AttendeesField.FieldValue = o;
                }
                multiReferencePicker = null;
            };
            multiReferencePicker.Init();
            _viewModelStack.Push(multiReferencePicker);
        }

        /// <summary>
        /// Picks the repository by reference type: Account, Company, Contact and Lead come from the
        /// contact repository, while Opportunity and User use their own. A missing record yields
        /// null rather than a name, and any other type throws ArgumentException.
        /// </summary>
        private async Task<string> GetAmoDisplayName(ReferenceObject referenceObject)
        {
            string id = referenceObject.GetIdentifier();
            switch (referenceObject.GetReferenceObjectType())
            {
                case "Account":
                case "Company":
                case "Contact":
                case "Lead":
                    return (await _contactRepository.GetByRecordId<IContact>(id, false, true))?.GetDisplayName();
                case "Opportunity":
                    return (await _opptyRepository.GetByRecordId<Opportunity>(id, false, true))?.GetDisplayName();
                case "User":
                    return (await _userRepository.GetByRecordId<SalesforceUser>(id, false, true))?.GetDisplayName();
                default:
                    throw new ArgumentException("Unknown AMO type");
            }
        }

        /// <summary>
        /// Switches both date fields between date-only and date-time, saving and restoring the time
        /// of day so that a round trip through all-day keeps the original times. First throws
        /// InvalidOperationException if neither name variant exists for a field.
        /// </summary>
        private void ChangeDateDataType(bool isAllDayEvent)
        {
            bool tempIgnoreChanges = _ignoreChanges;
            // Fake ignoring changes to avoid recursive calls
            _ignoreChanges = true;

            // The plain field name is tried first and the Velririx name second.
            Field startDateField = AllFields.FirstOrDefault(x => x.Name == "StartDateTime") ?? AllFields.First(x => x.Name == "VelririxStartDateTime");
            Field endDateField = AllFields.FirstOrDefault(x => x.Name == "EndDateTime") ?? AllFields.First(x => x.Name == "VelririxEndDateTime");

            // SpecifyKind changes only the Kind flag, not the clock value: a date-only value is
            // marked Utc and a date-time value Local.
            void SetAsDateField(Field field)
            {
                field.FieldType = EnumFieldType.Date;
                field.StrFieldType = "date";
                if (field.FieldValue is DateTime dateTime)
                    field.FieldValue = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            void SetAsDateTimeField(Field field)
            {
                field.FieldType = EnumFieldType.DateTime;
                field.StrFieldType = "datetime";
                if (field.FieldValue is DateTime dateTime)
                    field.FieldValue = DateTime.SpecifyKind(dateTime, DateTimeKind.Local);
            }

            if(isAllDayEvent)
            {
                // Times are saved only while the field is still date-time, so a repeated all-day
                // call does not overwrite them with midnight.
                if (startDateField.FieldType == EnumFieldType.DateTime)
                    _oldStartTime = ((DateTime?)startDateField.FieldValue)?.TimeOfDay ?? TimeSpan.Zero;
                if (endDateField.FieldType == EnumFieldType.DateTime)
                    _oldEndTime = ((DateTime?)endDateField.FieldValue)?.TimeOfDay ?? TimeSpan.Zero;

                SetAsDateField(startDateField);
                SetAsDateField(endDateField);
            }
            else
            {
                // Only a midnight value gets the saved time added, and the result is also written
                // to the activity item: after switching off all-day with 09:30 saved, a midnight
                // start becomes 09:30 that day. A value that already has a time keeps it.
                if (startDateField.FieldType == EnumFieldType.Date && startDateField.FieldValue is DateTime startValue && startValue.TimeOfDay == TimeSpan.Zero)
                {
                    startDateField.FieldValue = startValue.Add(_oldStartTime);
                    _eventModel.GetVelririxActivityItem().SetValue(startDateField.Name, startDateField.FieldValue);
                }
                if (endDateField.FieldType == EnumFieldType.Date && endDateField.FieldValue is DateTime endValue && endValue.TimeOfDay == TimeSpan.Zero)
                {
                    endDateField.FieldValue = endValue.Add(_oldEndTime);
                    _eventModel.GetVelririxActivityItem().SetValue(endDateField.Name, endDateField.FieldValue);
                }
                SetAsDateTimeField(startDateField);
                SetAsDateTimeField(endDateField);
            }

            _ignoreChanges = tempIgnoreChanges;
        }

        /// <summary>
        /// Clamps the end against the start using the limits for the current mode; the start itself
        /// changes only by losing its time in all-day mode.
        /// </summary>
        private void ValidateDuration()
        {
            Field startDateField = AllFields.FirstOrDefault(x => x.Name == "StartDateTime") ?? AllFields.First(x => x.Name == "VelririxStartDateTime");
            Field endDateField = AllFields.FirstOrDefault(x => x.Name == "EndDateTime") ?? AllFields.First(x => x.Name == "VelririxEndDateTime");

            bool tempIgnoreChanges = _ignoreChanges;

            // Fake ignoring changes to avoid recursive calls
            _ignoreChanges = true;

            if (_isAllDayEvent)
            {
                // clear the time value of the start date
                if(startDateField?.FieldValue != null)
                {
                    // Example (all-day): a start at 14:00 becomes midnight of that day. An end
                    // before it is set equal to it, because the all-day minimum is zero, and an
                    // end 20 days later is pulled back to 13 days after the start. With no start
                    // value, the end is left alone.
                    DateTime startDate = ((DateTime)startDateField.FieldValue).Date;
                    startDateField.FieldValue = startDate;
                    // If the end date was not set clearly the value will also be cleared
                    if (endDateField?.FieldValue != null)
                    {
                        DateTime endDate = ((DateTime)endDateField.FieldValue).Date;
                        // if the new end date is before the start date we fix it to be a little later
                        if (endDate < startDate)
                        {
                            endDate = startDate.Add(_minMeetingDurationAllDay);
                        }
                        else if (endDate - startDate > _maxMeetingDurationAllDay)
                        {
                            endDate = startDate.Add(_maxMeetingDurationAllDay);
                        }

                        endDateField.FieldValue = endDate;
                    }
                }
            }
            else
            {
                if (startDateField?.FieldValue != null && endDateField?.FieldValue != null)
                {
                    // Example: with a start of 10:00 and an end of 09:00 or 10:00, the end becomes
                    // 10:05; with an end 14 days after a 10:00 start, the end becomes exactly 13
                    // days after the start. Nothing changes unless both values are set.
                    DateTime startDate = (DateTime)startDateField.FieldValue;
                    DateTime endDate = (DateTime)endDateField.FieldValue;

                    if (endDate <= startDate)
                    {
                        endDateField.FieldValue = startDate.Add(_minMeetingDurationNotAllDay);
                    }
                    else if (endDate - startDate > _maxMeetingDurationNotAllDay)
                    {
                        endDateField.FieldValue = startDate.Add(_maxMeetingDurationNotAllDay);
                    }
                }
            }
            _ignoreChanges = tempIgnoreChanges;
        }

        /// <summary>
        /// Fills the date fields and writes both to the activity item. All-day mode keeps each
        /// existing date without its time, defaulting the start to today and the end to the start.
        /// Otherwise existing values are kept only if both are DateTime; if not, a new 30-minute
        /// slot is proposed.
        /// </summary>
        public void PrefillStartEndDateFields()
        {
            bool tempIgnoreChanges = _ignoreChanges;

            // Fake ignoring changes to avoid recursive calls
            _ignoreChanges = true;

            Field startDateField = AllFields.FirstOrDefault(x => x.Name == "StartDateTime") ?? AllFields.First(x => x.Name == "VelririxStartDateTime");
            Field endDateField = AllFields.FirstOrDefault(x => x.Name == "EndDateTime") ?? AllFields.First(x => x.Name == "VelririxEndDateTime");

            object startDateObj = startDateField.FieldValue;
            object endDateObj = endDateField.FieldValue;

            DateTime startDate;
            DateTime endDate;
            DateTime now = DateTime.Now; 
            // Seconds and smaller units are dropped so the proposed slot begins on a whole minute.
            DateTime truncatedCurrent = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);

            if (_isAllDayEvent) 
            {
                startDate = ((DateTime?)startDateObj)?.Date ?? truncatedCurrent.Date;
                endDate = ((DateTime?)endDateObj)?.Date ?? startDate.Date.Add(_defaultMeetingDurationAllDay);
            }
            else
            {
                if (startDateObj is DateTime stDate && endDateObj is DateTime enDate)
                {
                    startDate = stDate;
                    endDate = enDate;
                }
                else
                {
                    // Rounds to the next half hour, but an exact half hour stays put: 10:12
                    // becomes 10:30, 10:30 stays 10:30, 10:45 becomes 11:00, and 10:00 becomes
                    // 10:30.
                    startDate = (truncatedCurrent.Minute <= 30) ? truncatedCurrent.AddMinutes((30 - truncatedCurrent.Minute)) : truncatedCurrent.AddMinutes(- truncatedCurrent.Minute).AddHours(1); // to round up to nearest 30min
                    endDate = startDate.Add(_defaultMeetingDurationNotAllDay);
                }
            }

            startDateField.FieldValue = startDate;
            endDateField.FieldValue = endDate;
            // Both values are also stored on the activity item under the field names, so the event
            // model matches the fields.
            _eventModel.GetVelririxActivityItem().SetValue(startDateField.Name, startDateField.FieldValue);
            _eventModel.GetVelririxActivityItem().SetValue(endDateField.Name, endDateField.FieldValue);

            _ignoreChanges = tempIgnoreChanges;
        }

        /// <summary>
        /// Reacts to a FieldValue change on one of the known field names; other properties and
        /// names are ignored, as is everything while _ignoreChanges is set.
        /// </summary>
        public void FieldsPropertyChangedHandler_Common(object sender, string propertyName)
        {
            if (_ignoreChanges)
                return;

            if (sender is Field field && propertyName == "FieldValue")
            {
                switch (field.Name)
                {
                    case "IsAllDayEvent":
                    case "VelririxIsAllDayEvent":
                    {
                        Field itemChanged = AllFields.First(x => x.Name == field.Name);
                        // Any value whose text is "true", in any letter case, counts as all-day;
                        // null or anything else turns it off, and the setter then reruns the date
                        // pipeline.
                        IsAllDayEvent = !(itemChanged?.FieldValue == null) && itemChanged.FieldValue.ToString().ToLowerInvariant() == "true";
                        break;
                    }
                    case "StartDateTime":
                    case "VelririxStartDateTime":
                        // A new start discards the old duration: the end is reset to the default
                        // length first and only then clamped, so moving the start to 14:00 gives
                        // an end of 14:30.
                        SetEndDateBasedOnStartDate();
                        ValidateDuration();
                        break;
                    case "EndDateTime":
                    case "VelririxEndDateTime":
                        ValidateDuration();
                        break;
                    case "Attendees":
                        // The value is cast directly to List<ReferenceObject>, the type assigned
                        // by the picker and by SetFieldsValue_Common.
                        SetSalesforceAttendees((List<ReferenceObject>)field.FieldValue);
                        break;
                }
            }
        }

        /// <summary>
        /// A start that is not a DateTime leaves the end unchanged; otherwise the end becomes the
        /// start's date in all-day mode, or the start plus 30 minutes.
        /// </summary>
        private void SetEndDateBasedOnStartDate()
        {
            bool tempIgnoreChanges = _ignoreChanges;

            // Fake ignoring changes to avoid recursive calls
            _ignoreChanges = true;

            Field startDateField = AllFields.FirstOrDefault(x => x.Name == "StartDateTime") ?? AllFields.First(x => x.Name == "VelririxStartDateTime");
            Field endDateField = AllFields.FirstOrDefault(x => x.Name == "EndDateTime") ?? AllFields.First(x => x.Name == "VelririxEndDateTime");

            if(startDateField.FieldValue is DateTime startDate)
            {
                endDateField.FieldValue = _isAllDayEvent? startDate.Date.Add(_defaultMeetingDurationAllDay) : startDate.Add(_defaultMeetingDurationNotAllDay);
            }

            _ignoreChanges = tempIgnoreChanges;
        }

        /// <summary>
        /// Stores the list on the event under the Attendees key.
        /// </summary>
        private void SetSalesforceAttendees(List<ReferenceObject> referenceObjects)
        {
            _event.SetValue("Attendees", referenceObjects);
        }
    }
}
