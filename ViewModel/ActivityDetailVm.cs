/*
 * Backs the detail screen for one activity item, which may be a note, log, event or task. The
 * constructor fills the header text based on the item's concrete type, builds a related-activities
 * section that holds the master event, and wires up the selection, salesflow prompt and snackbar
 * view models. Editing re-reads the item from the repository and pushes an edit view model onto
 * the shared view model stack. Selecting a related item pushes another detail view model, and the
 * item is refreshed when that view model closes. DataModified reloads the item when a change event
 * concerns it, its sync-error child or its reference ids, then rebuilds the view on the UI
 * dispatcher. Each field refresh also recomputes the sync-error banner, and the id of any failing
 * child is kept so that later events for that child count as changes to this item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel.Detail;
using ViewModel.Edit;
using ViewModel.Models;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using ViewModel.Salesflow;
using LocalizedResources.Properties;
using Shared;
using Shared.Data;
using Shared.Data.Repository.Interfaces;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using static Shared.Models.CoreModel.Enums;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using Task = ViewModel.Models.ActivityItems.Task;

namespace ViewModel
{
    public class ActivityDetailVm : DetailVm, INavigationActionsProvider, ISalesflowPromptHolder
    {
        private string _header;
        private string _title;
        private string _subject;
        private string _subTitle;
        public MasterEventActivitiesViewVm RelatedActivitiesVm { get; protected set; }
        private string _dateInfo;
        private bool _isTask;
        private bool _showSyncError;
        public bool ShowSyncError
        {
            get { return _showSyncError; }
            set
            {
                if (value == _showSyncError) return;
                _showSyncError = value;
                OnPropertyChanged();
            }
        }

        private string _syncTitle;
        public string SyncTitle
        {
            get { return _syncTitle; }
            set
            {
                if (value == _syncTitle) return;
                _syncTitle = value;
                OnPropertyChanged();
            }
        }

        private ICommand _cmdSelect;
        public ICommand CmdSelect
        {
            get { return _cmdSelect; }
            set
            {
                if (Equals(value, _cmdSelect)) return;
                _cmdSelect = value;
                OnPropertyChanged();
            }
        }

        private bool _showResolve;
        public bool ShowResolve
        {
            get { return _showResolve; }
            set
            {
                if (value == _showResolve) return;
                _showResolve = value;
                OnPropertyChanged();
            }
        }

        private ICommand _cmdResolve;
        public ICommand CmdResolve
        {
            get { return _cmdResolve; }
            set
            {
                if (Equals(value, _cmdResolve)) return;
                _cmdResolve = value;
                OnPropertyChanged();
            }
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                OnPropertyChanged(nameof(Subject));
            }
        }

        public string SubTitle
        {
            get
            {
                return _subTitle;
            }
            set
            {
                _subTitle = value;
                OnPropertyChanged(nameof(SubTitle));
            }
        }

        public string DateInfo
        {
            get { return _dateInfo; }
            set
            {
                _dateInfo = value;
                OnPropertyChanged(nameof(DateInfo));
            }
        }

        public bool IsTask
        {
            get { return _isTask; }
            set
            {
                if (_isTask == value) return;
                _isTask = value;
                OnPropertyChanged(nameof(IsTask));
            }
        }

        /// <summary>
        /// Assigned only by the task branch of InitHeaders; while it is null, both completion
        /// properties read false and ignore writes.
        /// </summary>
        private Task _velririxTask;

        /// <summary>
        /// Writes the flag straight to the held task and rebuilds the whole view through
        /// CreateView, without touching the Status picklist field.
        /// </summary>
        public bool IsTaskComplete1
        {
            get { return _velririxTask != null && _velririxTask.IsTaskComplete; }
            set
            {
                if (_velririxTask != null)
                {
                    if (_velririxTask.IsTaskComplete == value) return;
                    _velririxTask.IsTaskComplete = value;
                    OnPropertyChanged(nameof(IsTaskComplete1));
                    CreateView();
                }
            }
        }

        /// <summary>
        /// When the value differs from the task's flag, it also pushes the new value into the
        /// Status picklist field. Change notification is raised whenever a task is held, even if
        /// the value did not change.
        /// </summary>
        public bool IsTaskComplete
        {
            get { return _velririxTask != null && _velririxTask.IsTaskComplete; }
            set
            {
                if (_velririxTask != null)
                {
                    if (_velririxTask.IsTaskComplete != value)
                    {
                        _velririxTask.IsTaskComplete = value;
                        // Only a field named exactly "Status" of picklist type qualifies; if there
                        // is none, the task flag still changes but no field is updated.
                        var field = AllField.FirstOrDefault(f => "Status".Equals(f.Name) && EnumFieldType.PickList == f.FieldType);
                        if (field != null)
                        {
                            // SetPicklistValue runs with IsViewCreated forced to false. Afterwards
                            // the saved value is restored rather than set to true, so a view that
                            // was still being built stays flagged as not created.
                            var orgFlag = IsViewCreated;
                            IsViewCreated = false;
                            SetPicklistValue(field);
                            IsViewCreated = orgFlag;
                        }
                    }

                    OnPropertyChanged();
                }
            }
        }

        protected readonly VelririxModelHandler ModelHandler;
        protected readonly IActivityItemRepository ActivityItemRepository;
        protected readonly ActivityItemQueue ActivityItemQueue;

        /// <summary>
        /// A new context is built on each read, chaining the previous context with this item in
        /// Detail mode; detail and edit view models pushed from here receive it as their previous
        /// context.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => new SalesflowContext(PreviousSalesflowContext, Mode.Detail, new ModelObject(activityItem), null);

        protected readonly IActivityItem activityItem;

        private bool _canEdit;
        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                if (value == _canEdit) return;
                _canEdit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Id of the child record whose sync error is currently shown. It is set by the background
        /// branch of SetSyncErrorDisplay and checked by DataModified, so a change to that child
        /// also reloads this item.
        /// </summary>
        protected string ChildWithSyncError;

        public ActivityDetailVm(IActivityItem iActivityItem, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions) : base(iActivityItem, viewModelStack, previousContext, serviceInteractions)
        {
            activityItem = iActivityItem;

            ActivityItemQueue = serviceInteractions.RepoFactory.GetActivityItemQueue();
            ActivityItemRepository = serviceInteractions.RepoFactory.GetActivityItemRepository();
            ModelHandler = new VelririxModelHandler(serviceInteractions);

            // The same selection handler is passed to the related-activities section in
            // CreateMasterEventActivitySection.
            CmdSelect = new RelayCommand(RelatedActivityItemSelected);
            SalesflowPrompt = new SalesflowPromptVm(((action, context) => ExecuteAction(action, context)));
            Snackbar = new SnackbarVm();
            // InitHeaders runs first. The section must exist before LoadRelatedActivitiesAsync,
            // because that method clears and fills its RelatedItems immediately.
            InitHeaders();
            CreateMasterEventActivitySection();
            LoadRelatedActivitiesAsync();
            Observe(true);
        }

        public override bool IsSyncPending => activityItem.IsSyncPending;

        /// <summary>
        /// Edit is started without being awaited, so the click returns at once and the edit view
        /// model is pushed only after both repository reads finish.
        /// </summary>
        protected override void EditClicked(object param)
        {
            Edit();
        }

        /// <summary>
        /// Reads the item by id twice and converts each result to a local model. The first result
        /// becomes the initial state and the second the model to edit. If either read returns null,
        /// nothing is pushed. On close, the edit view model is popped with the flag it reports.
        /// </summary>
        private async System.Threading.Tasks.Task Edit()
        {
            var activityItemAfterDbCall = await ActivityItemRepository.GetByIdentifier(activityItem.Id);
            if (activityItemAfterDbCall == null)
            {
                return;
            }

            var initialActivityItem = ModelHandler.ConvertToLocalModel(activityItemAfterDbCall) as IActivityItem;

            var refreshActivityItemAfterDbCall = await ActivityItemRepository.GetByIdentifier(activityItem.Id);
            if (refreshActivityItemAfterDbCall == null)
            {
                return;
            }
            var refreshActivityItem = ModelHandler.ConvertToLocalModel(refreshActivityItemAfterDbCall) as IActivityItem;
            var editVm = GetEditVm(refreshActivityItem, initialActivityItem);
            editVm.CreateView();
            editVm.NotifyClose += (async b =>
            {
                ViewModelStack.Pop(b);
            });
            ViewModelStack.Push(editVm);
        }

        /// <summary>
        /// Events get an EventEditVm; casting the initial item to Event yields null if it is not an
        /// event. All other items get the generic ActivityEditVm. Derived classes may override this
        /// choice.
        /// </summary>
        protected virtual ActivityEditVm GetEditVm(IActivityItem activityModel, IActivityItem initialActivityItem)
        {
            var eventModel = activityModel as Event;
            return eventModel == null ? new ActivityEditVm(activityModel, initialActivityItem, ViewModelStack, CurrentSalesflowContext, ServiceInterface) : new EventEditVm(eventModel, initialActivityItem as Event, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
        }

        /// <summary>
        /// Chooses the header resource, subject and date text from the concrete type returned by
        /// GetVelririxActivityItem. An unmatched type resets only Title and leaves Header, Subject
        /// and DateInfo as they were. Notes, logs and tasks use a long format of month name, day
        /// without leading zero and four-digit year; events use GetFriendlyDateString instead.
        /// DataModified calls this again after a reload, and IsTask is only ever set to true here.
        /// </summary>
        protected virtual void InitHeaders()
        {
            Title = string.Empty;
            var velririxActivityItem = activityItem.GetVelririxActivityItem();

            switch (velririxActivityItem)
            {
                case VelririxNote velririxNote:
                    // A missing resource key yields a null Header rather than an exception,
                    // because of the null-conditional ToString.
                    Header = Application.Current.Resources[nameof(Resources.Act_Note)]?.ToString();
                    Subject = velririxNote.GetSubject();
                    DateInfo = velririxNote.GetTimestamp()?.ToString("MMMM d, yyyy");
                    break;

                case VelririxLog velririxLog:
                    Header = Application.Current.Resources[nameof(Resources.Act_Log)]?.ToString();
                    Subject = velririxLog.GetSubject();
                    DateInfo = velririxLog.GetTimestamp()?.ToString("MMMM d, yyyy");
                    break;

                case VelririxOriginalEvent velririxOriginalEvent:
                    Header = Application.Current.Resources[nameof(Resources.Act_Event)]?.ToString();
                    Subject = velririxOriginalEvent.GetSubject();
                    DateInfo = GetFriendlyDateString(velririxOriginalEvent.GetTimestamp(), true);
                    break;

                case VelririxTask velririxTask:
                    Header = Application.Current.Resources[nameof(Resources.Act_Task)]?.ToString();
                    IsTask = true;
                    Subject = velririxTask.GetSubject();
                    IsTaskComplete = velririxTask.IsClose().HasValue && velririxTask.IsClose().Value;
                    DateInfo = velririxTask.GetTimestamp()?.ToString("MMMM d, yyyy");
                    // The direct cast requires that an item whose inner item is a VelririxTask is
                    // itself a Task; otherwise an InvalidCastException is thrown.
                    _velririxTask = (Task)activityItem;
                    break;
            }

            // CanEdit is recomputed on every call, so a reload after sync can change whether
            // editing is allowed.
            CanEdit = CheckEdit();
        }

        /// <summary>
        /// Items with status New or NewV2 return true without consulting customizations. All others
        /// ask CustomizationsProvider, passing the item's type and the negated IsSalesForce flag.
        /// </summary>
        protected bool CheckEdit()
        {
            var status = this.activityItem.GetRecordSyncStatus();
            if (status == RecordSyncStatus.New || status == RecordSyncStatus.NewV2
            ) //always allow editing if record isn't created on salesforce yet
                return true;

            return ServiceInterface.CustomizationsProvider.CanEditStandardObject(
                       activityItem.GetVelririxActivityItem().GetSalesforceType(), !activityItem.IsSalesForce);
        }

        protected virtual void CreateMasterEventActivitySection()
        {
            // The section gets the master-event heading resource, an empty command, an empty
            // string and the shared selection handler.
            RelatedActivitiesVm = new
                MasterEventActivitiesViewVm(Application.Current.Resources[nameof(Resources.Act_MasterEventHeading)]?.ToString(), 1, 
                    new RelayCommand(o => { }), "", RelatedActivityItemSelected);
        }

        /// <summary>
        /// Clears the list, then makes two lookups: the item's master id must resolve to a
        /// VelririxMasterEvent, and that event's original id gives the record that is converted and
        /// shown. A blank id, a result of another type, or a null record leaves the list empty.
        /// Because the method is async void, the clear happens at once while the add arrives after
        /// the awaits, and callers cannot observe failures.
        /// </summary>
        protected virtual async void LoadRelatedActivitiesAsync()
        {
            this.RelatedActivitiesVm.RelatedItems.Clear();

            var masterId = this.activityItem.GetVelririxActivityItem().GetMasterId();
            if (!string.IsNullOrWhiteSpace(masterId))
            {
                var activityItemAfterDbCall = await this.ActivityItemRepository.GetByIdentifier(masterId);
                var velririxMasterEvent = activityItemAfterDbCall as VelririxMasterEvent;

                var masterEventOriginalId = velririxMasterEvent?.GetOriginalId();
                if (velririxMasterEvent != null && !string.IsNullOrWhiteSpace(masterEventOriginalId))
                {
                    var refreshActivityItemAfterDbCall = await this.ActivityItemRepository.GetByIdentifier(masterEventOriginalId);
                    if (refreshActivityItemAfterDbCall != null)
                    {
                        var masterEventModel =
                            (IActivityItem)this.ModelHandler.ConvertToLocalModel(refreshActivityItemAfterDbCall);

                        var singleRelatedVm = new RelatedEventItemVm {ActivityItem = masterEventModel};
                        this.RelatedActivitiesVm.RelatedItems.Add(singleRelatedVm);
                    }
                }
            }
        }

        /// <summary>
        /// After the base builds AllField, an original event's four start and end date fields get
        /// their type from IsAllDay. All-day events become Date ("date") and others become DateTime
        /// ("datetime"). Only the dictionary's keys are checked.
        /// </summary>
        protected override void CreateFields()
        {
            base.CreateFields();

            // Mark StartDateTime and EndDateTime correctly
            if (activityItem.GetVelririxActivityItem() is VelririxOriginalEvent oriEvent)
            {
                var dateFields = new Dictionary<string, int>()
                {
                    {"StartDateTime", 1},
                    {"VelririxStartDateTime", 1},
                    {"EndDateTime", 1},
                    {"VelririxEndDateTime", 1}
                };
                // Null and empty names are filtered out first, because Dictionary.ContainsKey
                // throws on a null key.
                var uiDateFields = AllField.Where(x => !string.IsNullOrEmpty(x.Name) && dateFields.ContainsKey(x.Name));
                foreach (var dateField in uiDateFields)
                {
                    if (oriEvent.IsAllDay())
                    {
                        dateField.FieldType = EnumFieldType.Date;
                        dateField.StrFieldType = "date";
                    }
                    else
                    {
                        dateField.FieldType = EnumFieldType.DateTime;
                        dateField.StrFieldType = "datetime";
                    }
                }
            }
        }

        /// <summary>
        /// The sync-error banner is recomputed after every field refresh, so it follows reloads
        /// triggered by DataModified.
        /// </summary>
        protected override void SetFieldsValue()
        {
            base.SetFieldsValue();
            SetSyncErrorDisplay();
        }

        /// <summary>
        /// Parameters that are not an IActivityItem are ignored. Events open an EventDetailVm and
        /// all other items open an ActivityDetailVm. On close, the child is popped with false
        /// whatever it reports, and then the selected item is refreshed.
        /// </summary>
        protected void RelatedActivityItemSelected(object param)
        {
            var selectedActivityItem = param as IActivityItem;
            if (selectedActivityItem != null)
            {
                ActivityDetailVm ad;
                var eventFromActivityItem = selectedActivityItem as Event;
                ad = eventFromActivityItem != null
                    ? new EventDetailVm(eventFromActivityItem, ViewModelStack, CurrentSalesflowContext,
                        ServiceInterface, false)
                    : new ActivityDetailVm(selectedActivityItem, ViewModelStack, CurrentSalesflowContext,
                        ServiceInterface);

                ad.CreateView();
                ad.NotifyClose += (async requiresRefresh =>
                {
                    ViewModelStack.Pop(false);
                    await selectedActivityItem.RefreshAsync();
                });
                ViewModelStack.Push(ad);
            }
        }

        /// <summary>
        /// Reloads this item when the event contains its id, the stored ChildWithSyncError id, or
        /// any id or new id listed in ReferenceObjectIds. For example, if item "A" arrives as a
        /// Reference change with NewId "B", the item is replaced from "B". A Reference change
        /// without a NewId returns early, which skips both the reload and the related-list refresh.
        /// </summary>
        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            var id = activityItem.Id;

            var isChild = false;
            if (modifiedEvent.TryGetItem(id, out var modified))
            {
                // Every event that touches this item re-raises PinMenuActions on the dispatcher,
                // including the early-return case below.
                Application.Current.Dispatcher.InvokeAsync(() => OnPropertyChanged(nameof(PinMenuActions)));
                if (modified.Modification == DataModifiedEvent.ModificationType.Reference)
                {
                    if (!string.IsNullOrEmpty(modified.NewId))
                    {
                        id = modified.NewId;
                    }
                    else
                    {
                        return;
                    }
                }

                isChild = true;
            }

            if (!isChild && !String.IsNullOrWhiteSpace(ChildWithSyncError) &&
                modifiedEvent.TryGetItem(ChildWithSyncError, out var childModified))
            {
                isChild = true;
            }

            if (isChild || modifiedEvent.ModifiedItems.Any(x => ReferenceObjectIds.Contains(x.Id) || ReferenceObjectIds.Contains(x.NewId)))
            {
                // The replace runs on the thread pool. CreateView and InitHeaders are then queued
                // back to the dispatcher because they raise property changes bound to the UI.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    await activityItem.ReplaceAsync(id);
                    Application.Current.Dispatcher?.InvokeAsync(() =>
                    {
                        CreateView();
                        InitHeaders();
                    });
                });
            }

            // Any event containing one of the four activity types reloads the related section,
            // even when it does not concern this item.
            if (modifiedEvent.ContainsType("Task") || modifiedEvent.ContainsType("Log") ||
                modifiedEvent.ContainsType("Note") || modifiedEvent.ContainsType("Event"))
            {
                Application.Current.Dispatcher?.InvokeAsync(() => LoadRelatedActivitiesAsync());
            }
            
        }

        /// <summary>
        /// The actions are materialised once. An empty set returns early, so the prompt keeps its
        /// previous actions and visibility; otherwise the actions, a title built from the model
        /// type and mode, and visibility are set together.
        /// </summary>
        public void Prompt(SalesflowContext actionSalesflowContext, IEnumerable<SalesflowAction> actions, string modelType, Mode mode)
        {
            var salesflowActions = actions.ToList();
            if (!salesflowActions.Any())
            {
                return;
            }
            SalesflowPrompt.SetActions(salesflowActions);
            SalesflowPrompt.Title = SalesflowUtil.GetSalesflowPromptTitle(modelType, mode, ServiceInterface);
            SalesflowPrompt.ShowOptions = true;
        }

        public void Dismiss()
        {
            // Only hides the options; the actions and title stay until the next Prompt call.
            SalesflowPrompt.ShowOptions = false;
        }

        private SalesflowPromptVm _salesflowPrompt;
        public SalesflowPromptVm SalesflowPrompt
        {
            get => _salesflowPrompt;
            set
            {
                if (Equals(value, _salesflowPrompt))
                {
                    return;
                }
                _salesflowPrompt = value;
                OnPropertyChanged();
            }
        }

        private SnackbarVm _snackbar;
        public SnackbarVm Snackbar
        {
            get => _snackbar;
            set
            {
                if (Equals(value, _snackbar))
                {
                    return;
                }
                _snackbar = value;
                OnPropertyChanged();
            }
        }

        private string _syncErrorMessage;
        public string SyncErrorMessage
        {
          get => _syncErrorMessage;
          set
          {
            if (Equals(value, _syncErrorMessage))
            {
              return;
            }
            _syncErrorMessage = value;
            OnPropertyChanged();
          }
        }

        /// <summary>
        /// Starts by clearing all banner state, so a resolved error disappears on the next refresh.
        /// Only statuses whose enum name is exactly "Error" or "Pending" go further. An error code
        /// on the item itself rebuilds the message from its code, message, fields and metadata.
        /// Without one, only a pending item with custom fields searches its children, and that
        /// happens in the background. An Error status without a code shows nothing.
        /// </summary>
        private void SetSyncErrorDisplay()
        {
            ShowSyncError = false;
            ShowResolve = false;
            CmdResolve = null;
            ChildWithSyncError = null;

            var taItem = activityItem.GetVelririxActivityItem();
            var sourceStatus = taItem.GetRecordSyncStatus().ToString();
            if (string.IsNullOrWhiteSpace(sourceStatus) || !sourceStatus.Equals("Error") && !sourceStatus.Equals("Pending"))
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(taItem.GetSalesforceErrorCode()))
            {
                SyncTitle = string.Format(Application.Current.Resources[nameof(Resources.StrSyncToSfFailed)]?.ToString(), CompanyName);
                SyncErrorMessage = SyncStatusHelper.ReBuildSyncErrorMessage(taItem.GetSalesforceErrorCode(), taItem.GetSalesforceErrorMessage(),
                  taItem.GetSalesforceErrorFields(), metadataObj, CompanyName);
                ShowSyncError = true;
                SyncStatusVm.Status = RecordSyncStatus.Error;
            }
            else if (taItem is VelririxCustomFieldsActivityItem customFieldsActivityItem && "Pending".Equals(sourceStatus, StringComparison.InvariantCultureIgnoreCase))
            {
                // Runs on the thread pool, so the banner properties and ChildWithSyncError are set
                // from a background thread after this method has returned.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    var syncInfo = await SyncStatusHelper.FindChildrenWithSyncError(customFieldsActivityItem, ServiceInterface);
                    // If Item1 is empty, FirstOrDefault yields a default pair whose Value is null,
                    // and no banner is shown.
                    var childWithSyncError = syncInfo.Item1.FirstOrDefault().Value;
                    if (childWithSyncError == null)
                    {
                        return;
                    }

                    ChildWithSyncError = childWithSyncError.Id;
                    SyncTitle = string.Format(Application.Current.Resources[nameof(Resources.StrSyncToSfFailed)]?.ToString(), CompanyName);
                    SyncErrorMessage = SyncStatusHelper.GenerateSyncErrorMessage(childWithSyncError);
                    // The resolve command resolves the failing child's reference through
                    // AmoRuntime and navigates to that record's detail view.
                    CmdResolve = new RelayCommand(async x =>
                    {
                        var resolved = await ServiceInterface.AmoRuntime.ResolveReference(childWithSyncError.ToAmoReference());
                        NavigateToDetailView(resolved);
                    });
                    ShowSyncError = true;
                    ShowResolve = true;
                    // Sets the status indicator to Error even though this item is only pending, so
                    // the indicator matches the banner.
                    SyncStatusVm.Status = RecordSyncStatus.Error;
                });
            }
        }
    }
}
