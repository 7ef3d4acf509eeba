/*
 * Shows one contact, company or lead model in a detail screen. The constructor sets edit
 * permission and stamps a visit time. It then creates empty related-item panels for tasks,
 * activities, contacts, master-account opportunities and, for non-leads, opportunities.
 * CreateFields, the base-class hook overridden here, splits the layout fields into a Details
 * section and a Get in Touch block of phones, emails and addresses, and starts async loads that
 * fill the panels. Row clicks, the add-opportunity row and the edit button each build a child view
 * model, push it onto the shared view model stack and pop it on NotifyClose. DataModified either
 * reloads the whole model or refreshes only the panels whose data types changed.
 */
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.Model;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel.Edit;
using ViewModel.Models.MetaData;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;
using ViewModel.Models.Contact;
using ViewModel.Models.ActivityItems;
using Context = Shared.Salesflow.Context;
using Lead = Shared.Models.Model.Lead;

namespace ViewModel.Detail
{
    /// <summary>
    /// Subclasses supply InitHeaders. CreateFields calls it as its very last step, after AllField
    /// and GetInTouch have their final values, so header code can read the finished field lists.
    /// </summary>
    public abstract class AbstractContactDetailsVm : DetailVm, INavigationActionsProvider
    {
        /// <summary>
        /// The single model every read goes through. This class also writes to it: IsFavorite in
        /// OnFavChanged, the visit time in UpdateVisitedAtNow, and a full reload in DataModified.
        /// </summary>
        protected readonly IContactModel iContact;
        /// <summary>
        /// Built once with the constructor's previous context and used only by CreateNewObjectAsync
        /// to make Log, Task, Event, Note and Opportunity create screens.
        /// </summary>
        private readonly ViewModelMaker _viewModelMaker;

        /// <summary>
        /// Taken once in the constructor. OnFavChanged and CreateAccountRelatedContactFieldsAsync
        /// ask the repository factory again instead of using this field.
        /// </summary>
        protected readonly ContactRepository contactRepository;
        private AbstractContactHeader _header;

        public AbstractContactHeader Header
        { 
            get { return _header; }
            // Every assignment rewires the new header's FavChangedCmd so its favourite toggle
            // reaches OnFavChanged. The value therefore must not be null.
            set
            {
                _header = value;
                _header.FavChangedCmd = new RelayCommand(OnFavChanged);
                OnPropertyChanged("Header");
            }
        }

        private Field _getInTouch;

        /// <summary>
        /// Stays null when the contact has no phone, email or address to show. CreateFields resets
        /// it to null first so a rebuild never keeps a stale block.
        /// </summary>
        public Field GetInTouch 
        {
            get { return _getInTouch; }
            protected set
            {
                _getInTouch = value;
                OnPropertyChanged("GetInTouch");
            }
        }

        /// <summary>
        /// Delegated to the model. After a reload, DataModified raises a change for this name so
        /// bindings read the new state.
        /// </summary>
        public override bool IsSyncPending
        {
            get { return iContact.IsSyncPending; }
        }

        private bool _showOriginalContactList;

        public bool ShowOriginalContactList
        {
            get
            {
                return _showOriginalContactList;
            }
            // Raises PropertyChanged only on a real change, so repeated resets to false in
            // CreateFields do not notify bindings.
            set
            {
                if(_showOriginalContactList != value)
                {
                    _showOriginalContactList = value;
                    OnPropertyChanged("ShowOriginalContactList");
                }
            }
        }

        /// <summary>
        /// Each panel is created once in the constructor and reused. The CreateXFieldsAsync and
        /// Load methods clear and refill its RelatedItems on every refresh.
        /// </summary>
        public RelatedItemViewVm RelatedTasksVm { get; private set; }
        public RelatedItemViewVm RecentActivitiesVm { get; private set; }
        public RelatedItemViewVm RelatedContactsVm { get; private set; }
        /// <summary>
        /// Stays null for leads, because the constructor skips CreateRelatedOpportunityVm when
        /// IsLead() is true.
        /// </summary>
        public RelatedItemViewVm RelatedOpportunitiesVm { get; private set; }
        public RelatedItemViewVm MasterRelatedOpportunitiesVm { get; private set; }

        /// <summary>
        /// Maps a division picklist value to its display label for the master-opportunity rows. It
        /// is empty when metadata has no Division__s field, and null when that field has no
        /// picklist values.
        /// </summary>
        private Dictionary<string, string> _divisionLabels;
        private ICommand _cmdShowAll;

        protected abstract void InitHeaders();

        /// <summary>
        /// One command instance is shared by every panel. Each RelatedItemViewVm receives it at
        /// construction, so it must be assigned before the panels are created.
        /// </summary>
        public ICommand CmdShowAll
        {
            get { return _cmdShowAll; }
            set
            {
                if (Equals(value, _cmdShowAll)) return;
                _cmdShowAll = value;
                OnPropertyChanged("CmdShowAll");
            }
        }

        /// <summary>
        /// A new context is built on every read and chained to PreviousSalesflowContext. Child view
        /// models opened from here therefore record this detail view, in DetailView mode for this
        /// contact, as where they came from.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext
        {
            get { return new SalesflowContext(PreviousSalesflowContext, Context.Mode.DetailView,new Context.ModelObject(iContact), null); }
        }

