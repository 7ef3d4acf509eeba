/*
 * Shows a read-only detail screen for one event activity, and decides from the event's source, its
 * ignore flag and a CRM-view override whether to offer an edit button or the sync-to-CRM and
 * CRM-details buttons. Field building and value filling are split between the base detail view
 * model and an EventVmHelper, which share the field collection through a setter callback and a
 * property-changed hook. Sync loads the event twice from the repository, one copy as an untouched
 * baseline and one tracked copy, and hands both to an action executor that opens an edit view. CRM
 * details pushes a second instance of this class, with the override set, onto the view model
 * stack. Related notes, tasks and logs of the master event are loaded under a semaphore, and the
 * header shows a time range and a relative status.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Shared;
using Shared.Metadata;
using Shared.Models.ActivityItem;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using ViewModel.Edit;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using Event = ViewModel.Models.ActivityItems.Event;
using ViewModel.Salesflow.Action;
using Context = Shared.Salesflow.Context;

// ReSharper disable once CheckNamespace

namespace ViewModel
{
    /// <summary>
    /// Detail view model for a single event; the constructor rejects any other activity item type,
    /// and one instance can stand for either the normal view or the CRM view, depending on the
    /// override flag.
    /// </summary>
    public class EventDetailVm : ActivityDetailVm
    {
        /// <summary>
        /// When true, this instance is the CRM view pushed by OnCrmDetailsClicked: CreateFields may
        /// take the edit path, SetRecordType uses the user-selected or master record type, and
        /// GetEditVm builds an EventEditVm with its last flag set.
        /// </summary>
        private readonly bool _crmViewOverride;

        /// <summary>
        ///     Holds the source provider , used for getting the source of the event
        /// </summary>
        private readonly Shared.ISourcesProvider _sourcesProvider;

        private readonly ViewModelMaker _viewModelMaker;
        /// <summary>
        /// Shares field handling with the base class: it receives SetViewFields and a setter for
        /// AllField, and CreateFields and SetFieldsValue call its common steps after the base ones.
        /// </summary>
        private readonly EventVmHelper _eventVmHelper;
        private string _duration;
        private string _eventStatus;

        /// <summary>
        ///     Command to be executed when Attendees field is clicked
        /// </summary>
        private ICommand _onAttendeesFieldClickedCmd;

        private bool _showEditButton;
        private bool _showSyncToCrmButton;
        private bool _showCrmDetailsButton;

        /// <summary>
        ///  Gets the activity item converted to the Common View Event 
        /// </summary>
        private Shared.Models.ActivityItem.VelririxCommonEvent Event => (Shared.Models.ActivityItem.VelririxCommonEvent)activityItem.GetVelririxActivityItem();

        /// <summary>
        ///     The duration string that is to be displayed in the view
        /// </summary>
        public string Duration
        {
            get => _duration;
            set
            {
                if (string.Equals(value, _duration))
                    return;

                _duration = value;
                OnPropertyChanged(nameof(Duration));
            }
        }

        /// <summary>
        ///     The event status to be displayed in the view
        /// </summary>
        public string EventStatus
        {
            get => _eventStatus;
            set
            {
                if (string.Equals(value, _eventStatus))
                    return;

                _eventStatus = value;
                OnPropertyChanged(nameof(EventStatus));
            }
        }

        /// <summary>
        /// Expression-bodied, so each read builds a fresh View-mode context wrapping the current
        /// activity item; the helper and the ViewModelMaker each keep the instance built during
        /// construction.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext
            => new SalesflowContext(PreviousSalesflowContext, Context.Mode.View,
                new Context.ModelObject(activityItem), null);

        /// <summary>
        /// Lets one LoadRelatedActivitiesAsync run at a time, so a second call waits until the
        /// first has cleared and refilled the related list instead of interleaving with it.
        /// </summary>
        private readonly SemaphoreSlim _refreshLock = new SemaphoreSlim(1);

        public EventDetailVm(IActivityItem iActivityItem, IViewModelStack viewModelStack,
            SalesflowContext previousContext, IServiceInteractions serviceInteractions, bool crmViewOverride = false) :
            base(iActivityItem, viewModelStack, previousContext, serviceInteractions)
        {
            // Event here is the view-model Event type aliased at the top, not the shared common
            // event; the casts to it handed to the helper rely on this check.
            if (!(iActivityItem is Event))
                throw new ArgumentException("ActivityItem must be of type Event");
            _crmViewOverride = crmViewOverride;

            // Local setter handed to the helper so it can replace the whole AllField collection of
            // the base class.
            void AllFieldSet(ObservableCollection<Field> newAllFields)
            {
                AllField = newAllFields;
            }

            _eventVmHelper = new EventVmHelper(true, (iActivityItem as Event), DivisionContext, null,
                SetViewFields, AllFieldSet, serviceInteractions, ViewModelStack, CurrentSalesflowContext);
            // Keeps the helper in step whenever a change of AllField is reported, whichever side
            // assigned it.
            PropertyChanged += (obj, args) =>
            {
                if (args.PropertyName == nameof(AllField)) _eventVmHelper.SetAllFields(AllField);
            };
            OnAttendeesFieldClickedCmd = new RelayCommand( o =>
            {
            });

            // Initialize the commands(CmdSyncToCrm & CmdCrmDetails) to be used by the xaml file
            CmdSyncToCrm = new RelayCommand(OnSyncToCrmClicked);
            // Button captions are read once from the application resources; a missing key leaves
            // the text null.
            SyncToCRMButtonText = GetLocalizedStr("StrSyncToCrm");
            CmdCrmDetails = new RelayCommand(OnCrmDetailsClicked);
            CrmDetailsButtonText = GetLocalizedStr("StrShowCrmDetails");
            _sourcesProvider = serviceInteractions.SourcesProvider;

            _viewModelMaker = new ViewModelMaker(serviceInteractions, viewModelStack, CurrentSalesflowContext);
        }

        /// <summary>
        ///     Show edit button in toolbar. Set from code that knows what's up.
        /// </summary>
        public bool ShowEditButton
        {
            get => _showEditButton;
            set
            {
                if (Equals(value, _showEditButton)) return;
                _showEditButton = value;
                OnPropertyChanged(nameof(ShowEditButton));
            }
        }

        /// <summary>
        ///     Show SyncToCRM button in toolbar. Only is set for TBC events.
        /// </summary>
        public bool ShowSyncToCrmButton
        {
            get => _showSyncToCrmButton;
            set
            {
                if (Equals(value, _showSyncToCrmButton)) return;
                _showSyncToCrmButton = value;
                OnPropertyChanged(nameof(ShowSyncToCrmButton));
            }
        }

        public ICommand CmdSyncToCrm { get; }

        /// <summary>
        /// Gets the Synchronization button text
        /// </summary>
        public string SyncToCRMButtonText { get; }

        /// <summary>
        ///     Show ShowCrmDetails button in toolbar. Only set for SFDC events.
        /// </summary>
        public bool ShowCrmDetailsButton
        {
            get => _showCrmDetailsButton;
            set
            {
                if (Equals(value, _showCrmDetailsButton)) return;
                _showCrmDetailsButton = value;
                OnPropertyChanged(nameof(ShowCrmDetailsButton));
            }
        }

        public ICommand CmdCrmDetails { get; }
        public string CrmDetailsButtonText { get; }

        /// <summary>
        ///     Command to be executed when Attendees field is clicked
        /// </summary>
        public ICommand OnAttendeesFieldClickedCmd
        {
            get => _onAttendeesFieldClickedCmd;
            set
            {
                if (Equals(value, _onAttendeesFieldClickedCmd)) return;
                _onAttendeesFieldClickedCmd = value;
                OnPropertyChanged(nameof(OnAttendeesFieldClickedCmd));
            }
        }

        protected override void CreateFields()
        {
            var eventSourceType = Event.GetProperty("source_type")?.ToString();

            bool velririxIgnoresSyriVex;
            bool isSalesforceOrEvleVex;

            // The flag counts only when the property holds a boolean true; a missing or
            // non-boolean value gives false.
            velririxIgnoresSyriVex = activityItem.GetVelririxActivityItem().GetProperty("VelririxIgnoresSyriVexComponent") is bool ignores && ignores;
            isSalesforceOrEvleVex = eventSourceType == "salesforce" || eventSourceType == "evlevex";

            // Edit rights are read before the base builds its fields.
            var editGranted = CheckEdit();
            base.CreateFields();

            // The edit path needs edit rights plus one of three conditions. Example: source_type
            // "evlevex" with rights granted shows the edit button and adds the common event
            // fields; the same event without rights falls through to the CRM button choice below
            // and gets the sync button unless IsSalesforce reports true.
            if (editGranted && (velririxIgnoresSyriVex || isSalesforceOrEvleVex || _crmViewOverride))
            {
                ShowEditButton = true;
                _eventVmHelper.CreateFields_Common();
                return;
            }

            // The two CRM buttons are set as a pair, so exactly one of them is shown on this path.
            if (Event.IsSalesforce())
            {
                ShowCrmDetailsButton = true; // Allow opening of departmental details view for SFDC.
                ShowSyncToCrmButton = false;
            }
            else
            {
                ShowSyncToCrmButton = true; // EvleVex doesn't need details view. Sync only.
                ShowCrmDetailsButton = false;
            }
        }

        protected override void SetRecordType()
        {
            var eventSourceType = Event.GetProperty("source_type")?.ToString();
            // Events from these two sources keep the record type the user chose or the master
            // type, as do the CRM view and any item whose ignore flag is set.
            if (eventSourceType == "salesforce" || eventSourceType == "evlevex")
            {
                SetUserSelectedOrMasterRecordType();
                return;
            }

            var velririxIgnoresSyriVex =
                activityItem.GetVelririxActivityItem().GetProperty("VelririxIgnoresSyriVexComponent") is bool ignores && ignores;
            if (!_crmViewOverride && !velririxIgnoresSyriVex)
            {
                // For a Salesforce CRM source the current RecordTypeId is captured before
                // SetStandardRecordType and written back after it, so the event keeps its own
                // record type; a null or empty id is not written back.
                var salesforceRecordTypeId = CurrentCrmSource.IsSalesforce()
                    ? fieldValueProvider.GetValue("RecordTypeId", "string")?.ToString()
                    : null;

                SetStandardRecordType();

                if (!string.IsNullOrEmpty(salesforceRecordTypeId))
                    fieldValueProvider.SetValue("RecordTypeId", salesforceRecordTypeId);
            }
            else
            {
                SetUserSelectedOrMasterRecordType();
            }
        }

        protected override ActivityEditVm GetEditVm(IActivityItem activityModel, IActivityItem initialActivityItem)
        {
            // Without the override the base picks the edit view model; in the CRM view an
            // EventEditVm is built directly with its last flag set to true.
            return !_crmViewOverride ? base.GetEditVm(activityModel, initialActivityItem) : new EventEditVm((Event)activityModel, initialActivityItem as Event, ViewModelStack, CurrentSalesflowContext, ServiceInterface, true);
        }

        /// <summary>
        /// Loads the event twice: the first copy becomes the unmodified baseline passed as the
        /// initial model to EventEditVm, while the second gets change tracking and the default
        /// record type, so edits can be set against the stored state. Either load that is not a
        /// common event ends the handler with no action.
        /// </summary>
        private async void OnSyncToCrmClicked(object param)
        {
            var initialVelririxActivityItem =
                await ActivityItemRepository.GetByIdentifier(activityItem.Id);
            if (!(initialVelririxActivityItem is VelririxCommonEvent))
                return;
            var initialModel = (Event)ModelHandler.ConvertToLocalModel(initialVelririxActivityItem);

            var velririxActivityItem =
                await ActivityItemRepository.GetByIdentifier(activityItem.Id);
            if (!(velririxActivityItem is VelririxCommonEvent))
                return;
            // Change tracking is started only when not already running, and before any value is
            // set, so the RecordTypeId change below happens while tracking is on.
            if (!velririxActivityItem.IsChangeTrackingEnabled())
                velririxActivityItem.BeginChangeTracking();
            var velririxEvent = (Event)ModelHandler.ConvertToLocalModel(velririxActivityItem);
            if (CurrentCrmSource.IsSalesforce())
            {
                // Takes the first record type marked as default; when this yields no value,
                // RecordTypeId stays as loaded.
                var defaultRecordType = metadataObj.RecordTypes.Where(rdType => rdType.Value.IsDefault).FirstOrDefault().Value;
                if (defaultRecordType != null)
                {
                    velririxEvent.SetValue("RecordTypeId", defaultRecordType.RecordTypeId);
                }
            }

            // The executor's VmCreator builds the edit view from the baseline and the tracked
            // model, with ApplyDvDvfInEdit turned on for this edit.
            var outlookActionExecutor = new OutlookActionExecutor(ServiceInterface, ViewModelStack, null)
            { ApplyDvDvfInEdit = true };

            outlookActionExecutor.VmCreator = (eModel, sFlowContext) => new EventEditVm(eModel as Event, initialModel, ViewModelStack, sFlowContext, ServiceInterface, true);
            
            // An edit action of model type Event, labelled with the sync caption, runs in a fresh
            // View-mode context with no previous context, wrapping the tracked event rather than
            // the displayed item.
            var salesflowAction = new VelririxAction.Builder()
                            .SetObject(velririxEvent)
                            .SetLabel(Application.Current.Resources["StrSyncToCrm"]?.ToString()).SetActionType("edit").SetModelType("Event")
                            .Build();

            var currentContext = new SalesflowContext(null, Context.Mode.View, new Context.ModelObject(velririxEvent), null);
            outlookActionExecutor.Execute(salesflowAction, currentContext);
        }

        private void OnCrmDetailsClicked(object param)
        {
            // A second instance over the same item with the override set; CreateView is called
            // before the push so its fields exist when it is shown.
            var crmView = new EventDetailVm(activityItem, ViewModelStack, CurrentSalesflowContext, ServiceInterface, true);
            crmView.CreateView();

            // The close notice only pops this pushed view; the refresh flag it carries is not used
            // here.
            crmView.NotifyClose += requiresRefresh =>
            {
                ViewModelStack.Pop(false);
            };

            ViewModelStack.Push(crmView);
        }

        protected override void SetFieldsValue()
        {
            base.SetFieldsValue();
            _eventVmHelper.SetFieldsValue_Common();
        }

        protected override void CloseClicked(object param)
        {
            // Closing reports true to whoever listens on NotifyClose, such as the handler attached
            // in OnCrmDetailsClicked, which pops the stack.
            NotifyClose?.Invoke(true);
        }

        protected override void CreateMasterEventActivitySection()
        {
            // The section gets a title, a 2, a view-all command and a caption from resources; the
            // command opens a full list only when it is invoked with the section view model
            // itself, and then pushes a MasterEventActivitiesListVm over its RelatedItems.
            RelatedActivitiesVm = new MasterEventActivitiesViewVm(
                Application.Current.Resources["Act_RelatedActivities"]?.ToString(),   
                2,
                new RelayCommand(itemView =>
                {
                    if (itemView is MasterEventActivitiesViewVm viewVm)
                    {
                        var listVm = new MasterEventActivitiesListVm( viewVm.RelatedItems,
                            viewVm.CapsHeader, RelatedActivityItemSelected);
                        ViewModelStack.Push(listVm);
                    }
                }),
                Application.Current.Resources["Act_ViewAllRelated"]?.ToString(), RelatedActivityItemSelected);
        }

        protected override async void LoadRelatedActivitiesAsync()
        {
            await _refreshLock.WaitAsync();

            try
            {
                // The list is cleared first, so an item without a master id, or whose master is
                // missing or not a master event, ends with an empty section.
                RelatedActivitiesVm.RelatedItems.Clear();

                var masterEventVelririxEvent = activityItem.GetVelririxActivityItem().GetMasterId();

                if (string.IsNullOrWhiteSpace(masterEventVelririxEvent))
                    return;

                var velririxMasterEvent =
                    (await ActivityItemRepository.GetByIdentifier(masterEventVelririxEvent)) as VelririxMasterEvent;

                if (velririxMasterEvent == null)
                    return;

                // Ids are collected in the order logs, notes, tasks, each list only when it is
                // non-null and non-empty; rows appear in this order because the loop adds them one
                // by one.
                var relatedTasResult = new ArrayList();
                if (velririxMasterEvent.GetLogIds() != null && velririxMasterEvent.GetLogIds().Count > 0)
                    relatedTasResult.AddRange(velririxMasterEvent.GetLogIds());

                if (velririxMasterEvent.GetNoteIds() != null && velririxMasterEvent.GetNoteIds().Count > 0)
                    relatedTasResult.AddRange(velririxMasterEvent.GetNoteIds());

                if (velririxMasterEvent.GetTaskIds() != null && velririxMasterEvent.GetTaskIds().Count > 0)
                    relatedTasResult.AddRange(velririxMasterEvent.GetTaskIds());

                // Each id is fetched and matched as note, task or log in turn; anything else,
                // including a null result, adds no row.
                foreach (string relatedItemId in relatedTasResult)
                {
                    var relatedActivityItem = await ActivityItemRepository.GetByIdentifier(relatedItemId);
                    var relatedNote = relatedActivityItem as VelririxNote;
                    if (relatedNote != null)
                    {
                        var noteActivityItem = new Note(relatedNote,
                            ActivityItemRepository as Shared.Data.Repository.ActivityItemRepository);
                        var relatedActivityItemVm = new RelatedActivityItemVm
                        {
                            Title = noteActivityItem.Title,
                            SubTitle = GetFriendlyDateString(relatedNote.GetTimestamp()),
                            IconKey = "IconContactNote",
                            ActivityItem = noteActivityItem
                        };

                        relatedActivityItemVm.OnShowDetail = relatedItemVm => // no Point in using command here, we want the object and we have it already in the lambda instance context.
                            RelatedActivityItemSelected(relatedItemVm.ActivityItem);

                        RelatedActivitiesVm.RelatedItems.Add(relatedActivityItemVm);


                        continue;
                    }

                    var relatedTask = relatedActivityItem as VelririxTask;
                    if (relatedTask != null)
                    {
                        var taskActivityItem = new Models.ActivityItems.Task(relatedTask, ServiceInterface.RepoFactory);
                        // Change tracking is started on the loaded task before its row can change
                        // the completion state.
                        relatedTask.BeginChangeTracking();

                        var relatedTaskItemVm = new RelatedTaskItemVm
                        {
                            Title = taskActivityItem.Title,
                            SubTitle = GetFriendlyDateString(relatedTask.GetTimestamp()),
                            IsTaskComplete = taskActivityItem.IsTaskComplete,
                            ActivityItem = taskActivityItem
                        };

                        relatedTaskItemVm.OnShowDetail =
                            // no Point in using command here, we want the object and we have it already in the lambda instance context.
                            relatedItemVm => RelatedActivityItemSelected(relatedItemVm.ActivityItem);

                        // Pushes a completion toggle on the row back to the task model; other
                        // property changes, and rows not holding a task model, are ignored.
                        relatedTaskItemVm.PropertyChanged += (s, e) =>
                        {
                            if (e.PropertyName != nameof(RelatedTaskItemVm.IsTaskComplete)) return;
                            if (!(s is RelatedTaskItemVm taskItemVm) || !(taskItemVm.ActivityItem is Models.ActivityItems.Task)
                            ) return;
                            ((Models.ActivityItems.Task)taskItemVm.ActivityItem).IsTaskComplete = taskItemVm.IsTaskComplete;
                        };

                        RelatedActivitiesVm.RelatedItems.Add(relatedTaskItemVm);


                        continue;
                    }

                    var logEntryActivityItem = relatedActivityItem as VelririxLog;
                    if (logEntryActivityItem != null)
                    {
                        var logActivityItem = new Log(logEntryActivityItem, ActivityItemRepository as Shared.Data.Repository.ActivityItemRepository);
                        
                        var relatedActivityItemVm = new RelatedActivityItemVm
                        {
                            Title = logActivityItem.Title,
                            SubTitle = GetFriendlyDateString(logEntryActivityItem.GetTimestamp()),
                            IconKey = "IconContactLog",
                            ActivityItem = logActivityItem
                        };

                        relatedActivityItemVm.OnShowDetail = relatedItemVm => // no Point in using command here, we want the object and we have it already in the lambda instance context.
                            RelatedActivityItemSelected(relatedItemVm.ActivityItem);

                        RelatedActivitiesVm.RelatedItems.Add(relatedActivityItemVm);
                    }
                }

            }
            finally
            {
                // Released in finally, so early returns and exceptions from the repository do not
                // leave later loads waiting.
                _refreshLock.Release(1);
            }
        }

        private string GetLocalizedStr(string key)
        {
            return Application.Current.Resources[key]?.ToString();
        }

        protected override void InitHeaders()
        {
            base.InitHeaders();
            // Header text is set only for original events; for any other type Duration and
            // EventStatus keep their values.
            var originalEvent = activityItem.GetVelririxActivityItem() as VelririxOriginalEvent;
            if (originalEvent == null) return;
            var eventStartTime = originalEvent.StartAt();
            var eventEndTime = originalEvent.EndAt();

            // Timed events show start and end clock times joined by a dash; all-day events show
            // the fixed text.
            Duration =
                !originalEvent.IsAllDay()
                    ? eventStartTime?.ToString("hh: mm tt") + " - " + eventEndTime?.ToString("hh: mm tt")
                    : "All Day";

            var currentTime = DateTime.Now;

            string stringBuilder;
            // Order matters: ended is tested first, then upcoming; an event whose start has passed
            // but whose end has not shows the in-progress text. A null time makes its lifted
            // comparison false, so a missing end with a future start still reads as upcoming, and
            // a missing start and end read as in progress.
            if (eventEndTime < currentTime)
                stringBuilder = GetLocalizedStr("Cal_EventEnded");
            else if (eventStartTime > currentTime)
            {
                var strFromNow = GetLocalizedStr("Cal_FromNow");

                // The cast needs a start time, which the comparison above guarantees.
                var fromNow = (TimeSpan)(eventStartTime - currentTime);

                // Only the two largest units are shown. Example: 2 days 5 hours ahead gives "2",
                // the Cal_Days text, "5", the Cal_Hours text, then the Cal_FromNow text; the
                // minutes are dropped.
                if (fromNow.Days > 0)
                {
                    var strDays = fromNow.Days > 1 ? GetLocalizedStr("Cal_Days") : GetLocalizedStr("Cal_Day");
                    var strHours = fromNow.Hours > 1
                        ? $"{fromNow.Hours} {GetLocalizedStr("Cal_Hours")} "
                        : string.Empty;
                    stringBuilder = $"{fromNow.Days} {strDays} {strHours}{strFromNow}";
                }
                else if (fromNow.Hours > 0)
                {
                    var strHours = fromNow.Hours > 1 ? GetLocalizedStr("Cal_Hours") : GetLocalizedStr("Cal_Hour");
                    var strMinutes = fromNow.Minutes > 1
                        ? $"{fromNow.Minutes} {GetLocalizedStr("Cal_Minutes")} "
                        : string.Empty;
                    stringBuilder = $"{fromNow.Hours} {strHours} {strMinutes}{strFromNow}";
                }
                else if (fromNow.Minutes > 0)
                {
                    var strMinutes = fromNow.Minutes > 1
                        ? GetLocalizedStr("Cal_Minutes")
                        : GetLocalizedStr("Cal_Minute");
                    stringBuilder = $"{fromNow.Minutes}  {strMinutes} {strFromNow}";
                }
                else
                {
                    // Under one minute only seconds are shown, with the plural text used above one
                    // second.
                    var strSeconds = fromNow.Seconds > 1
                        ? GetLocalizedStr("Cal_Seconds")
                        : GetLocalizedStr("Cal_Second");
                    stringBuilder = $"{fromNow.Seconds} {strSeconds} {strFromNow}";
                }
            }
            else
                stringBuilder = GetLocalizedStr("Cal_MeetingInProgress");

            var resultString = stringBuilder;

            EventStatus = resultString;
        }
    }
}
