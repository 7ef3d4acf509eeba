/*
 * A record editing form view model that builds its editor rows from object metadata, tracks edits
 * and validates them before saving or closing. The public constructors settle new-versus-edit
 * state and the CRM push flags. Init then chooses a division and record type, builds the rows from
 * the record type layout and applies layout defaults. It then loads the rows from the record and
 * subscribes to their shared ValueSink. Throttled value changes are written back into Amo, and
 * validation rules run in the background. The same instance answers formula field lookups through
 * Resolve and GetFieldValue, reading values from Amo, from Clone and from the runtime services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using FormulaEngine;
using FormulaEngine.Engine;
using Shared;
using Shared.Constants;
using Constants = Shared.Constants;
using Shared.DbConfig;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using ViewModel.Formula;
using ViewModel.Models.Interface;
using ViewModel.ReferencePicker;
using ViewModel.Validation;

namespace ViewModel.Edit
{
    public class CxForm : SalesflowAwareVm, IAccessorResolver, IEditor
    {
        /// <summary>
        /// Each command and dialog property raises OnPropertyChanged only when the new value
        /// differs, so bindings refresh once per real change.
        /// </summary>
        private ICommand _cmdDebug;
        private string _title;
        private ICollectionView _view;
        /// <summary>
        /// Subscription that writes throttled ValueSink changes into Amo; it is disposed and
        /// rebuilt on every Init so a rebuild never leaves two listeners on the sink.
        /// </summary>
        private IDisposable _fieldChangeListener;
        /// <summary>
        /// Subscription that reruns validation rules after edits settle; it is recycled with
        /// _fieldChangeListener on every Init.
        /// </summary>
        private IDisposable _vrCaller;
        private RecordType _recordType;
        private DiscardConfirmVm _discardConfirmation;
        /// <summary>
        /// Types for which no CRM toggle row is added. The set is per instance, and the
        /// constructors add the custom object type name to it when Amo is a CxCustomObject.
        /// </summary>
        protected readonly HashSet<string> CrmOnlyTypes = new HashSet<string>()
        {
            "Opportunity",
            "Lead",
        };
        private ICommand _cmdSave;
        private ICommand _cmdCancel;
        private SimpleConfirmVm _pageErrors;
        /// <summary>
        /// Rows currently marked with a rule error, kept so ClearValidationErrors can reset exactly
        /// those rows before the next validation pass.
        /// </summary>
        private readonly List<CxFormElementVm> _currentErrorFields;

        public CruxObject Amo { get; }

        /// <summary>
        /// Copy of Amo taken in the background by the first constructor, only when the record is
        /// already pushed to the CRM; GetFieldValue reads previous values from it and sees null
        /// until the copy completes.
        /// </summary>
        public CruxObject Clone { get; private set; }

        public bool IsNew { get; private set; }

        /// <summary>
        /// Field ids supplied by the caller; their rows are made read-only, and a prefilled
        /// Division__s counts as a chosen division in SetDivision.
        /// </summary>
        public HashSet<string> PreFilled { get; }

        public MetadataObject Metadata { get; set; }

        public Source CurrentCrmSource { get; set; }

        /// <summary>
        /// True when an existing record already has the current CRM source as its Source;
        /// SetDivision then keeps the record's own division.
        /// </summary>
        public bool PushedToCrm { get; set; }

        /// <summary>
        /// Whether the save pushes the record to the current CRM source; it also gates record type
        /// choice, division choice and whether validation rules run.
        /// </summary>
        public bool SendToCrm { get; set; }

        public bool CanToggleCrm { get; set; }

        /// <summary>
        /// Setting the record type also picks the field dictionary. Null gives null FieldData. An
        /// id listed in Metadata.RecordTypes gives Metadata.Fields. Any other record type, such as
        /// the standard one from GetStandardRecordType, gives StandardMetadata.Fields.
        /// </summary>
        public RecordType RecordType
        {
            get => _recordType;
            set
            {
                _recordType = value;

                FieldData = RecordType == null ? null :
                    Metadata.RecordTypes.Any(x => x.Key == RecordType.RecordTypeId) ?
                    Metadata.Fields : Metadata.StandardMetadata.Fields;
            }
        }

        /// <summary>
        /// Field metadata by field id for the active record type; the row lookups, the change
        /// listener and GetFieldValue all read it.
        /// </summary>
        public Dictionary<string, Shared.Metadata.FieldInfo> FieldData { get; set; }

        /// <summary>
        /// Division used to filter layout rows and reference pickers; SetDivision computes it, and
        /// CreateFields writes it into Division__s when the source is not Salesforce.
        /// </summary>
        public string DivisionContext { get; set; }

        public string CompanyName { get; set; }

        public FormulaSummary FormulaSummary { get; }

        public CxFormElementInfo[] LayoutElements { get; set; }

        public List<CxFormElementVm> Fields { get; set; }

        public CxFormElementVm[] DependentFields { get; set; }

        public CxEmailElementVm[] EmailFields { get; set; }

        public CxPhoneElementVm[] PhoneFields { get; set; }

        /// <summary>
        /// Shared stream of (field id, value) pairs pushed by the rows; Ready gives every row this
        /// subject and listens to it twice with different throttles.
        /// </summary>
        public Subject<KeyValuePair<string, object>> ValueSink { get; set; }

        public ValidationEngine ValidationEngine { get; set; }

        /// <summary>
        /// Called with true after a successful save or role delete and with false when the form is
        /// dismissed without saving.
        /// </summary>
        public Action<bool> NotifyClose { get; set; }

        /// <summary>
        /// Set by the change listener on the first throttled edit; Cancel asks for confirmation
        /// only when it is true.
        /// </summary>
        public bool IsDirty { get; set; }

        public string Title
        {
            get { return _title; }
            set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        public ICollectionView View
        {
            get { return _view; }
            set
            {
                if (Equals(value, _view)) return;
                _view = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdDebug
        {
            get { return _cmdDebug; }
            set
            {
                if (Equals(value, _cmdDebug)) return;
                _cmdDebug = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdSave
        {
            get { return _cmdSave; }
            set
            {
                if (Equals(value, _cmdSave)) return;
                _cmdSave = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdCancel
        {
            get { return _cmdCancel; }
            set
            {
                if (Equals(value, _cmdCancel)) return;
                _cmdCancel = value;
                OnPropertyChanged();
            }
        }

        public DiscardConfirmVm DiscardConfirmation
        {
            get { return _discardConfirmation; }
            set
            {
                if (Equals(value, _discardConfirmation)) return;
                _discardConfirmation = value;
                OnPropertyChanged();
            }
        }

        public SimpleConfirmVm PageErrors
        {
            get { return _pageErrors; }
            set
            {
                if (Equals(value, _pageErrors)) return;
                _pageErrors = value;
                OnPropertyChanged();
            }
        }

        public CustomObjectConfig ObjectConfig { get; set; }

        public bool HandlePhonesAndEmails { get; set; }

        public CxRoleContext RoleContext { get; set; }

        /// <summary>
        /// Inputs for the contact role variant of the form. When RoleContext is set, Init builds
        /// only the role rows, Save is routed to SaveRoles, and reference picks are not written
        /// into Amo.
        /// </summary>
        public class CxRoleContext
        {
            public CxOpportunityRole Role;
            public CxOpportunity Opportunity;
            public bool IsNew;
            public string PrimaryContact { get; set; }
        }

        /// <summary>
        /// A new context is built on each read, wrapping Amo with mode New or Edit from the current
        /// IsNew, so it follows later changes of IsNew made by OnCrmToggled.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext =>
            new SalesflowContext(PreviousSalesflowContext, IsNew ? Shared.Salesflow.Context.Mode.New : Shared.Salesflow.Context.Mode.Edit, new ModelObject(Amo));

        /// <summary>
        /// Opens a new or existing record. The private constructor runs first, so CurrentCrmSource,
        /// ValueSink and the dialogs already exist before this body uses them.
        /// </summary>
        public CxForm(CruxObject amo, bool isNew,
            IViewModelStack vmStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions,
            HashSet<string> preFilled = null)
            : this(serviceInteractions, vmStack, previousContext)
        {
            Amo = amo;
            HandlePhonesAndEmails = amo is CxContact;

            var typeName = Amo.GetAppMetadataType();

            // The last argument is passed as false; the answer decides whether the record can be
            // sent to the CRM at all.
            var canCreateCrm = ServiceInterface.CustomizationsProvider.CanCreateStandardObject(typeName, false);
            if (Amo is CxCustomObject)
            {
                CrmOnlyTypes.Add(typeName);
                ObjectConfig = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(typeName);
            }
            // A record whose Source is the SyriVexSource id and whose SyncStatus is anything other
            // than "Success" is also treated as new, even when isNew is false.
            IsNew = isNew || (amo.Source == ServiceInterface.SourcesProvider.SyriVexSource.Id &&
                              amo.SyncStatus != "Success");
            PreFilled = preFilled ?? new HashSet<string>();
            Metadata = ServiceInterface.MetadataProvider.GetObjectMetadata(amo.GetAppMetadataType());
            PushedToCrm = !IsNew && Amo.Source == CurrentCrmSource.Id;
            // The toggle is offered only for types outside CrmOnlyTypes, only for new or not yet
            // pushed records, and only when the CRM can create this type.
            CanToggleCrm = (((!CrmOnlyTypes.Contains(amo.GetAppMetadataType()) && (IsNew || !PushedToCrm)) && canCreateCrm));
            // SendToCrm is false whenever canCreateCrm is false. For an existing, unpushed record
            // of a toggleable type, it follows whether PushToSourceIds already holds the CRM
            // source id. In every other case it starts as true, for example an existing pushed
            // record or any call with isNew true.
            SendToCrm = canCreateCrm && (!isNew && !PushedToCrm && !CrmOnlyTypes.Contains(amo.GetAppMetadataType())
                                         ? amo.PushToSourceIds?.Contains(CurrentCrmSource.Id) == true
                                         : true);
            
            // Builds the title from the localized create or edit word and the type label,
            // title-cased with the invariant culture, so a label such as "sales order" becomes
            // "Sales Order".
            Title = (IsNew ? GetLocalizedString("StrCreate") : GetLocalizedString("StrEdit")) + " " +
                    System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Utils.MetadataTypeToLabel(typeName, ServiceInterface));
            CmdDebug = new RelayCommand(x => { });
            CmdSave = new RelayCommand(x => { Save(); });

            // The copy is started without being awaited, so the constructor returns before Clone
            // is set.
            if (PushedToCrm)
                Task.Run(async () =>
                {
                    Clone = await Amo.Clone();
                });
        }

        /// <summary>
        /// Opens a record with IsNew forced to true and the CRM toggle hidden;
        /// isShareWithSalesforce decides SendToCrm together with canCreateCrm.
        /// </summary>
        public CxForm(CruxObject amo,
            IViewModelStack vmStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions, HashSet<string> preFilled = null, bool isShareWithSalesforce = true)
            : this(serviceInteractions, vmStack, previousContext)
        {

            Amo = amo;
            HandlePhonesAndEmails = amo is CxContact;

            var typeName = Amo.GetAppMetadataType();

            var canCreateCrm = ServiceInterface.CustomizationsProvider.CanCreateStandardObject(typeName, false);
            if (Amo is CxCustomObject)
            {
                CrmOnlyTypes.Add(typeName);
                ObjectConfig = ServiceInterface.DbConfigProvider.GetCustomObjectConfig(typeName);
            }
            IsNew = true;
            PreFilled = preFilled ?? new HashSet<string>();
            Metadata = ServiceInterface.MetadataProvider.GetObjectMetadata(amo.GetAppMetadataType());

            //Disable velririx to sf and sf to velririx option for internal records in edit mode 
            PushedToCrm = false;
            CanToggleCrm = false;

            //In edit mode, Allow to enable and disable sf push toggle based on metadata availability and the share option
            SendToCrm = canCreateCrm && isShareWithSalesforce;
            
            Title = GetLocalizedString("StrEdit") + " " +
                    System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Utils.MetadataTypeToLabel(typeName, ServiceInterface));
            CmdDebug = new RelayCommand(x => { });
            CmdSave = new RelayCommand(x => { Save(); });
        }

        /// <summary>
        /// Opens the contact role editor for an opportunity. Amo is the opportunity, but metadata
        /// comes from the fixed OpportunityContactRole type and the Save command runs SaveRoles.
        /// </summary>
        public CxForm(CxOpportunityRole role, CxOpportunity amo, bool isNew, string primaryContact,
            IViewModelStack vmStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions)
            : this(serviceInteractions, vmStack, previousContext)
        {
            RoleContext = new CxRoleContext { Opportunity = amo, Role = role, IsNew = isNew, PrimaryContact = primaryContact};
            Amo = amo;

            HandlePhonesAndEmails = false;

            const string typeName = "OpportunityContactRole";

            var canCreateCrm = ServiceInterface.CustomizationsProvider.CanCreateStandardObject(typeName, false);
            
            IsNew = isNew;
            PreFilled = new HashSet<string>();
            Metadata = ServiceInterface.MetadataProvider.GetObjectMetadata(typeName);
            // The role form never offers the toggle, and sending follows only canCreateCrm.
            PushedToCrm = true;
            CanToggleCrm = false;
            SendToCrm = canCreateCrm;

            Title = IsNew ? "Add Contact Role" : "Edit Contact Role";
            CmdDebug = new RelayCommand(x => { });
            CmdSave = new RelayCommand(x => { SaveRoles(); });
        }

        /// <summary>
        /// Setup shared by all public constructors: company name, CRM source, formula summary,
        /// value stream, dialogs and the Cancel command.
        /// </summary>
        private CxForm(IServiceInteractions serviceInteractions, IViewModelStack vmStack, SalesflowContext previousContext)
            : base(serviceInteractions, vmStack, previousContext)
        {
            CompanyName = serviceInteractions.CustomizationsProvider.GetCompanyName();

            CurrentCrmSource = ServiceInterface.SourcesProvider.CurrentCrmSource;

            FormulaSummary = new FormulaSummary(ServiceInterface);

            ValueSink = new Subject<KeyValuePair<string, object>>();

            // The discard dialog closes the form with false only when the user confirms the
            // discard; choosing to keep editing leaves the form open.
            DiscardConfirmation = new DiscardConfirmVm(discard =>
            {
                if (!discard) return;
                NotifyClose?.Invoke(false);
            })
            {
                Title = System.Windows.Application.Current.Resources["StrUnsavedChanges"]?.ToString(),
                Message = System.Windows.Application.Current.Resources["StrSureDiscardChanges"]?.ToString(),
                DangerLabel = System.Windows.Application.Current.Resources["StrDiscardChanges"]?.ToString(),
                CancelLabel = System.Windows.Application.Current.Resources["StrKeepEditing"]?.ToString()
            };

            PageErrors = new SimpleConfirmVm();

            CmdCancel = new RelayCommand(x => { Cancel(); });

            _currentErrorFields = new List<CxFormElementVm>();
        }

        /// <summary>
        /// Builds or rebuilds the form; OnCrmToggled and OnRecordTypeChanged call it again after
        /// changing state.
        /// </summary>
        public void Init(string screenTitle = null)
        {
            // Old subscriptions are removed before anything else, so a rebuild cannot react to
            // values from the old rows while new ones are created.
            _fieldChangeListener?.Dispose();
            _fieldChangeListener = null;

            _vrCaller?.Dispose();
            _vrCaller = null;

           // Change notifications arrive from the throttle on a timer thread, so calls from a
           // non-UI thread are re-run synchronously on the application dispatcher before any rows
           // or views are touched.
           if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => Init(screenTitle));
                return;
            }

            if (RoleContext != null) { InitRoleForm(screenTitle); return; }

            //Update screenTitle from base call
            if (screenTitle != null) { SetTitle(screenTitle); }

            // The order matters. The division must be known before CreateFields filters rows and
            // stamps Division__s. The rows must exist before defaults are applied from
            // LayoutElements, and defaults must be in Amo before FillFields loads values into the
            // rows.
            SetDivision();

            CreateFields();
            SetLayoutDefaultValues();
            FillFields();

            InitializeValidationEngine();

            Ready();
        }

        /// <summary>
        /// Builds the contact role form with one role row and, for an existing role, a delete row.
        /// Ready is not called, so no throttled listeners are attached and nothing here sets
        /// IsDirty for this form.
        /// </summary>
        private void InitRoleForm(string screenTitle = null)
        {
            //Update screenTitle from base call
            if (screenTitle != null) { SetTitle(screenTitle); }

            //No layout for contact roles
            LayoutElements = new CxFormElementInfo[0];

            var vm = new CxContactRoleElementVm(false, false, RoleContext.PrimaryContact, ServiceInterface, ShowReferencePicker, this);
            vm.Load(RoleContext.Role);
            vm.ValueSink = ValueSink;

            Fields = new List<CxFormElementVm> { vm };

            // The delete row marks the role as deleted and closes with true, leaving removal to
            // whoever receives the closed form.
            if (!RoleContext.IsNew)
                Fields.Add(new CxContactRoleDeleteElementVm(() =>
                {
                    RoleContext.Role.IsDeleted = true;
                    NotifyClose?.Invoke(true);
                }));

            View = CollectionViewSource.GetDefaultView(Fields);

            // The engine is still built here so ValidateRules and Resolve work the same way for
            // the role form.
            InitializeValidationEngine();
        }

        private void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// Connects the rows to the record. Association updates from Amo reload the affected rows,
        /// and every row pushes into the shared ValueSink that both subscriptions below listen to.
        /// </summary>
        private void Ready()
        {
            Amo.SetupAssociations(RecordType);
            Amo.OnAssociationsUpdated = OnAssociationsUpdated;

            foreach (var field in Fields)
            {
                field.ValueSink = ValueSink;
            }

            // Throttle delivers a pair only after 500 ms pass with no newer pair, and then only
            // the latest pair.
            _fieldChangeListener = ValueSink
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Subscribe(keyValue =>
                {
                    IsDirty = true;

                    // A record type change rebuilds the whole form through OnRecordTypeChanged
                    // instead of writing a value, since the layout and field set depend on it.
                    if (keyValue.Key == "RecordTypeId") { OnRecordTypeChanged(keyValue.Value?.ToString()); return; }

                    // Phone and email group rows push whole arrays, which replace the record
                    // collections directly.
                    if (keyValue.Value is AmoPhone[] phones) { Amo.Phones = phones; return; }
                    if (keyValue.Value is AmoEmail[] emails) { Amo.Emails = emails; return; }
                    // Unknown field ids leave info null, so the value is written below with data
                    // type "string".
                    FieldData.TryGetValue(keyValue.Key, out var info);

                    // For contacts, a single phone or email row changes the whole collection:
                    // every such row with a value becomes one entry labelled with its row id. For
                    // example, two filled phone rows "Mobile" and "Work" give a two-element Phones
                    // array.
                    if (HandlePhonesAndEmails)
                        switch (info?.DataType)
                        {
                            case "phone":
                                var phonesArray = PhoneFields.Where(p => p.Value != null).Select(p =>
                                    new AmoPhone { Label = p.Id, Value = p.Value }).ToArray();
                                Amo.Phones = phonesArray;
                                return;
                            case "email":
                                var emailArray = EmailFields.Where(p => p.Value != null).Select(p =>
                                    new AmoEmail { Label = p.Id, Value = p.Value }).ToArray();
                                Amo.Emails = emailArray;
                                return;
                        }

                    // After writing the value, each dependent row controlled by this field
                    // receives the new controller value. The dependent row's own value is then
                    // written back into Amo, because changing the controller can change which
                    // option that row holds.
                    Amo.SetValue(keyValue.Key, keyValue.Value, info?.DataType ?? "string");

                    foreach (var controlledField in DependentFields)
                    {
                        if (controlledField is IControlledField controlled && controlled.Controller == keyValue.Key)
                        {
                            controlled.ControllerValue = ToControllerValue(keyValue.Value);
                            switch (controlledField)
                            {
                                case CxPickElementVm pickField:
                                    Amo.SetValue(controlledField.Id, pickField.Value, controlledField.Info?.Field?.DataType ?? "string");
                                    break;
                                case CxMultiPickElementVm multiPickField:
                                    Amo.SetValue(controlledField.Id, multiPickField.Value, controlledField.Info?.Field?.DataType ?? "string");
                                    break;
                                case CxComboElementVm comboField:
                                    Amo.SetValue(controlledField.Id, comboField.Value, controlledField.Info?.Field?.DataType ?? "string");
                                    break;
                            }
                        }
                    }
                });


            // Rules run one second after edits settle, queued on the dispatcher without top-level
            // errors. RecordTypeId changes are skipped because they trigger a full Init instead.
            _vrCaller = ValueSink
                .Throttle(TimeSpan.FromMilliseconds(1000))
                .Subscribe(keyValue =>
                {
                    if (keyValue.Key == "RecordTypeId") { return; }
                    System.Windows.Application.Current.Dispatcher?.InvokeAsync(() => { ValidateRules(false); });
                });
        }

        /// <summary>
        /// Resolution order: no division for a Salesforce source, then the record's own division
        /// once pushed, then no division when not sending. Otherwise the record's Division, or
        /// failing that the current user's division.
        /// </summary>
        protected void SetDivision()
        {
            if (CurrentCrmSource.IsSalesforce())
            {
                DivisionContext = null;
                return;
            }

            if (PushedToCrm)
            {
                DivisionContext = Amo.Division;
                return;
            }

            // division is either Amo.Division or null, so this path yields Amo.Division when it is
            // set and the user's division otherwise.
            var division = PreFilled.Contains("Division__s") ? Amo.Division : null;

            DivisionContext = !SendToCrm ? null : division?.ToString()
                                                  ?? Amo.Division
                                                  ?? ServiceInterface.UserInfoProvider.UserInfo.Division;
        }

        /// <summary>
        /// Turns the record type layout into editor rows. It picks a record type when none is set,
        /// stamps the record type or division into Amo, orders and filters layout items, creates
        /// rows, adds the toggle and contact role rows, and builds a view grouped by Section.
        /// </summary>
        protected void CreateFields()
        {
            if (RecordType == null)
            {
                SetRecordType();
            }

            // RecordType is dereferenced here and below, so SetRecordType must have found a record
            // type for the current SendToCrm and IsNew combination.
            if (CurrentCrmSource.IsSalesforce())
                Amo.SetValue("RecordTypeId", RecordType.RecordTypeId, "string");
            else Amo.SetValue("Division__s", DivisionContext, "string");

            // Each layout entry gets its metadata when FieldData has it. RecordTypeId is forced to
            // tab order 0 with no section heading, and every other entry's TabOrder is incremented
            // on the layout object itself. For example, RecordTypeId at 3 and Name at 0 become 0
            // and 1, so the record type sorts first.
            var layout = RecordType.Layout.Select(x =>
            {
                var info = new CxFormElementInfo
                {
                    Id = x.Key,
                    Layout = x.Value,
                    Field = FieldData.TryGetValue(x.Key, out var field) ? field : null
                };

                //Force record type in first place
                if (info.Id == "RecordTypeId")
                {
                    info.Layout.TabOrder = 0;
                    info.Layout.SectionHeading = null;
                }
                else info.Layout.TabOrder++; //Correct table orders for items with record and division.

                return info;

            }).OrderBy(x => x.Layout.TabOrder);

            LayoutElements = FilterDivisionFields(layout.ToArray());

            bool isSf = CurrentCrmSource.IsSalesforce();

            // Rows are kept only for items with metadata. Creatable comes from the layout, then
            // from the field, and defaults to false. On a new Salesforce record, required fields
            // and OwnerId need only creatable, while others need creatable and editable; other
            // sources need creatable. When editing, Name is hidden for non-company contacts, and
            // Salesforce also keeps OwnerId even when not editable.
            var fields = LayoutElements.Where(x =>
            {
                if (x.Field == null) return false; //No metadata for this layout item, so no element can show it.
                //Allow all editable layout items or if creating new, creatable layout items
                var createable = x.Layout.Creatable ?? x.Field?.Createable ?? false;
                var editable = x.Layout.Editable;

                //If creating new record, only list creatable items (for SF also editable, except for required and OwnerId)
                if (IsNew) return isSf ? (x.Layout.Required || x.Id == Constants.SharedConstants.FIELD_OWNERID_VELRIRIX ? createable : createable && editable) : createable;

                //Filter name for company accounts only
                if (x.Id == "Name" && Amo is CxContact contact && !contact.IsCompany) return false;
                return isSf ? editable || x.Id == Constants.SharedConstants.FIELD_OWNERID_VELRIRIX : editable;
            }).Select(x =>
            {
                var vm = CreateFormElement(x);
                // Prefilled ids are locked, and the record type can be changed only on a new
                // record.
                vm.IsReadOnly = PreFilled.Contains(x.Id) || (vm.Id == "RecordTypeId" && !IsNew);
                return vm;
            }).ToList();

            // Inserted at index 0, so the toggle is the first row for toggleable types.
            if (!CrmOnlyTypes.Contains(Amo.GetAppMetadataType())) fields.Insert(0,
                        new CxCrmToggleElementVm(OnCrmToggled, CompanyName) { SendToCrm = SendToCrm, CanToggle = CanToggleCrm });

            // For a new opportunity that already carries contact roles, a role row is inserted in
            // front of everything, including the toggle.
            if (IsNew && Amo is CxOpportunity opp && opp.ContactRoles?.Any() == true)
            {
                var vm = new CxContactRoleElementVm(true, true, null, ServiceInterface, ShowReferencePicker, this);
                vm.Load(opp);
                fields.Insert(0, vm);
            }

            Fields = fields;

            // Dependent picklist rows get a readable controller label, from the controller field's
            // metadata label or else the raw controller id.
            DependentFields = fields.Where(x => x.Info.Field.DependentPicklist).ToArray();
            foreach (var controlledField in DependentFields)
            {
                if (controlledField is IControlledField controlled)
                {
                    var controller = controlled.Controller;
                    controlled.ControllerLabel = FieldData.TryGetValue(controller, out var info) ? info.Label : controller;
                }
            }

            // Kept separately so the change listener can rebuild the whole phone or email
            // collection from every row of that kind.
            PhoneFields = fields.Select(x => x as CxPhoneElementVm).Where(x => x != null).ToArray();
            EmailFields = fields.Select(x => x as CxEmailElementVm).Where(x => x != null).ToArray();

            View = CollectionViewSource.GetDefaultView(Fields);
            View.GroupDescriptions.Add(new PropertyGroupDescription("Section"));
        }

        /// <summary>
        /// Maps the field data type to a row view model. Several types share one row kind, such as
        /// currency, percent and double all using the decimal row, and any unlisted type falls back
        /// to a text row.
        /// </summary>
        protected CxFormElementVm CreateFormElement(CxFormElementInfo item)
        {
            var inputType = item.Field.DataType;

            switch (inputType)
            {
                case "string":
                case "textarea":
                    return new CxTextElementVm(item);
                case "url":
                    return new CxUrlElementVm(item);
                case "email":
                    return new CxEmailElementVm(item);
                case "phone":
                    return new CxPhoneElementVm(item);
                case "boolean":
                    return new CxBoolElementVm(item);
                case "currency":
                case "percent":
                case "double":
                    return new CxDecimalElementVm(item);
                case "int":
                    return new CxIntElementVm(item);
                case "date":
                    return new CxDateElementVm(item);
                case "datetime":
                    return new CxDateTimeElementVm(item);
                case "picklist":
                    return new CxPickElementVm(item);
                case "multipicklist":
                    return new CxMultiPickElementVm(item);
                case "combobox":
                    return new CxComboElementVm(item);
                case "reference":
                    return new CxReferenceElementVm(ServiceInterface, ShowReferencePicker, item, this);
                case "phonegroup":
                    // Group rows are told whether Amo is a company contact; any other record type
                    // gives false.
                    return new CxPhoneGroupVm(item, (Amo as CxContact)?.IsCompany == true);
                case "emailgroup":
                    return new CxEmailGroupVm(item, (Amo as CxContact)?.IsCompany == true);
                default:
                    return new CxTextElementVm(item);
            }
        }

        /// <summary>
        /// Record type choice. With SendToCrm off, both new and existing records use the standard
        /// record type. A new record being sent takes the default record type, else the master. An
        /// existing record on a Salesforce source takes the type stored in its RecordTypeId, else
        /// the master, and other sources take the master. If nothing matches, RecordType becomes
        /// null.
        /// </summary>
        protected void SetRecordType()
        {
            RecordType record;
            if (IsNew)
            {
                if (!SendToCrm)
                    GetStandardRecordType(out record);
                else if (GetDefaultRecordType(out record) || GetMasterRecordType(out record)) { }
            }
            else if (!SendToCrm)
                GetStandardRecordType(out record);
            else if (CurrentCrmSource.IsSalesforce())
            {
                var id = Amo.GetValue("RecordTypeId", "string")?.ToString();
                if (GetRecordType(id, out record) || GetMasterRecordType(out record)) { }
            }
            else GetMasterRecordType(out record);

            RecordType = record;
        }

        /// <summary>
        /// An empty or null id returns false without a lookup, so the caller falls through to the
        /// master record type.
        /// </summary>
        protected bool GetRecordType(string id, out RecordType record)
        {
            record = null;
            return !string.IsNullOrEmpty(id) && Metadata.RecordTypes.TryGetValue(id, out record);
        }

        /// <summary>
        /// FirstOrDefault on the dictionary yields a default pair with a null Value when no type is
        /// marked default, so record is null and the method returns false.
        /// </summary>
        protected bool GetDefaultRecordType(out RecordType record)
        {
            record = Metadata.RecordTypes.FirstOrDefault(x => x.Value.IsDefault).Value;
            return record != null;
        }

        protected bool GetMasterRecordType(out RecordType record)
        {
            record = Metadata.RecordTypes.FirstOrDefault(x => x.Value.Master).Value;
            return record != null;
        }

        /// <summary>
        /// Uses the record type of the standard metadata, which also makes the RecordType setter
        /// pick StandardMetadata.Fields.
        /// </summary>
        protected bool GetStandardRecordType(out RecordType record)
        {
            record = Metadata.StandardMetadata.RecordType;
            return record != null;
        }

        /// <summary>
        /// Filtering applies only when a division map exists and DivisionContext is a key in it.
        /// The mapped index selects one character of each field's UsedBy string.
        /// </summary>
        protected CxFormElementInfo[] FilterDivisionFields(CxFormElementInfo[] items)
        {
            var divMap = ServiceInterface.MetadataProvider.DivisionMap;
            if (divMap != null && !string.IsNullOrEmpty(DivisionContext) &&
                divMap.TryGetValue(DivisionContext, out var divisionIndex))
            {
                // Fields with empty UsedBy are kept for every division. Otherwise the character at
                // the index must be '1': with index 2, "101" is kept while "10" and "110" are
                // dropped.
                return items.Where(x =>
                    string.IsNullOrEmpty(x.Field?.UsedBy) ||
                    (x.Field.UsedBy.Length > divisionIndex && x.Field.UsedBy[divisionIndex] == '1')).ToArray();
            }

            return items;
        }

        /// <summary>
        /// Fills Amo from layout metadata for fields that have no value yet. Items without a field
        /// name and items already holding a value are skipped, so existing data is never
        /// overwritten here.
        /// </summary>
        protected void SetLayoutDefaultValues()
        {
            foreach (var item in LayoutElements)
            {
                if (item.Field?.Name == null || Amo.GetValue(item.Id, item.Field.DataType) != null)
                    continue;

                var fieldValue = Amo.GetValue(item.Id, item.Field.DataType);

                switch (item.Field.DataType)
                {
                    case "string":
                    case "phone":
                    case "boolean":
                    case "checkbox":
                    case "textarea":
                    case "email":
                    case "url":
                    case "int":
                    case "currency":
                    case "percent":
                    case "double":
                    case "time":
                    case "date":
                    case "combobox":
                    case "reference":
                        // For scalar types a metadata default, when present, is written into Amo
                        // under the layout item id.
                        if (item.Field.DefaultValue == null) break;
                        fieldValue = item.Field.DefaultValue;
                        Amo.SetValue(item.Id, fieldValue, item.Field.DataType);
                        break;

                    // Dependent picklists get no default here; their options depend on the
                    // controller, which FillFields sets later.
                    case "picklist":
                        if (item.Field.DependentPicklist) break;
                        // A layout item named RecordType is skipped entirely, including the
                        // fallbacks below.
                        if ("RecordType" == item.Id) continue;
                        if (item.Field.DefaultValue != null)
                        {
                            fieldValue = item.Field.DefaultValue;
                            Amo.SetValue(item.Field.Name, fieldValue, item.Field.DataType);
                            break;
                        }

                        if (fieldValue == null) break;
                        //Reset the value because the saved value is out of picklist value options.
                        if (item.Field.PicklistValues?.Any(p => p.Value?.Equals(fieldValue.ToString()) ?? false) == false)
                            Amo.SetValue(item.Field.Name, null, "string");

                        break;

                    case "multipicklist":
                        if (item.Field.DependentPicklist) break;
                        if (item.Field.DefaultValue != null)
                        {
                            fieldValue = item.Field.DefaultValue;
                            Amo.SetValue(item.Field.Name, fieldValue, "string");
                            break;
                        }

                        if (fieldValue == null) break;
                        //Filter valid options
                        var selectedItems = fieldValue.ToString().Split(";".ToCharArray()).ToList();
                        bool filtered = false;
                        for (var index = 0; index < selectedItems.Count; index++)
                        {
                            if (item.Field.PicklistValues?.Any(p => p.Value?.Equals(selectedItems[index]) ?? false) == false)
                            {
                                selectedItems.RemoveAt(index--);
                                filtered = true;
                            }
                        }

                        if (filtered)
                        {
                            fieldValue = string.Join(";",
                                selectedItems.Select(x => x).ToList());
                            Amo.SetValue(item.Field.Name, fieldValue, "string");
                        }

                        break;
                }

                // When no default was found, only required or non-nillable fields get a fallback:
                // today's UTC date, the current UTC time, or false. Opportunity CloseDate is left
                // empty even when required.
                if (fieldValue == null)
                {
                    if (!item.Layout.Required && item.Field.Nillable) continue;
                    switch (item.Field.DataType)
                    {
                        case "date":
                            if ("Opportunity" == Amo.GetAppMetadataType() &&
                                "CloseDate" == item.Field.Name) continue;
                            Amo.SetValue(item.Field.Name, DateTime.UtcNow.Date, "date");
                            break;
                        case "datetime":
                            Amo.SetValue(item.Field.Name, DateTime.UtcNow, "datetime");
                            break;
                        case "boolean":
                        case "checkbox":
                            Amo.SetValue(item.Field.Name, false, "boolean");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads record values into rows, into all rows by default or only into the given subset
        /// when associations change.
        /// </summary>
        protected void FillFields(List<CxFormElementVm> fields = null)
        {
            foreach (var field in fields ?? Fields)
            {
                switch (field)
                {
                    // Group rows take the whole email or phone collection instead of a single
                    // field value.
                    case CxEmailGroupVm egroup:
                        egroup.Load(Amo.Emails);
                        continue;
                    case CxPhoneGroupVm pgroup:
                        pgroup.Load(Amo.Phones);
                        continue;
                }

                // The controller value is set before Load, so a dependent row already knows its
                // controller when it receives its own value. The controller's data type comes from
                // FieldData, or "string" when it is unknown.
                if (field is IControlledField controlled && !string.IsNullOrEmpty(controlled.Controller))
                {
                    var type = FieldData.TryGetValue(controlled.Controller, out var controller) ? controller.DataType : "string";

                    controlled.ControllerValue = ToControllerValue(Amo.GetValue(controlled.Controller, type));
                }

                field.Load(Amo.GetValue(field.Id, field.FieldType));
            }
        }

        /// <summary>
        /// Builds the rule engine from metadata, falling back to an empty rule set when there are
        /// none. Rules are enabled only when the record is sent to the CRM and the debug skip flag
        /// is off.
        /// </summary>
        protected void InitializeValidationEngine()
        {
            var repo = (Metadata?.ValidationRules?.Any() != true ? new Validation.ValidationRule[] { } :
                            Metadata.ValidationRules.Select(Validation.ValidationRule.From).ToArray());

            ValidationEngine = new ValidationEngine(repo, this, ServiceInterface, FormulaSummary)
            {
                Enabled = SendToCrm && !ServiceInterface.DevDebugInfoProvider.IsSkipValidationRule,
            };
        }

        /// <summary>
        /// Opens the reference picker on the view model stack, seeded with the row's current
        /// selection and filtered by division, allowed types and the field's filter condition.
        /// </summary>
        protected void ShowReferencePicker(CxReferenceElementVm referenceElement)
        {
            // The current value is passed as a one-item list, or null when the row is empty.
            var reference = referenceElement.Value == null ? null : new List<ReferenceObject>
                {new ReferenceObject(referenceElement.Display, referenceElement.Value.Type, referenceElement.Value.Identifier)};

            var vm = new CxReferencePickerVm(DivisionContext, ServiceInterface, ViewModelStack, CurrentSalesflowContext,
                referenceElement.Types, referenceElement.Info.Layout.Label ?? referenceElement.Info.Field.Label, referenceElement.Info.Field.ReferenceFilterCondition,
                new FormulaFieldContext(referenceElement.Info.Field, this),
                reference);
            vm.Init();

            // The picker is always popped. A null result or a result without an object leaves the
            // row unchanged.
            vm.NotifyClose = bundle =>
            {
                ViewModelStack.Pop(false);

                if (bundle?.Amo == null)
                    return;

                referenceElement.Load(new AmoReference
                    { Identifier = bundle.Amo.Id, Type = bundle.Amo.GetAppMetadataType() });

                // The row is updated for role forms too, but only record forms copy the chosen
                // object's RemoteId into Amo, under the row id passed through
                // RemoveSuffix("_velririx").
                if (RoleContext != null) return;

                var relationId = referenceElement.Info.Id.RemoveSuffix("_velririx");
                Amo.SetValue(relationId, bundle.Amo.RemoteId, "string");
            };

            ViewModelStack.Push(vm);
        }

        /// <summary>
        /// Changing the toggle clears the record type so SetRecordType chooses again for the new
        /// mode, then rebuilds the form.
        /// </summary>
        protected void OnCrmToggled(bool send)
        {
            if (SendToCrm == send) return;

            SendToCrm = send;
            RecordType = null;
            // Turning sending on for an existing record treats it as new and locks the toggle,
            // which affects record type choice, row filtering and the creation stamp in Save.
            if (!IsNew && SendToCrm)
            {
                CanToggleCrm = false;
                IsNew = true;
            }

            Init();
        }

        /// <summary>
        /// An unknown or null id leaves RecordType null, so Init falls back to SetRecordType's
        /// normal choice.
        /// </summary>
        protected void OnRecordTypeChanged(string id)
        {
            RecordType = id != null && Metadata.RecordTypes.TryGetValue(id, out var type) ? type : null;
            Init();
        }

        protected string GetLocalizedString(string key)
        {
            return System.Windows.Application.Current.Resources[key]?.ToString();
        }

        /// <summary>
        /// Booleans become lower-case "true" or "false" so they match controller values given as
        /// text; null stays null and other values use ToString.
        /// </summary>
        protected string ToControllerValue(object v) => v is bool b ? (b ? "true" : "false") : v?.ToString();

        /// <summary>
        /// Returns true when rules are disabled or pass. Previous marks are cleared first so fixed
        /// fields lose their errors; false means at least one rule error is now shown.
        /// </summary>
        protected async Task<bool> ValidateRules(bool showTopErrors = true)
        {
            if (ValidationEngine == null || !ValidationEngine.Enabled)
            {
                return true;
            }
            
            ClearValidationErrors();

            var hasErrors = await ValidationEngine.HasErrors(showTopErrors);
            if (!hasErrors)
            {
                return true;
            }

            ShowValidationErrors(ValidationEngine.Errors, showTopErrors);

            return false;
        }

        private void ClearValidationErrors()
        {
            foreach (var ee in _currentErrorFields)
            {
                ee.IsRuleValid = true;
                ee.RuleError = null;
            }

            _currentErrorFields.Clear();

            FormulaSummary.ClearValidationRulesSummary();
        }
        
        private void ShowValidationErrors(KeyValuePair<string, string>[] errors, bool showTopErrors)
        {
            // Duplicate keys keep the last message, and matching is case-insensitive. For example,
            // ("Amount","a") followed by ("Amount","b") leaves "b" for Amount.
            var errorsMap = errors.ToLookup(e => e.Key, e => e.Value)
                                .ToDictionary(t => t.Key, t => t.Last(), StringComparer.OrdinalIgnoreCase);

            foreach (var field in Fields)
            {
                // A rule error matches a row by id or by label; both keys are removed once
                // matched, so the leftovers are errors that no row can show.
                if (errorsMap.TryGetValue(field.Id, out var msg) || errorsMap.TryGetValue(field.Label, out msg))
                {
                    field.IsRuleValid = false;
                    field.RuleError = msg;
                    errorsMap.Remove(field.Id);
                    errorsMap.Remove(field.Label);
                    _currentErrorFields.Add(field);
                }
            }

            // Unmatched errors are shown in the page dialog only on an explicit validation such as
            // Save, and only the first one is shown.
            if (errorsMap.Count == 0)
            {
                return;
            }

            if (!showTopErrors)
            {
                return;
            }

            PageErrors.Message = errorsMap.First(e => true).Value;
            PageErrors.ShowConfirmation = true;
        }

        /// <summary>
        /// Validates every row, then the rules. On success it stamps dates and user, marks the push
        /// target and saves through the runtime before closing with true.
        /// </summary>
        protected async void Save()
        {
            foreach (var item in Fields)
            {
                item.Validate();
            }

            // The first invalid row gets focus. Saving stops there unless the debug flag allows
            // skipping field validation.
            var errorElement = Fields.FirstOrDefault(x => !x.IsValid);
            if (errorElement != null)
            {
                errorElement.Focus();
                if (!ServiceInterface.DevDebugInfoProvider.IsSkipFieldValidation)
                    return;
            }

            // Rule failures focus the first row that carries a rule error; an error that matched
            // no row focuses nothing and shows only in PageErrors.
            var isRulesValid = await ValidateRules();
            if (!isRulesValid)
            {
                var ruleError = Fields.FirstOrDefault(x => !x.IsRuleValid);
                ruleError?.Focus();

                return;
            }

            // Creation and modification share one UTC timestamp, and creation is stamped only for
            // new records.
            var date = DateTime.UtcNow;
            var user = ServiceInterface.AmoRuntime.CurrentUser;

            if (IsNew) Amo.StampCreation(date, user);
            Amo.StampModification(date, user);
            // When not sending, PushToSourceIds is left as it was; the send flag is also passed to
            // the runtime save.
            if (SendToCrm) Amo.PushToSourceIds = new[] { CurrentCrmSource.Id };

            await ServiceInterface.AmoRuntime.Save(Amo, SendToCrm);

            NotifyClose?.Invoke(true);
        }

        /// <summary>
        /// Validates the role rows and closes with true. Nothing is saved in this method.
        /// </summary>
        protected async void SaveRoles()
        {
            foreach (var item in Fields)
            {
                item.Validate();
            }

            var errorElement = Fields.FirstOrDefault(x => !x.IsValid);
            if (errorElement != null)
            {
                errorElement.Focus();
                return;
            }

            NotifyClose?.Invoke(true);
        }

        /// <summary>
        /// Closes at once without edits; otherwise shows the discard dialog, whose callback closes
        /// with false when the discard is confirmed.
        /// </summary>
        protected virtual void Cancel()
        {
            if (!IsDirty)
            {
                NotifyClose?.Invoke(false);
                return;
            }

            DiscardConfirmation.ShowConfirmation = true;
        }

        private bool IsEditingCrmObject()
        {
            return Amo.Source == CurrentCrmSource.Id && Amo.SyncStatus == "Success";
        }

        /// <summary>
        /// New records report New. Records whose source is the current CRM with a successful sync
        /// report Edit, and all others report View.
        /// </summary>
        public virtual FormulaEngine.Mode GetMode()
        {
            if (IsNew) return FormulaEngine.Mode.New;
            return IsEditingCrmObject() ? FormulaEngine.Mode.Edit : FormulaEngine.Mode.View;
        }

        /// <summary>
        /// The field is found by name or by name plus "_velririx". Only in Edit mode can a formula
        /// read the previous value, taken from Clone. Otherwise the current Amo value is returned
        /// for both current and previous requests.
        /// </summary>
        public virtual Result GetFieldValue(string fieldName, bool isPreviousValue)
        {
            if (FieldData.TryGetValue(fieldName, out var field) || FieldData.TryGetValue(fieldName + "_velririx", out field))
            {
                var fieldMetadata = FormulaUtils.FieldInfoToFieldMetadata(field);

                if (GetMode() == FormulaEngine.Mode.Edit)
                {
                    return Result.FromValue(isPreviousValue
                        ? Clone?.GetValue(fieldName, field.DataType)
                        : Amo.GetValue(fieldName, field.DataType), fieldMetadata);
                }

                return Result.FromValue(Amo?.GetValue(fieldName, field.DataType), fieldMetadata);
            }

            return Result.FromError("Field not found.");
        }

        /// <summary>
        /// Resolves a formula accessor path such as a field, a related record's field, or a global
        /// like User or RecordType. The first component decides the branch, and later components
        /// are passed on to ResolveRecursively starting at index 1.
        /// </summary>
        public Result Resolve(params AccessorComponent[] components)
        {
            var firstComponent = components[0];

            // Function results that can provide field values continue resolution with the
            // remaining components; any other function result resolves to null.
            switch (firstComponent.IsFunction)
            {
                case true when firstComponent.Value.Value is IFieldValueProvider fieldValueProvider:
                    {
                        return fieldValueProvider.ResolveRecursively(components, 1);
                    }
                case true:
                    return Result.FromValue(null);
                case false when firstComponent.IsGlobal:
                    {
                        switch (firstComponent.Accessor)
                        {
                            case "RecordType":
                                {
                                    var recordTypeProperty = components[1].Accessor;
                                    var fieldMetadata = new FieldMetadata() { Type = FormulaFieldType.String };

                                    switch (recordTypeProperty)
                                    {
                                        case "Id":
                                            // The record type id is cut to its first 15
                                            // characters.
                                            return Result.FromValue(RecordType.RecordTypeId.Substring(0, 15), fieldMetadata);
                                        case "Name":
                                            return Result.FromValue(RecordType.Name, fieldMetadata);
                                        case "DeveloperName":
                                            return Result.FromValue(RecordType.DeveloperName, fieldMetadata);
                                    }

                                    return Result.FromValue(null, fieldMetadata);
                                }
                            // Setup values come from the field definition of the named object, and
                            // an unknown object gives null.
                            case "Setup":
                                var objectName = components[1].Accessor;
                                var metadataType = ServiceInterface.MetadataProvider.GetObjectMetadata(objectName);
                                if (metadataType == null)
                                {
                                    return Result.FromValue(null);
                                }
                                var field = metadataType.GetFieldDef(components[2].Accessor);
                                return field?.GetSetupFieldValue();
                            // With one component the current user object itself is returned;
                            // longer paths resolve against user metadata. Profile, UserRole and
                            // Organization follow the same pattern.
                            case "User":
                                {
                                    var user = ServiceInterface.AmoRuntime.CurrentUser;
                                    if (components.Length == 1) return Result.FromValue(user);
                                    var userMetadata = ServiceInterface.MetadataProvider.GetObjectMetadata(SharedConstants.META_USER);
                                    return user.ResolveRecursively(ServiceInterface, userMetadata, components, 1);
                                }
                            case "Profile":
                                {
                                    var profile = ServiceInterface.AmoRuntime.CurrentUser.Profile;
                                    if (components.Length == 1) return Result.FromValue(profile);
                                    var userProfileMetadata = ServiceInterface.MetadataProvider.GetObjectMetadata(SharedConstants.META_USER_PROFILE);
                                    return profile.ResolveRecursively(ServiceInterface, userProfileMetadata, components, 1);
                                }
                            case "UserRole":
                            {
                                var userRole = ServiceInterface.AmoRuntime.CurrentUser.UserRole;
                                if (components.Length == 1) return Result.FromValue(userRole);
                                var userRoleMetadata = ServiceInterface.MetadataProvider.GetObjectMetadata(SharedConstants.META_USER_ROLE);
                                return userRole.ResolveRecursively(ServiceInterface, userRoleMetadata, components, 1);
                            }
                            case "Organization":
                                {
                                    var org = ServiceInterface.AmoRuntime.CurrentOrganization;
                                    if (components.Length == 1) return Result.FromValue(org);
                                    var orgMetadata = ServiceInterface.MetadataProvider.GetObjectMetadata(SharedConstants.META_ORGANIZATION);
                                    return org.ResolveRecursively(ServiceInterface, orgMetadata, components, 1);
                                }
                        }

                        // Unknown global names resolve to null.
                        return Result.FromValue(null);
                    }
                default:
                    {
                        // Plain fields on this object return Amo's value, while calculated fields
                        // evaluate their formula against this form and return null when the result
                        // is null.
                        var fieldDef = Metadata.GetFieldDef(firstComponent.Accessor);
                        if (fieldDef != null) //Field Metadata Resolution
                        {
                            var fieldMetadata = FormulaUtils.FieldInfoToFieldMetadata(fieldDef);
                            //Calculated Field Handling
                            if (fieldDef.Calculated)
                            {
                                var calculateContext = new FormulaFieldContext(fieldDef, this);
                                var result = VelririxFormula.From(fieldDef.CalculatedFormula).Evaluate(calculateContext);
                                return Result.FromValue(result.IsNotNull() ? result.Value : null, fieldMetadata);
                            }

                            return Result.FromValue(Amo.GetValue(firstComponent.Accessor, fieldDef.DataType), fieldMetadata);
                        }

                        // Relation Resolution
                        fieldDef = Metadata.GetFieldDef(firstComponent.Accessor + "_velririx") ?? Metadata.GetRelationFieldDef(firstComponent.Accessor);
                        // When neither a suffixed field nor a relation definition exists, the
                        // switch exits and the method returns null.
                        if (fieldDef == null) break;
                        CruxObject referenceable = null;

                        // The reference is resolved on the thread pool and the call waits for it,
                        // so Resolve stays synchronous for the formula engine.
                        Task.Run(async () =>
                        {
                            var reference = Amo.GetValue(fieldDef.Name, "reference") as AmoReference;
                            referenceable = await ServiceInterface.AmoRuntime.ResolveReference(reference);
                        }).Wait();

                        // An empty or unresolved reference still returns metadata for the relation
                        // path, so the formula keeps the expected type.
                        if (referenceable == null)
                            return Result.FromValue(null, Metadata.GetMetadataForRelationAccessor(components, 0));

                        // A path that names only the relation returns the related record's Id.
                        if (components.Length == 1) //Referencing Id
                            return Result.FromValue(referenceable.Id, FormulaUtils.FieldInfoToFieldMetadata(fieldDef));

                        // When the accessor names a model type that differs from the resolved
                        // record's type, the result is null; otherwise resolution continues on the
                        // related record with its own metadata.
                        var actual = firstComponent.ModelType;
                        if (actual == null || actual == referenceable.GetAppMetadataType())
                        {
                            var referencedMetadata = ServiceInterface.MetadataProvider.GetObjectMetadata(referenceable.GetAppMetadataType());
                            return referenceable.ResolveRecursively(ServiceInterface, referencedMetadata, components, 1);
                        }

                        return Result.FromValue(null, FormulaUtils.FieldInfoToFieldMetadata(fieldDef));
                    }
            }

            return Result.FromValue(null);
        }

        /// <summary>
        /// Reloads only the rows whose ids appear in the updated association keys.
        /// </summary>
        private void OnAssociationsUpdated(HashSet<string> keys)
        {
            var fields = Fields.Where(x => keys.Contains(x.Id)).ToList();
            FillFields(fields);
        }
    }
}