        /// <summary>
        /// Order matters here. iContact and contactRepository must be set before SetEditEnable and
        /// UpdateVisitedAtNow use them, and CmdShowAll must exist before the panel factories run.
        /// </summary>
        protected AbstractContactDetailsVm(IContactModel iContact, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions)
            :base(iContact, viewModelStack, previousContext, serviceInteractions)
        {
            _viewModelMaker = new ViewModelMaker(serviceInteractions, viewModelStack, previousContext);
            this.iContact = iContact;
            contactRepository = serviceInteractions.RepoFactory.GetContactRepository();
            // Leaves the base class's IsEditEnabled untouched unless the record is a contact or
            // company with a source id.
            SetEditEnable();

            // Observation starts here. OnFavChanged switches it off and on again around its
            // favourite write.
            Observe(true);

            // Stamps the moment the screen opens. Closing this screen or any child it pushes
            // stamps the time again.
            UpdateVisitedAtNow();

            // The parameter is expected to be the panel itself. Anything else is ignored. For a
            // panel, a list of all its items titled with its CapsHeader is pushed.
            CmdShowAll = new RelayCommand((f) =>
            {
                var relatedItem = f as RelatedItemViewVm;

                if (relatedItem != null)
                {
                    RelatedListVm relatedListVm = new RelatedListVm(relatedItem.RelatedItems, relatedItem.CapsHeader);
                    ViewModelStack.Push(relatedListVm);
                }
            });

            CreateAccountRelatedContactVm();
            CreateRelatedActivityVm();

            // Leads get no opportunity panel. CreateFields and DataModified only touch that panel
            // for companies or contacts.
            if (!iContact.IsLead())
            {
                CreateRelatedOpportunityVm();
            }
            // Runs for every contact type, so MasterRelatedOpportunitiesVm and _divisionLabels are
            // always set before LoadMasterAccountOpportunities can be reached.
            CreateMasterAccountOpportunities();
        }

        /// <summary>
        /// A missing source id, or a lead, keeps whatever IsEditEnabled the base class set.
        /// </summary>
        private void SetEditEnable()
        {
            if (iContact.IsContact() || iContact.IsCompany())
            {
                int? sourceId = iContact.GetSourceId();

                if (sourceId != null)
                {
                    Source source = ServiceInterface.SourcesProvider.GetSourceById((int)sourceId);
                    IsEditEnabled = CanEditRecordFromSource(source);
                }
            }
        }

        /// <summary>
        /// Allows editing when a source exists and is either not a device source or is the current
        /// device. A null source gives false. A device source from another machine also gives
        /// false. A non-device source gives true.
        /// </summary>
        protected bool CanEditRecordFromSource(Source source)
        {
            return source != null && (!source.IsDevice() || ServiceInterface.DeviceInfoProvider.IsCurrentDevice(source));
        }

        private string GetLocalizedStr(string key)
        {
            object local = Application.Current.Resources[key];
            // Returns null when the key is not in the application resources, so callers must
            // supply their own fallback text.
            return local?.ToString();
        }

