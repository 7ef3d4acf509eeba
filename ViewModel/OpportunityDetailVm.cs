/*
 * Shows the detail screen for one opportunity: a header, primary and secondary fields, contact
 * roles, and related tasks and activities, each opened by pushing view-models onto the navigation
 * stack. On construction, InitHeaders builds the header and role list from the lightweight
 * opportunity, then loads related activity items in the background and splits them into task and
 * activity lists on the UI dispatcher. A saved role edit is merged into the opportunity's role
 * array by SanitizeRoles, written to the opportunity repository, and the view is rebuilt.
 * DataModified reloads the opportunity when it, or any id in ReferenceIds, appears in a change
 * event. Unlink detaches commands and empties collections when the screen is torn down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Models;
using Shared.Models.Model;
using Shared.Models.ActivityItem;
using Shared.Salesflow;
using ViewModel.Create;
using ViewModel.Models;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.MetaData;
using ViewModel.Models.Opportunities;
using Event = ViewModel.Models.ActivityItems.Event;
using Task = ViewModel.Models.ActivityItems.Task;

namespace ViewModel
{
    /// <summary>
    /// Detail view-model for an opportunity, built on DetailVm. OpportunityModel is passed to the
    /// base as the field value provider, and that provider is replaced whenever the opportunity is
    /// reloaded.
    /// </summary>
    public class OpportunityDetailVm: DetailVm, INavigationActionsProvider
    {
        /// <summary>
        /// Limits the number of role avatars shown inline. The same value is also passed as the
        /// item limit for the Tasks and Activities sections.
        /// </summary>
        private const int MaxRelatedContactToShow = 2;
        /// <summary>
        /// The opportinty repository.
        /// </summary>
        private readonly IOpportunitiesAgent _repo;
        /// <summary>
        /// Builds the create view-models for new related notes, logs, tasks and events, using the
        /// context captured in the constructor.
        /// </summary>
        private readonly ViewModelMaker _viewModelMaker;
        private readonly IVelririxLogger _logger;
        /// <summary>
        /// Current opportunity snapshot. It is replaced by DataModified after a reload and mutated
        /// in place by role edits, so every rebuild of the header reads the latest copy.
        /// </summary>
        private OpportunityLite _baseOpportunity;
        /// <summary>
        /// Becomes true after any role edit that was saved. CloseClicked passes it to NotifyClose
        /// so the caller can tell whether anything changed.
        /// </summary>
        private bool _modified;

        private HeaderInfo _header;
        private readonly ObservableCollection<ContactRoleVm> _roles = new ObservableCollection<ContactRoleVm>();
        private ICollectionView _primaryFields;
        private RelatedItemViewVm _tasks;
        private RelatedItemViewVm _activities;
        private ICommand _cmdAddRole;
        private ICommand _cmdShowAllRoles;

        public HeaderInfo Header
        {
            get => _header;
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        /// <summary>
        /// The setter keeps the same collection instance so existing bindings stay attached. Old
        /// items lose their commands before the collection is cleared, and a null value leaves the
        /// list empty.
        /// </summary>
        public ObservableCollection<ContactRoleVm> Roles
        {
            get { return _roles; }
            set
            {
                foreach (var item in _roles)
                {
                    item.CmdEdit = null;
                    item.CmdOpen = null;
                }
                _roles.Clear();
                if (value != null)
                {
                    foreach (var item in value)
                    {
                        _roles.Add(item);
                    }
                }

                // RelatedContacts and IsShowViewAllContactsBtn are derived from Roles, so they
                // must be re-announced together with it.
                OnPropertyChanged("Roles");
                OnPropertyChanged("RelatedContacts");
                OnPropertyChanged("IsShowViewAllContactsBtn");
            }
        }

        /// <summary>
        /// A new collection is built on each read, holding at most the first two roles. For
        /// example, with five roles it holds roles one and two.
        /// </summary>
        public ObservableCollection<ContactRoleVm> RelatedContacts => new ObservableCollection<ContactRoleVm>(Roles.Take(MaxRelatedContactToShow));

        /// <summary>
        /// True only with three or more roles. With exactly two, every role already fits in
        /// RelatedContacts.
        /// </summary>
        public bool IsShowViewAllContactsBtn => Roles.Count > MaxRelatedContactToShow;

        public ICollectionView PrimaryFields
        {
            get => _primaryFields;
            set
            {
                if (object.Equals(value, _primaryFields))
                {
                    return;
                }

                _primaryFields = value;
                OnPropertyChanged("PrimaryFields");
            }
        }

        public ICommand CmdAddRole
        {
            get => _cmdAddRole;
            set
            {
                if (object.Equals(value, _cmdAddRole))
                {
                    return;
                }

                _cmdAddRole = value;
                OnPropertyChanged("CmdAddRole");
            }
        }

        public ICommand CmdShowAllRoles
        {
            get => _cmdShowAllRoles;
            set
            {
                if (object.Equals(value, _cmdShowAllRoles))
                {
                    return;
                }

                _cmdShowAllRoles = value;
                OnPropertyChanged("CmdShowAllRoles");
            }
        }

        public RelatedItemViewVm Tasks
        {
            get => _tasks;
            set
            {
                _tasks = value;
                OnPropertyChanged("Tasks");
            }
        }

        public RelatedItemViewVm Activities
        {
            get => _activities;
            set
            {
                _activities = value;
                OnPropertyChanged("Activities");
            }
        }

        /// <summary>
        /// Gets reference ids for garbage collection of docs
        /// </summary>
        public string[] ReferenceIds { get; private set; }

        /// <summary>
        /// Command wiring must happen before InitHeaders, because role items and commands created
        /// there rely on ViewModelStack and ServiceInterface from the base constructor.
        /// </summary>
        public OpportunityDetailVm(OpportunityLite baseOpportunity, IServiceInteractions serviceInteractions, IViewModelStack viewModelStack, SalesflowContext previousContext) : base(new OpportunityModel(baseOpportunity, serviceInteractions), viewModelStack, previousContext, serviceInteractions)
        {
            _logger = serviceInteractions.LogFactory.Create<OpportunityDetailVm>(this);
            _baseOpportunity = baseOpportunity;
            _repo = serviceInteractions.RepoProvider.Opportunities;
            _viewModelMaker = new ViewModelMaker(serviceInteractions, viewModelStack, previousContext);

            CmdShowAllRoles = new RelayCommand(o =>
            {
                // The full role list opens on its own screen, sharing the same Roles collection.
                OpportunityRolesVm vm = new OpportunityRolesVm(Roles);
                ViewModelStack.Push(vm);
            });

            // Passing null with isNew true makes ShowRoleEditor start from an empty role in the
            // current division.
            CmdAddRole = new RelayCommand(x => ShowRoleEditor(null, true));
            
            InitHeaders();

            CmdEdit = new RelayCommand(obj =>
            {
                var editVm = new Edit.OpportunityEditVm(_baseOpportunity, ServiceInterface, ViewModelStack, CurrentSalesflowContext);
                editVm.CreateView();
                // The edit screen pops itself from the stack when it closes. Any refresh after a
                // saved edit comes through DataModified, not from here.
                editVm.NotifyClose += e =>
                {
                    ViewModelStack.Pop(false);
                };
                ViewModelStack.Push(editVm);
            });


            // Both sections use localized resource strings for their titles and links, and both
            // "view all" commands go to NavigateToRelatedItems.
            Tasks = new RelatedItemViewVm(Application.Current.Resources["StrTasks"]?.ToString(), MaxRelatedContactToShow, new RelayCommand(NavigateToRelatedItems), Application.Current.Resources["StrViewAllTasks"]?.ToString());
            Activities = new RelatedItemViewVm(Application.Current.Resources["StrRecentActivity"]?.ToString(), MaxRelatedContactToShow, new RelayCommand(NavigateToRelatedItems), Application.Current.Resources["StrViewAllRecentActivity"]?.ToString());
            // Sets to listen to global actions
            Observe(true);
        }

        #region Initialization
        /// <summary>
        /// Rebuilds the header, the role list and ReferenceIds from _baseOpportunity, then starts
        /// loading related activities. Any exception is logged and swallowed, and ReferenceIds is
        /// left as an empty array rather than null.
        /// </summary>
        private void InitHeaders()
        {
            try
            {
                // CloseDate is stored as Unix seconds, so a missing value becomes 0 (the Unix
                // epoch). Closed opportunities get the "closed on" prefix and open ones get the
                // "closes" prefix.
                Header = new HeaderInfo
                {
                    Name = _baseOpportunity.Name,
                    Account = _baseOpportunity.AccountName,
                    Owner = _baseOpportunity.OwnerName + " " + Application.Current.Resources["Oppty_Owner"]?.ToString(),
                    Amount = _baseOpportunity.Amount,
                    Status = _baseOpportunity.IsClosed == true
                        ? $"{Application.Current.Resources["Oppty_ClosedOn"]} {DateTimeOffset.FromUnixTimeSeconds(_baseOpportunity.CloseDate.GetValueOrDefault()):dddd, MMMM dd, yyyy}"
                        : $"{Application.Current.Resources["Oppty_Closes"]} {DateTimeOffset.FromUnixTimeSeconds(_baseOpportunity.CloseDate.GetValueOrDefault()):dddd, MMMM dd, yyyy}"
                };

                var roles = _baseOpportunity.Roles;
                if (roles != null && roles.Any())
                {
                    // generate ids
                    foreach (OpportunityRoleLite role in roles)
                    {
                        // Don't need entirely layer net to find the actual id.
                        // The purpose of this id is to only hold track of this specific role.
                        role.Id = Guid.NewGuid().ToString();
                    }

                    // Writes the roles back so that the generated ids persist on the opportunity.
                    // SanitizeRoles later matches edits against these ids.
                    _baseOpportunity.Roles = roles;
                    Roles = new ObservableCollection<ContactRoleVm>(
                        roles.Select(x =>
                        {
                            // We want as much information as we can fit. If it doesn't exist here on the opportunity, then we don't have as much accessible information.
                            // But we always have the name.
                            var primaryText = _baseOpportunity.AppData["References"]["Contact::" + x.ContactId]["displayName"].ToString();
                            return new ContactRoleVm(x, primaryText)
                            {
                                CmdOpen = new RelayCommand(async o =>
                                {
                                    var contactReference = new ReferenceObject("Contact", x.ContactId);
                                    contactReference.SetClientServiceCallbacks(ServiceInterface.ClientServiceProvider);
                                    var reference = await contactReference.GetReference();
                                    NavigateToDetailView(reference);
                                }),
                                CmdEdit = new RelayCommand(e =>
                                {
                                    // The edit command receives the role item itself as its
                                    // parameter, and any other parameter is ignored.
                                    var c = e as ContactRoleVm;
                                    if (c != null)
                                    {
                                        ShowRoleEditor(c, false);
                                    }
                                })
                            };
                        }));
                }
                else
                {
                    // Roles is the property exposed to the UI.
                    // Items added to this property is what shows up in the UI
                    Roles = new ObservableCollection<ContactRoleVm>();
                }

                // Each property under References contributes the recordId of its value. For
                // example, "Contact::7": {"recordId": "r1"} yields "r1", while an entry holding
                // only displayName yields null.
                ReferenceIds = (_baseOpportunity.AppData["References"] as JObject)?.Children().Select((JToken x) => x.First?["recordId"]?.ToString()).ToArray() ?? new string[0];
                InitRelatedActivities();
            }
            catch (Exception e)
            {
                _logger.Error("Exception while initializing headers", e);
                if (ReferenceIds == null)
                {
                    ReferenceIds = new string[0];
                }
            }
        }

        /// <summary>
        /// Fetches on the thread pool, then builds and inserts item view-models on the UI
        /// dispatcher, because the target collections are bound to the view. Also merges the
        /// activity identifiers into ReferenceIds so that changes to them trigger DataModified.
        /// </summary>
        private async System.Threading.Tasks.Task InitRelatedActivities()
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                var activities = await GetRelatedActivity();
                var activityItemRepository = ServiceInterface.RepoFactory.GetActivityItemRepository();

                Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    var activityVms = activities.Select(activityItem =>
                    {
                        RelatedActivityItemVm itemVm;
                        // Each known activity type is wrapped in its model type and given a title,
                        // a friendly date and an icon. Any other type becomes an empty item.
                        if (activityItem is VelririxNote velririxNote)
                        {
                            Note noteActivityItem = new Note(velririxNote, activityItemRepository);

                            itemVm = new RelatedActivityItemVm()
                            {
                                Title = velririxNote.GetSubject(),
                                SubTitle = GetFriendlyDateString(velririxNote.GetTimestamp()),
                                IconKey = "IconContactNote",
                                ActivityItem = noteActivityItem
                            };
                        }
                        else if (activityItem is VelririxTask velririxTask)
                        {
                            Task newTask = new Task(velririxTask, ServiceInterface.RepoFactory);
                            RelatedTaskItemVm taskVm = new RelatedTaskItemVm()
                            {
                                Title = newTask.Title,
                                SubTitle = GetFriendlyDateString(velririxTask.GetTimestamp()),
                                IsTaskComplete = newTask.IsTaskComplete,
                                ActivityItem = newTask
                            };

                            // Keeps the task model in step with the checkbox, so toggling
                            // completion in the list updates the underlying Task.
                            taskVm.PropertyChanged += (s, e) =>
                            {
                                if (e.PropertyName == "IsTaskComplete")
                                {
                                    if (s is RelatedTaskItemVm vm)
                                    {
                                        newTask.IsTaskComplete = vm.IsTaskComplete;
                                    }
                                }
                            };

                            itemVm = taskVm;
                        }
                        else if (activityItem is VelririxLog velririxLog)
                        {
                            Log logActivityItem = new Log(velririxLog, activityItemRepository);

                            itemVm = new RelatedActivityItemVm()
                            {
                                Title = logActivityItem.Title,
                                SubTitle = GetFriendlyDateString(velririxLog.GetTimestamp()),
                                IconKey = "IconContactLog",
                                ActivityItem = logActivityItem
                            };
                        }
                        else if (activityItem is VelririxOriginalEvent velririxOriginalEvent)
                        {
                            Event eventActivityItem = new Event(velririxOriginalEvent, activityItemRepository);

                            itemVm = new RelatedActivityItemVm()
                            {
                                Title = eventActivityItem.Subject,
                                SubTitle = GetFriendlyDateString(eventActivityItem.StartDateTime.ToUniversalTime()),
                                IconKey = "IconContactEvent",
                                ActivityItem = eventActivityItem
                            };
                        }
                        else
                        {
                            itemVm = new RelatedActivityItemVm();
                        }

                        // Every item, including unrecognized ones, opens through
                        // NavigateToActivity. That method ignores items that have no ActivityItem.
                        itemVm.OnShowDetail += NavigateToActivity;
                        return itemVm;
                    }).ToArray();

                    // Both lists are cleared first, so a repeat call after a create or a reload
                    // replaces the items instead of appending duplicates.
                    Tasks.RelatedItems.Clear();
                    Activities.RelatedItems.Clear();
                    foreach (var activityItem in activityVms)
                    {
                        // Task items go to the Tasks section, and everything else goes to Recent
                        // Activity.
                        if (activityItem is RelatedTaskItemVm)
                        {
                            Tasks.RelatedItems.Add(activityItem);
                            continue;
                        }
                        if (activityItem != null)
                        {
                            Activities.RelatedItems.Add(activityItem);
                        }
                    }

                    // Union removes duplicates, so repeated loads do not grow ReferenceIds with
                    // the same identifiers.
                    ReferenceIds = activities.Select(x => x.GetIdentifier()).Union(ReferenceIds).ToArray();
                });
            });
        }

        private async Task<VelririxActivityItem[]> GetRelatedActivity()
        {
            var activityRepository = ServiceInterface.RepoFactory.GetActivityItemRepository();
            var activities = await activityRepository.GetOpportunityRelatedItems(_baseOpportunity.Id);

            return activities;
        }

        /// <summary>
        /// The parameter is the section view-model that owns the command. Its full item list is
        /// shown on a separate screen under the section's caps header.
        /// </summary>
        private void NavigateToRelatedItems(object f)
        {
            var relatedViewVm = f as RelatedItemViewVm;
            if (relatedViewVm != null)
            {
                RelatedListVm vm = new RelatedListVm(relatedViewVm.RelatedItems, relatedViewVm.CapsHeader);
                ViewModelStack.Push(vm);
            }
        }

        private void NavigateToActivity(RelatedActivityItemVm relatedActivityItemVm)
        {
            var activityItem = relatedActivityItemVm.ActivityItem;
            if (activityItem == null)
            {
                return;
            }

            // Events get the event-specific detail screen, and all other activity types share the
            // generic one.
            ActivityDetailVm vm = activityItem is Event ? new EventDetailVm(activityItem, ViewModelStack, CurrentSalesflowContext, ServiceInterface, false) : new ActivityDetailVm(activityItem, ViewModelStack, CurrentSalesflowContext, ServiceInterface);

            vm.CreateView();
            vm.NotifyClose += b =>
            {
                ViewModelStack.Pop(false);
            };
            ViewModelStack.Push(vm);
        }
        #endregion

        #region Create Related items
        /// <summary>
        /// Creates new activity
        /// </summary>
        /// <param name="objectType"></param>
        private async void CreateRelatedObjectAsync(string objectType)
        {
            CreateObjectVm vm;
            var kvpList = new List<KeyValuePair<string, object>>();
            // The division is only pre-filled when the screen has a division context.
            if (!string.IsNullOrEmpty(DivisionContext))
            {
                kvpList.Add(new KeyValuePair<string, object>("Division__s", DivisionContext));
            }

            switch (objectType)
            {
                case "Note":
                    kvpList.Add(new KeyValuePair<string, object>(SharedConstants.FIELD_PARENTID_VELRIRIX, fieldValueProvider.AsReferenceObject()));
                    vm = await _viewModelMaker.CreateActivityObjectVm(objectType, kvpList);
                    break;
                case "Log":
                case "Task":
                case "Event":
                    kvpList.Add(new KeyValuePair<string, object>(SharedConstants.FIELD_DATA_WHATID_VELRIRIX, fieldValueProvider.AsReferenceObject()));
                    vm = await _viewModelMaker.CreateActivityObjectVm(objectType, kvpList);
                    break;
                default:
                    throw new NotImplementedException($"Creating related {objectType} for an opportunity is not implemented");
            }
            vm.CreateView();
            vm.NotifyClose += (e) =>
            {
                // Refreshes related activity list
                ViewModelStack.Pop(false);
                // The related lists are reloaded only when the create screen reports a saved item.
                if (e)
                {
                    InitRelatedActivities();
                }
            };
            ViewModelStack.Push(vm);
        }

        #endregion

        protected override void CloseClicked(object param)
        {
            NotifyClose?.Invoke(_modified);
        }

        /// <summary>
        /// NeedsSync equal to 1 marks local changes not yet synced. ShowRoleEditor sets it after
        /// saving a role.
        /// </summary>
        public override bool IsSyncPending => _baseOpportunity.NeedsSync == 1;

        protected override void SetViewFields()
        {
            // The values give display order, so primary fields appear as Amount, then StageName,
            // then Probability, and only those with a value are shown.
            var primaryFields = new Dictionary<string, int> { { "Amount", 0 }, { "StageName", 1 }, { "Probability", 2 } };
            PrimaryFields = new CollectionViewSource
            {
                Source = AllField
                        .Where(x => x.Name != null && primaryFields.ContainsKey(x.Name) && x.FieldValue != null)
                        .OrderBy(x => primaryFields[x.Name])
            }.View;

            FieldsDetail = new CollectionViewSource { Source = AllField }.View;
            // The detail list excludes object-reference fields, the three primary fields and empty
            // values, so no field appears in both lists.
            FieldsDetail.Filter = item =>
            {
                var x = item as Field;
                if (x != null)
                {
                    if (x.FieldType == EnumFieldType.SalesforceObject)
                    {
                        return false;
                    }

                    if (x.Name != null && primaryFields.ContainsKey(x.Name))
                    {
                        return false;
                    }

                    return x.FieldValue != null;
                }
                return false;
            };
        }

        /// <summary>
        /// Reloads when the event names this opportunity or any id in ReferenceIds. If the event
        /// carries a NewId for the opportunity, the reload fetches under that id.
        /// </summary>
        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            var id = _baseOpportunity.Id;
            bool shouldReload = false;
            if (modifiedEvent.TryGetItem(_baseOpportunity.Id, out DataModifiedEvent.ModifiedItem item))
            {
                if (!string.IsNullOrEmpty(item.NewId))
                {
                    id = item.NewId;
                }
                shouldReload = true;
            }
            if (!shouldReload)
            {
                shouldReload = ReferenceIds.Any(x => modifiedEvent.TryGetItem(x, out _));
            }
            
            // Refresh the detail
            if (shouldReload)
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // Fetching happens off the UI thread. The field provider is swapped before
                    // CreateView runs, so the rebuilt fields read the new values.
                    _baseOpportunity = await _repo.Get(id);
                    // re init field value provider to refresh values in the detail
                    fieldValueProvider = new OpportunityModel(_baseOpportunity, ServiceInterface);
                    Application.Current.Dispatcher?.InvokeAsync(() =>
                    {
                        CreateView();
                        InitHeaders();
                    });

                    Application.Current.Dispatcher?.InvokeAsync(InitCrmLink);
                });
            }
        }

        /// <summary>
        /// Opens the role editor for a new role (item null) or an existing one. On a saved close it
        /// merges the result, saves the opportunity and rebuilds the view.
        /// </summary>
        private void ShowRoleEditor(ContactRoleVm item, bool isNew)
        {
            // stop observing
            Observe(false);
            // Null when no role is marked primary. The editor receives it together with the role
            // being edited.
            var primaryContactId = Roles.Any() ? Roles.FirstOrDefault(i => i.IsPrimary)?.ContactId : null;
            OpportunityRoleCreateVm vm = null;
            if (isNew)
            {
                vm = new OpportunityRoleCreateVm(DivisionContext, new OpportunityRoleLite { Division = DivisionContext }, null, primaryContactId, true, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
            }
            else
            {
                // The existing role is copied into a new object, so the shown roles are left as
                // they are if the editor is cancelled.
                vm = new OpportunityRoleCreateVm(item.Division, new OpportunityRoleLite { Id = item.Id, Division = item.Division, ContactId = item.ContactId, IsPrimary = item.IsPrimary, Role = item.Role, IsDeleted = false }, item.Name, primaryContactId, false, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
            }

            vm.CreateView();
            vm.NotifyClose += async e =>
            {
                if (e)
                {
                    _modified = true;
                    var obj = vm.Base;
                    // Stores the chosen name under the contact's reference key, so the
                    // display-name lookup in InitHeaders succeeds for a newly added contact.
                    _baseOpportunity.AppData["References"]["Contact::" + obj.ContactId] = new JObject {["displayName"] = vm.Name};
                    _baseOpportunity.Roles = SanitizeRoles(obj);
                    await _repo.Update(_baseOpportunity);
                    _baseOpportunity.NeedsSync = 1;
                    Application.Current.Dispatcher?.InvokeAsync(() =>
                    {
                        CreateView();
                        InitHeaders();
                    });
                }

                // The editor is popped and observing resumes whether the edit was saved or
                // cancelled.
                ViewModelStack.Pop(false);
                Observe(true);
            };

            ViewModelStack.Push(vm);
        }


        /// <summary>
        /// Should perform a check to update the _baseOpportunity roles
        /// </summary>
        /// <param name="obj"></param>
        private OpportunityRoleLite[] SanitizeRoles(OpportunityRoleLite obj)
        {
            if (_baseOpportunity.Roles == null || !_baseOpportunity.Roles.Any())
            {
                // With no existing roles, the edited role is returned unchanged as the only role.
                return new[] { obj };
            }
            List<OpportunityRoleLite> res = _baseOpportunity.Roles.ToList();

            if (obj.IsDeleted)
            {
                // Deletion needs a role with the same Id. First throws InvalidOperationException
                // if there is none.
                res.Remove(res.First(x => x.Id == obj.Id));
            }
            else
            {
                if (obj.IsPrimary)
                {
                    // Only one contact stays primary. For example, with A primary and obj marking
                    // B primary, A becomes false and B becomes true.
                    foreach (var i in res)
                    {
                        i.IsPrimary = i.ContactId == obj.ContactId ;
                    }
                }
                else
                {
                    // A non-primary edit clears the primary flag on every role for that contact.
                    foreach (var i in res.Where(i => i.ContactId == obj.ContactId))
                    {
                        i.IsPrimary = obj.IsPrimary;
                    }
                }

                var role = res.FirstOrDefault(x => x.Id == obj.Id);
                // A missing Id or an unknown Id is treated as a new role and gets a fresh GUID.
                if (obj.Id == null || role == null)
                {
                    // create new
                    obj.Id = Guid.NewGuid().ToString();
                    res.Add(obj);
                }

                else
                {
                    // update existing
                    role.ContactId = obj.ContactId;
                    role.IsPrimary = obj.IsPrimary;
                    role.Role = obj.Role;
                    role.Division = obj.Division;
                }
            }

            return res.ToArray();
        }


        /// <summary>
        /// Detaches commands and empties every collection and section so bound views and handlers
        /// release this view-model. Tasks and Activities are assumed to be non-null here.
        /// </summary>
        public override void Unlink()
        {
            base.Unlink();
            foreach (var item in Roles)
            {
                item.CmdEdit = null;
                item.CmdOpen = null;
            }

            Roles.Clear();
            Roles = null;
            CmdAddRole = null;
            CmdShowAllRoles = null;
            Tasks.CmdShowAll = null;
            Activities.CmdShowAll = null;
            Tasks.RelatedItems.Clear();
            Tasks.Unlink();
            Tasks = null;
            Activities.RelatedItems.Clear();
            Activities.Unlink();
            Activities = null;
            PrimaryFields = null;
            _primaryFields = null;
            RelatedContacts.Clear();
            Header = null;
        }

        #region Classes

        /// <summary>
        /// Plain holder of header text. Owner already includes the localized owner suffix, and
        /// Status already includes the formatted close date.
        /// </summary>
        public class HeaderInfo
        {
            public string Name { get; set; }

            public string Account { get; set; }

            public string Owner { get; set; }

            public string Status { get; set; }

            public decimal? Amount { get; set; }
        }

        /// <summary>
        /// Wraps one opportunity role with a display name. Role, primary flag and ids are read live
        /// from the wrapped role object.
        /// </summary>
        public class ContactRoleVm : VmBase
        {
            private ICommand _cmdOpen;
            private ICommand _cmdEdit;

            public ContactRoleVm(OpportunityRoleLite baseObject, string name)
            {
                BaseObject = baseObject;
                Name = name;
                // Uses the first letter of at most the first two words, in upper case. For
                // example, "mary ann smith" gives "MA", and a blank name gives an empty string.
                Initials = string.Join("", name.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n[0].ToString().ToUpperInvariant()).Take(2));
            }

            private OpportunityRoleLite BaseObject { get; }

            public string Name { get; }

            public string Initials { get; }

            public bool IsPrimary => BaseObject.IsPrimary;

            public string Role => BaseObject.Role;

            public string ContactId => BaseObject.ContactId;
            public string Id => BaseObject.Id;
            public string Division => BaseObject.Division;

            public ICommand CmdOpen
            {
                get => _cmdOpen;
                set
                {
                    _cmdOpen = value;
                    OnPropertyChanged("CmdOpen");
                }
            }

            public ICommand CmdEdit
            {
                get => _cmdEdit;
                set
                {
                    _cmdEdit = value;
                    OnPropertyChanged("CmdEdit");
                }
            }
        }

        #endregion
    }
}