        /// <summary>
        /// Collects prefilled values for the new record, then builds its create screen. Division__s
        /// is added only when DivisionContext is non-empty, so a new record made outside a division
        /// view carries no division.
        /// </summary>
        private async void CreateNewObjectAsync(string objectType)
        {
            List<KeyValuePair<string, object>> contextValues = new List<KeyValuePair<string, object>>();

            if (!string.IsNullOrEmpty(DivisionContext))
            {
                contextValues.Add(new KeyValuePair<string, object>("Division__s", DivisionContext));
            }

            CreateObjectVm createObjectVm;

            // Only the five listed type names are handled. Any other name throws
            // ArgumentOutOfRangeException before anything is pushed.
            switch (objectType)
            {
                case "Log":
                case "Task":
                case "Event":
                    {
                        // Activities link to an Account through the WHATID field and to every
                        // other type through the WHOID field. For example, a company whose
                        // MetaDataTypeName is "Account" yields WHATID.
                        string type = iContact.MetaDataTypeName != "Account"
                            ? SharedConstants.FIELD_DATA_WHOID_VELRIRIX
                            : SharedConstants.FIELD_DATA_WHATID_VELRIRIX;

                        contextValues.Add(new KeyValuePair<string, object>(type, iContact.AsReferenceObject()));

                        createObjectVm = await _viewModelMaker.CreateActivityObjectVm(objectType, contextValues);
                        break;
                    }

                case "Note":
                    {
                        // Notes link through the parent id field, whatever the contact type.
                        contextValues.Add(new KeyValuePair<string, object>(SharedConstants.FIELD_PARENTID_VELRIRIX, iContact.AsReferenceObject()));
                        createObjectVm = await _viewModelMaker.CreateActivityObjectVm(objectType, contextValues);
                        break;
                    }

                case "Opportunity":
                    {
                        // A company prefills the new opportunity's account as a JObject reference
                        // with identifier set to its record id and type "Account". A person
                        // contact is passed as the abstract contact. Every other type passes null.
                        bool isCompany = iContact.IsCompany();
                        bool isContact = iContact.IsContact();
                        var contactRecordId = iContact.GetRecordId();
                        if (isCompany)
                        {
                            //Contact is assigned to a Company account
                            contextValues.Add(new KeyValuePair<string, object>(SharedConstants.FIELD_ACCOUNTID_VELRIRIX, new JObject
                            {
                                ["identifier"] = contactRecordId,
                                ["type"] = "Account"
                            }));
                        }

                        createObjectVm = await _viewModelMaker.CreateOpportunityObjectVm(objectType, contextValues, isContact ? iContact.GetAbstractContact() : null);
                        break;
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The view is built before the close handler and the push, so the stack never shows an
            // unbuilt screen.
            createObjectVm.CreateView(null);

            // On close, the visit time is refreshed before the child is popped, using the argument
            // the child supplies.
            createObjectVm.NotifyClose += (b) =>
            {
                UpdateVisitedAtNow();
                ViewModelStack.Pop(b);
            };

            ViewModelStack.Push(createObjectVm);
        }

        /// <summary>
        /// Parameters that are not bool are ignored. Observation is off while the in-memory flag
        /// changes and is switched back on only after the repository write completes.
        /// </summary>
        protected async void OnFavChanged(object param)
        {
            if (param is bool)
            {
                bool isFav = (bool)param;

                Observe(false);
                iContact.IsFavorite = isFav;
               await ServiceInterface.RepoFactory.GetContactRepository().UpdateFavorite<IContact>(iContact.GetAbstractContact(), isFav);
                Observe(true);
            }
        }

        /// <summary>
        /// Rebuilds every field and panel from the current model, so it can be called again after a
        /// reload.
        /// </summary>
        protected override void CreateFields()
        {
            GetInTouch = null;
            ShowOriginalContactList = false;

            // This and the panel loads below are not awaited. They fill their panels whenever
            // their data arrives, while the field layout below is built synchronously.
            CreateRelatedActivityFieldsAsync();

            if (iContact.IsCompany())
            {
                CreateAccountRelatedContactFieldsAsync(iContact.GetRecordId());
                LoadMasterAccountOpportunities();
            }

            if (iContact.IsCompany() || iContact.IsContact())
            {
                CreateRelatedOpportunityFieldsAsync();
            }

            // Layout fields are narrowed to the current division before any grouping, so Get in
            // Touch only takes fields that survive that filter.
            var allFieldsList = GetLayoutFields();
            allFieldsList = FilterDivisionFields(allFieldsList);

            // Inserted at index 0 now, then pushed to index 1 when the final field is inserted at
            // index 0 below.
            allFieldsList.Insert(0, new Field(EnumFieldType.Section, "Section")
            {
                TabOrder = 0,
                SectionOrder = 0,
                SectionHeading = Application.Current.Resources["StrDetails"]?.ToString() ?? "Details",
                FieldValue = Application.Current.Resources["StrDetails"]?.ToString() ?? "Details"
            });

            // Built unconditionally but published only when at least one phone, email or address
            // group exists.
            var getInTouch = new Field(EnumFieldType.SectionView, "TYPE_SECTION_VIEW")
            {
                TabOrder = 0,
                SectionOrder = 0,
                SectionHeading = Application.Current.Resources["StrGetInTouch"]?.ToString() ?? "Get in Touch"
            };

            var getInTouchFields = new List<Field>();

            // FilterPhoneFields takes matched keyed fields out of the list. RemovePhoneFields then
            // drops every remaining Phone and PhoneGroup field, so no number appears both in Get
            // in Touch and in Details.
            var phoneFieldList = FilterPhoneFields(allFieldsList);
            if (phoneFieldList.Count > 0)
            {
                // Only the first field of each group gets the icon, so a group shows one icon
                // beside its first row.
                phoneFieldList[0].FieldIcon = Application.Current.Resources["IconPhone"];
                Field fieldGroup = new Field(EnumFieldType.FieldGroup, "FieldGroup") { FieldValue = phoneFieldList };
                getInTouchFields.Add(fieldGroup);
            }
            RemovePhoneFields(allFieldsList);

            var emailFieldList = FilterEmailFields(allFieldsList);
            if (emailFieldList.Count > 0)
            {
                emailFieldList[0].FieldIcon = Application.Current.Resources["IconEmail"];
                Field fieldGroup = new Field(EnumFieldType.FieldGroup, "FieldGroup") { FieldValue = emailFieldList };
                getInTouchFields.Add(fieldGroup);
            }
            RemoveEmailFields(allFieldsList);

            var addressFieldList = FilterAddressFields(allFieldsList);
            if (addressFieldList.Count > 0)
            {
                // Companies and people use different address icons. Otherwise this group follows
                // the same filter-then-remove pattern as phones and emails.
                addressFieldList[0].FieldIcon = iContact.IsCompany() ? 
                    Application.Current.Resources["IconCompanyAddress"] : 
                    Application.Current.Resources["IconContactAddress"];
                Field fieldGroup = new Field(EnumFieldType.FieldGroup, "FieldGroup") { FieldValue = addressFieldList };
                getInTouchFields.Add(fieldGroup);
            }
            // Removes only layout fields whose names the model lists as address fields. Unlike
            // phones and emails, removal here is by name, not by field type.
            RemoveAddressFields(allFieldsList);

            if (getInTouchFields.Count > 0)
            {
                getInTouch.FieldValue = getInTouchFields;
                GetInTouch = getInTouch;
            }

            // Final order is this base-class field, then the Details section, then the remaining
            // layout fields.
            allFieldsList.Insert(0, salesforceField);
            // A new collection replaces AllField instead of being mutated, so bindings see one
            // change for the whole rebuild.
            AllField = new System.Collections.ObjectModel.ObservableCollection<Field>(allFieldsList);

            InitHeaders();
        }

        /// <summary>
        /// A keyed phone has a key, no label and a number. A labelled phone is the reverse. A phone
        /// with both a key and a label, or neither, or no number, matches neither test and is
        /// skipped.
        /// </summary>
        private static bool IsSalesforcePhoneField(Phone phone)
        {
            return (phone.GetKey() != null && phone.GetLabel() == null && phone.GetPhoneNormNumber() != null);
        }

        private static bool IsNonSalesforcePhoneField(Phone phone)
        {
            return (phone.GetKey() == null && phone.GetLabel() != null && phone.GetPhoneNormNumber() != null);
        }

        /// <summary>
        /// Walks the model's unique phones, skipping any without a phone contact id. A keyed phone
        /// reuses the layout Phone field whose Name equals its key: that field is removed from
        /// fieldList, retyped to ContactPhone, and its value replaced with the normalized number. A
        /// labelled phone gets a new ContactPhone field. For example, a phone with key
        /// "MobilePhone" and no label picks up the Phone field named "MobilePhone"; with no such
        /// field it produces nothing.
        /// </summary>
        protected List<Field> FilterPhoneFields(List<Field> fieldList)
        {
            List<Field> filteredFields = new List<Field>();

            foreach (Phone phone in iContact.GetUniquePhones())
            {
                if (phone.GetPhoneContactId() != null)
                {
                    Field field = null;

                    if (IsSalesforcePhoneField(phone))
                    {
                        field = fieldList.FirstOrDefault((p) =>
                            p.FieldType == EnumFieldType.Phone &&
                            p.Name.Equals(phone.GetKey()));

                        if (field != null)
                        {
                            fieldList.Remove(field);
                            field.FieldType = EnumFieldType.ContactPhone;
                            field.StrFieldType = "contactPhone";

                            if (string.IsNullOrEmpty(field.LabelText))
                            {
                                field.LabelText = phone.GetLabel();
                            }
                        }
                       
                    }
                    else if (IsNonSalesforcePhoneField(phone))
                    {
                        field = new Field(EnumFieldType.ContactPhone, "contactPhone")
                        {
                            LabelText = phone.GetLabel(),
                        };
                    }

                    if (field != null)
                    {
                        // The displayed value is always the normalized number, never the layout
                        // field's original value.
                        field.FieldValue = phone.GetPhoneNormNumber();
                        filteredFields.Add(field);
                    }
                }
            }
            return filteredFields;
        }

        /// <summary>
        /// Same key-versus-label split as the phone tests: exactly one of key and label must be
        /// present, plus a normalized email.
        /// </summary>
        private static bool IsSalesforceEmailField(Email email)
        {
            return (email.GetKey() != null && email.GetLabel() == null && email.GetNormalizedEmail() != null);
        }

        private static bool IsNonSalesforceEmailField(Email email)
        {
            return (email.GetKey() == null && email.GetLabel() != null && email.GetNormalizedEmail() != null);
        }

        /// <summary>
        /// Mirrors FilterPhoneFields for emails. The difference is that a reused field with an
        /// empty LabelText takes its own FieldLabelText, not a label from the email.
        /// </summary>
        protected List<Field> FilterEmailFields(List<Field> fieldList)
        {
            List<Field> filteredFields = new List<Field>();

            foreach (var email in iContact.GetUniqueEmails())
            {
                if (email.GetEmailContactId() != null)
                {
                    Field field = null;

                    if (IsSalesforceEmailField(email))
                    {
                        field = fieldList.FirstOrDefault((p) =>
                            p.FieldType == EnumFieldType.Email &&
                            p.Name.Equals(email.GetKey()));

                        if (field != null)
                        {
                            fieldList.Remove(field);
                            field.FieldType = EnumFieldType.ContactEmail;
                            field.StrFieldType = "contactEmail";

                            if (string.IsNullOrEmpty(field.LabelText))
                            {
                                field.LabelText = field.FieldLabelText;
                            }
                        }                        
                    }
                    else if (IsNonSalesforceEmailField(email))
                    {
                        field = new Field(EnumFieldType.ContactEmail,"contactEmail")
                        {
                            LabelText = email.GetLabel(),
                        };
                    }

                    if (field != null)
                    {
                        field.FieldValue = email.GetNormalizedEmail();
                        filteredFields.Add(field);
                    }
                }
            }
            return filteredFields;
        }

        /// <summary>
        /// Strips every "Address" occurrence from the key. For example, "BillingAddress" gives
        /// "Billing" and a null key gives an empty label.
        /// </summary>
        private static string GetAddressLabel(string addressKey)
        {
            return addressKey?.Replace("Address", string.Empty) ?? string.Empty;
        }

        /// <summary>
        /// Always creates new fields from the model's unique addresses, one per address that has a
        /// contact id. The layout list is only read here; RemoveAddressFields does the removal.
        /// </summary>
        protected List<Field> FilterAddressFields(List<Field> fieldList)
        {
            List<Field> filteredFields = new List<Field>();

            foreach (Address address in iContact.GetUniqueAddresses())
            {
                if (address.GetAddressContactID() != null)
                {
                    Field field = new Field(EnumFieldType.ContactAddress, "ContactAddress")
                    {
                        FieldValue = address.GetMultilineAddress(),
                        LabelText = GetAddressLabel(address.GetKey())
                    };
                    filteredFields.Add(field);
                }
            }
            return filteredFields;
        }

        private void RemovePhoneFields(List<Field> fieldList)
        {
            fieldList.RemoveAll(f => f.FieldType == EnumFieldType.PhoneGroup || f.FieldType == EnumFieldType.Phone);
        }

        private void RemoveEmailFields(List<Field> fieldList)
        {
            fieldList.RemoveAll(f => f.FieldType == EnumFieldType.EmailGroup || f.FieldType == EnumFieldType.Email);
        }

        private void RemoveAddressFields(List<Field> fieldList)
        {
            foreach (string fieldName in iContact.GetAddressFieldsName())
            {
                // Blank names are skipped. Only the first field with each name is removed, so a
                // duplicate name in the layout would stay in Details.
                Field field = fieldList.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.Name) && p.Name.Equals(fieldName));

                if (field != null)
                {
                    fieldList.Remove(field);
                }
            }
        }

        protected void CreateRelatedActivityVm()
        {
            var titleStr = Application.Current.Resources["StrTasks"]?.ToString() ?? "Tasks";
            var capTitleStr = Application.Current.Resources["StrViewAllTasks"]?.ToString() ?? "View all tasks";

            // The second argument is the maximum visible count, so each activity panel shows two
            // rows before View all.
            RelatedTasksVm = new RelatedItemViewVm(titleStr, 2, CmdShowAll, capTitleStr);

            titleStr = Application.Current.Resources["StrRecentActivity"]?.ToString() ?? "Related Activities";
            capTitleStr = Application.Current.Resources["StrViewAllRecentActivity"]?.ToString() ?? "View all related activity";

            RecentActivitiesVm = new RelatedItemViewVm(titleStr, 2, CmdShowAll, capTitleStr);
        }

        /// <summary>
        /// Both panels are cleared before the await, so they appear empty while loading. Rows are
        /// first built into temporary lists and added only after every item is converted. Notes,
        /// logs and events go to recent activities and tasks go to the tasks panel. Activity types
        /// not tested below are dropped.
        /// </summary>
        protected async void CreateRelatedActivityFieldsAsync()
        {
            RelatedTasksVm.RelatedItems.Clear();
            RecentActivitiesVm.RelatedItems.Clear();
            var relatedActivityItems = await iContact.GetRelatedActivity();

            var tempActivities = new List<RelatedActivityItemVm>();
            var tempTasks = new List<RelatedTaskItemVm>();
            var activityItemRepository = ServiceInterface.RepoFactory.GetActivityItemRepository();

            foreach (VelririxActivityItem activity in relatedActivityItems)
            {
                if (activity is VelririxNote velririxNote)
                {
                    Note note = new Note(velririxNote, activityItemRepository);
                    RelatedActivityItemVm relatedActivityItemVm = new RelatedActivityItemVm
                    {
                        Title = note.Title,
                        SubTitle = GetFriendlyDateString(velririxNote.GetTimestamp()),
                        IconKey = "IconContactNote",
                        ActivityItem = note
                    };

                    relatedActivityItemVm.OnShowDetail += ShowActivityDetail;
                    tempActivities.Add(relatedActivityItemVm);
                    continue;
                }

                if (activity is VelririxTask velririxTask)
                {
                    var task = new ViewModel.Models.ActivityItems.Task(velririxTask, ServiceInterface.RepoFactory);
                    // Change tracking starts on the raw task right after it is wrapped, before the
                    // check-box handler below can change it.
                    velririxTask.BeginChangeTracking();

                    var relatedTaskItemVm = new RelatedTaskItemVm
                    {
                        Title = task.Title,
                        SubTitle = GetFriendlyDateString(velririxTask.GetTimestamp()),
                        IsTaskComplete = task.IsTaskComplete,
                        ActivityItem = task
                    };

                    relatedTaskItemVm.OnShowDetail += ShowActivityDetail;
                    // Copies the row's check-box state back into the task model, so ticking a task
                    // in the panel updates the task itself.
                    relatedTaskItemVm.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == "IsTaskComplete")
                        {
                            if (s is RelatedTaskItemVm)
                            {
                                RelatedTaskItemVm activityItem = s as RelatedTaskItemVm;
                                var changedTask = activityItem?.ActivityItem as ViewModel.Models.ActivityItems.Task;

                                if (changedTask != null)
                                {
                                    changedTask.IsTaskComplete = activityItem.IsTaskComplete;
                                }
                            }
                        }
                    };

                    tempTasks.Add(relatedTaskItemVm);
                    continue;
                }

                if (activity is VelririxLog velririxLog)
                {
                    Log log = new Log(velririxLog, activityItemRepository);
                    RelatedActivityItemVm relatedActivityItemVm = new RelatedActivityItemVm
                    {
                        Title = log.Title,
                        SubTitle = GetFriendlyDateString(velririxLog.GetTimestamp()),
                        IconKey = "IconContactLog",
                        ActivityItem = log
                    };

                    relatedActivityItemVm.OnShowDetail += ShowActivityDetail;
                    tempActivities.Add(relatedActivityItemVm);
                    continue;
                }

                if (activity is VelririxOriginalEvent velririxEvent)
                {
                    Event rEvent = new Event(velririxEvent, activityItemRepository);
                    RelatedActivityItemVm relatedActivityItemVm = new RelatedActivityItemVm
                    {
                        Title = rEvent.Subject,
                        SubTitle = GetFriendlyDateString(rEvent.StartDateTime.ToUniversalTime()),
                        IconKey = "IconContactEvent",
                        ActivityItem = rEvent
                    };

                    relatedActivityItemVm.OnShowDetail += ShowActivityDetail;
                    tempActivities.Add(relatedActivityItemVm);
                }
            }

            foreach (RelatedActivityItemVm activityItem in tempActivities)
            {
                RecentActivitiesVm.RelatedItems.Add(activityItem);
            }

            foreach (RelatedTaskItemVm taskItem in tempTasks)
            {
                RelatedTasksVm.RelatedItems.Add(taskItem);
            }
        }

        /// <summary>
        /// Events open an EventDetailVm and all other activity items open an ActivityDetailVm, both
        /// chained to this view's context. A row without an activity item does nothing.
        /// </summary>
        private void ShowActivityDetail(RelatedActivityItemVm relatedActivityItemVm)
        {
            IActivityItem activity = relatedActivityItemVm.ActivityItem;

            if (activity != null)
            {
                ActivityDetailVm activityDetailVm = activity is Event
                    ? new EventDetailVm(activity, ViewModelStack, CurrentSalesflowContext, ServiceInterface, false)
                    : new ActivityDetailVm(activity, ViewModelStack, CurrentSalesflowContext, ServiceInterface);

                activityDetailVm.CreateView(null);

                activityDetailVm.NotifyClose += (b) =>
                {
                    UpdateVisitedAtNow();
                    ViewModelStack.Pop(b);
                };

                ViewModelStack.Push(activityDetailVm);
            }
        }

        protected void CreateAccountRelatedContactVm()
        {
            var titleStr = Application.Current.Resources["StrContacts"]?.ToString() ?? "Contacts";
            var capTitleStr = Application.Current.Resources["Oppty_ViewAllContacts"]?.ToString() ?? "View all contacts";

            // Two contact rows are visible before View all.
            RelatedContactsVm = new RelatedItemViewVm(titleStr, 2, CmdShowAll, capTitleStr);
        }

        /// <summary>
        /// Only rows where IsPerson is true are kept, so a company's own record or other non-person
        /// entries never appear among its contacts.
        /// </summary>
        protected async void CreateAccountRelatedContactFieldsAsync(string accountId)
        {
            RelatedContactsVm.RelatedItems.Clear();
            var relatedContacts = await ServiceInterface.RepoFactory.GetContactRepository().GetAccountRelatedLiteContacts<IContactLite>(accountId);
         
            var tempContacts = new List<RelatedContactItemVm>();

            foreach (var contact in relatedContacts)
            {
                if (contact.IsPerson)
                {
                    var contactListItem = new ContactListItem(contact);

                    var relatedContactItemVm = new RelatedContactItemVm
                    {
                        RelatedContact = contactListItem,
                        OnShowDetail = ShowRelatedContactDetail
                    };

                    tempContacts.Add(relatedContactItemVm);
                }
            }

            foreach (RelatedContactItemVm contactItem in tempContacts)
            {
                RelatedContactsVm.RelatedItems.Add(contactItem);
            }
        }

        /// <summary>
        /// Uses the cached BaseContact when present. Otherwise a contact row is loaded by record id
        /// with addresses and fields, then cached on the row so a second click skips the load. A
        /// non-contact row without a cache, or a record that cannot be found, does nothing.
        /// </summary>
        private async void ShowRelatedContactDetail(RelatedContactItemVm relatedContactVm)
        {
            ContactListItem relatedContact = relatedContactVm.RelatedContact;

            if (relatedContact == null)
            {
                return;
            }

            var bc = relatedContact.BaseContact;

            if (bc != null)
            {
                NavigateToDetailView(bc.GetAbstractContact(), false);
                return;
            }

            if (relatedContact.IsContact())
            {
                var person = await contactRepository.GetByRecordId<Person>(relatedContact.RecordId, withAddresses: true, withFields: true);
                if (person is null)
                {
                    return;
                }

                var bContact = ContactsVm.ContactToIContactModel(person, contactRepository);

                relatedContact.BaseContact = bContact;
                NavigateToDetailView(bContact.GetAbstractContact(), false);
            }            
        }

        protected void CreateRelatedOpportunityVm()
        {
            var titleStr = Application.Current.Resources["SvcTxtOpportunities"]?.ToString() ?? "Opportunities";
            var capTitleStr = Application.Current.Resources["StrViewAllOpportunities"]?.ToString() ?? "View all opportunities";
            
            // Three rows are visible. Index 0 is always the add-opportunity row created below,
            // which CreateRelatedOpportunityFieldsAsync keeps across refreshes.
            RelatedOpportunitiesVm = new RelatedItemViewVm(titleStr, 3, CmdShowAll, capTitleStr);

            var singleClickField = new SingleClickViewField();
            singleClickField.FieldValue = Application.Current.Resources["StrAddRelatedOpportunity"]?.ToString() ?? "Add Related Opportunity";

            singleClickField.OnSingleClick += f =>
            {
                CreateNewObjectAsync("Opportunity");
            };

            var relateItemField = new RelatedItemFieldView();
            relateItemField.RelatedField = singleClickField;

            RelatedOpportunitiesVm.RelatedItems.Add(relateItemField);
        }

        /// <summary>
        /// With more than one item, all rows except index 0 (the add row) are dropped. With exactly
        /// one item nothing is cleared. Loaded opportunities are then appended after the add row.
        /// </summary>
        protected async void CreateRelatedOpportunityFieldsAsync()
        {
            if (RelatedOpportunitiesVm.RelatedItems.Count > 1)
            {
                var relatedItem = RelatedOpportunitiesVm.RelatedItems[0];
                RelatedOpportunitiesVm.RelatedItems.Clear();
                RelatedOpportunitiesVm.RelatedItems.Add(relatedItem);
            }

            var relatedOpptys = await iContact.GetRelatedOpportunity();
            var relatedOpptysRelatedItems = relatedOpptys.Select(e =>
                new RelatedOpportunityItemVm { BaseOpportunity = e, OnShowDetail = ShowOpportunityDetail }).ToList();

            foreach (var relatedOppty in relatedOpptysRelatedItems)
            {
                RelatedOpportunitiesVm.RelatedItems.Add(relatedOppty);
            }
        }

        protected void CreateMasterAccountOpportunities()
        {
            // This title has no fallback text, so the panel title is null when the resource key is
            // missing.
            string titleStr = Application.Current.Resources["Oppty_AcrossHoneywell"]?.ToString();
            string capTitleStr = Application.Current.Resources["StrViewAllOpportunities"]?.ToString() ?? "View All";
            MasterRelatedOpportunitiesVm = new RelatedItemViewVm(titleStr, maxVisibleItemCount: 5, CmdShowAll, capTitleStr);

            if (metadataObj.Fields.TryGetValue("Division__s", out var divField))
            {
                // Turns the Division__s picklist into a value-to-label map. If picklist values are
                // null, the map is null and lookups fall back to raw values.
                _divisionLabels = divField.PicklistValues?.ToDictionary(x => x.Value, x => x.Label);
            }
            else
            {
                _divisionLabels = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// A null result leaves the panel empty. Each row's Division is the picklist label when one
        /// exists, otherwise the raw value. For example, Division "D1" with label "North" shows
        /// "North", an unmapped "D9" shows "D9", and a null division stays null.
        /// </summary>
        protected async void LoadMasterAccountOpportunities()
        {
            MasterRelatedOpportunitiesVm.RelatedItems.Clear();

            IEnumerable<OpportunityLite> relatedOpptys = await iContact.GetMasterAccountRelatedOpportunities();
            if (relatedOpptys is null)
            {
                return;
            }
            foreach (OpportunityLite relatedOppty in relatedOpptys)
            {
                string label = null;
                if (relatedOppty.Division == null || _divisionLabels == null || !_divisionLabels.TryGetValue(relatedOppty.Division, out label))
                {
                    label = relatedOppty.Division;
                }
                var item = new MasterRelatedOpportunityItemVm
                {
                    BaseOpportunity = relatedOppty,
                    OnShowDetail = ShowOpportunityDetail,
                    Division = label
                };
                MasterRelatedOpportunitiesVm.RelatedItems.Add(item);
            }
        }

        /// <summary>
        /// Only RelatedOpportunityItemVm parameters are handled. The full opportunity is fetched on
        /// the thread pool by id, then the detail view model is created and pushed through the
        /// dispatcher on the UI thread.
        /// </summary>
        protected void ShowOpportunityDetail(object param)
        {
            RelatedOpportunityItemVm oppty = param as RelatedOpportunityItemVm;
            if (oppty != null)
            {
                Task.Run(async () =>
                {
                    OpportunityLite loadedOppty = await ServiceInterface.RepoProvider.Opportunities.Get(oppty.BaseOpportunity.Id);

                    Application.Current.Dispatcher?.InvokeAsync(delegate ()
                    {
                        OpportunityDetailVm opptyDetailVm = new OpportunityDetailVm(loadedOppty, ServiceInterface, ViewModelStack, CurrentSalesflowContext);
                        opptyDetailVm.CreateView(null);
                        opptyDetailVm.NotifyClose += e =>
                        {
                            UpdateVisitedAtNow();
                            ViewModelStack.Pop(e);
                        };
                        ViewModelStack.Push(opptyDetailVm);
                    });
                });
            }
        }
        protected override void EditClicked(object param)
        {
            Edit(iContact.GetAbstractContact());
        }

        /// <summary>
        /// Loads the record twice, through separate repository calls, as a lead, company or person.
        /// The first copy becomes the edit screen's initial model and the second its current model.
        /// A contact of none of those kinds leaves both null, and nothing opens.
        /// </summary>
        protected async Task Edit(IContact contact)
        {
            IContact loadedContact = null;
            IContact loadedInitialContact = null;

            await Task.Run(async () =>
            {

                if (contact.IsLead())
                {
                    loadedContact =
                        await contactRepository.GetByRecordId<Lead>(contact.GetRecordId(), withAddresses: true, withFields: true);
                    loadedInitialContact =
                        await contactRepository.GetByRecordId<Lead>(contact.GetRecordId(), withAddresses: true, withFields: true);
                }
                else if (contact.IsCompany())
                {
                    loadedContact =
                        await contactRepository.GetByRecordId<Company>(contact.GetRecordId(), withAddresses: true, withFields: true);
                    loadedInitialContact =
                        await contactRepository.GetByRecordId<Company>(contact.GetRecordId(), withAddresses: true, withFields: true);
                }
                else if (contact.IsPerson())
                {
                    loadedContact =
                        await contactRepository.GetByRecordId<Person>(contact.GetRecordId(), withAddresses: true, withFields: true);
                    loadedInitialContact =
                        await contactRepository.GetByRecordId<Person>(contact.GetRecordId(), withAddresses: true, withFields: true);
                }
            });

            if (loadedContact is null)
            {
                return;
            }

            var initalobjectModel = ContactsVm.ContactToIContactModel(loadedInitialContact,contactRepository);
            var currentObjectModel = ContactsVm.ContactToIContactModel(loadedContact, contactRepository);

            ContactEditVw contactEditVw = new ContactEditVw(initalobjectModel, currentObjectModel, ViewModelStack, CurrentSalesflowContext, ServiceInterface);
            contactEditVw.CreateView(null);

            // Unlike the other child screens, closing the editor only pops it and does not refresh
            // the visit time.
            contactEditVw.NotifyClose += (b) =>
            {
                ViewModelStack.Pop(b);
            };

            ViewModelStack.Push(contactEditVw);
        }

        /// <summary>
        /// If this record is in the event, its NewId, when set, becomes the id to reload from. A
        /// full reload also happens when any modified item's old or new id is one of
        /// ReferenceObjectIds. For example, an item whose Id equals this record and whose NewId is
        /// "X" leads to ReplaceAsync("X"). Without a match, only the panels whose types changed are
        /// refreshed.
        /// </summary>
        public override void DataModified(DataModifiedEvent modifiedEvent)
        {
            var id = iContact.GetRecordId();
            bool isModified = false;

            if (modifiedEvent.TryGetItem(id, out var modifiedItem))
            {
                if (!string.IsNullOrEmpty(modifiedItem.NewId))
                {
                    id = modifiedItem.NewId;
                }
                isModified = true;
            }

            if (isModified ||
                (modifiedEvent.ModifiedItems.Any(x => ReferenceObjectIds.Contains(x.Id) || ReferenceObjectIds.Contains(x.NewId))))
            {
                // The model reload runs on the thread pool. The view rebuild and InitCrmLink are
                // sent to the dispatcher afterwards so they run on the UI thread with the replaced
                // data.
                Task.Run(async () =>
                {
                    await iContact.ReplaceAsync(id);
                    Application.Current.Dispatcher?.InvokeAsync(delegate ()
                    {
                        CreateView(null);
                    });
                    OnPropertyChanged(nameof(IsSyncPending));
                    Application.Current.Dispatcher?.InvokeAsync(InitCrmLink);
                });
            }
            else
            {
                if (modifiedEvent.ContainsType("Opportunity"))
                {
                    // Both opportunity panels are refreshed on the UI thread. The master panel
                    // exists for every type, so calling LoadMasterAccountOpportunities for a
                    // contact is valid.
                    if (iContact.IsCompany() || iContact.IsContact())
                    {
                        Application.Current.Dispatcher?.InvokeAsync(delegate ()
                        {
                            CreateRelatedOpportunityFieldsAsync();
                            LoadMasterAccountOpportunities();
                        });
                    }
                }

                // Any of the four activity types triggers one refresh that rebuilds both the tasks
                // and the recent-activities panels together.
                if (modifiedEvent.ContainsType("Task") ||
                    modifiedEvent.ContainsType("Log") ||
                    modifiedEvent.ContainsType("Note") ||
                    modifiedEvent.ContainsType("Event"))
                {
                    Application.Current.Dispatcher?.InvokeAsync(CreateRelatedActivityFieldsAsync);
                }

                // Only companies show related contacts, so contact changes matter only for them.
                if (iContact.IsCompany() && modifiedEvent.ContainsType("Contact"))
                {
                    Application.Current.Dispatcher?.InvokeAsync(delegate ()
                    {
                        CreateAccountRelatedContactFieldsAsync(iContact.GetRecordId());
                    });
                }
            }
        }

        /// <summary>
        /// The visit time is stamped before the base close runs, so the stored time reflects when
        /// the screen was left.
        /// </summary>
        protected override void CloseClicked(object param)
        {
            UpdateVisitedAtNow();
            base.CloseClicked(param);
        }

        /// <summary>
        /// The in-memory visit time is set synchronously. The repository write runs in the
        /// background without being awaited and uses the same timestamp, so both agree.
        /// </summary>
        private void UpdateVisitedAtNow()
        {
            var visitedAt = DateTime.UtcNow;
            iContact.SetVisitedAt(visitedAt);
            _ = Task.Run(async () => await contactRepository.UpdateVisitedAt(iContact.GetAbstractContact(), visitedAt));
        }

    }
}
