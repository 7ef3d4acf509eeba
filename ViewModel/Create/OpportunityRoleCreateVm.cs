/*
 * Runs a small create/edit form for one opportunity contact role, wrapping an OpportunityRoleLite
 * in OpportunityRoleModel. It builds its three fields (contact, role and primary flag) by hand
 * from metadata rather than from a layout, and the role becomes required while the primary flag is
 * true. The contact is chosen in a reference picker pushed onto the view stack; the picker writes
 * a JSON reference back and the field values are refreshed. The owning form reads Base and calls
 * Validate. Deleting only flags Base and closes through NotifyClose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Shared;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Model;
using Shared.Salesflow;
using ViewModel.Models.MetaData;
using ViewModel.ReferencePicker;

namespace ViewModel.Create {
    public class OpportunityRoleCreateVm : CreateObjectVm {
        private readonly IVelririxLogger _log;
        /// <summary>
        /// Drives the delete-confirmation prompt; CmdConfirmDelete sets it and CmdCancelDelete
        /// clears it.
        /// </summary>
        private bool _showConfirmation;
        private ICommand _cmdDelete;
        private ICommand _cmdConfirmDelete;
        private ICommand _cmdCancelDelete;

        public string Label { get; }
        public bool CanDelete { get; }

        /// <summary>
        /// This setter, like the other two command setters, raises a change only when a different
        /// command instance is assigned.
        /// </summary>
        public ICommand CmdDelete {
            get => _cmdDelete;
            set {
                if (Equals(value, _cmdDelete)) {
                    return;
                }
                _cmdDelete = value;
                OnPropertyChanged(nameof(CmdDelete));
            }
        }

        public ICommand CmdConfirmDelete {
            get => _cmdConfirmDelete;
            set {
                if (Equals(value, _cmdConfirmDelete)) {
                    return;
                }
                _cmdConfirmDelete = value;
                OnPropertyChanged(nameof(CmdConfirmDelete));
            }
        }

        public ICommand CmdCancelDelete {
            get => _cmdCancelDelete;
            set {
                if (Equals(value, _cmdCancelDelete)) {
                    return;
                }
                _cmdCancelDelete = value;
                OnPropertyChanged(nameof(CmdCancelDelete));
            }
        }

        public bool ShowConfirmation {
            get => _showConfirmation;
            set {
                _showConfirmation = value;
                OnPropertyChanged(nameof(ShowConfirmation));
            }
        }
        
        /// <summary>
        /// The role instance passed in, edited through the model; OpportunityCreateVm reads it back
        /// on save.
        /// </summary>
        public OpportunityRoleLite Base { get; }

        public override SalesflowContext CurrentSalesflowContext => new(PreviousSalesflowContext, Shared.Salesflow.Context.Mode.Create, new Shared.Salesflow.Context.ModelObject(Base));
        /// <summary>
        /// Null if fieldValueProvider is anything other than an OpportunityRoleModel.
        /// </summary>
        public string Name => (fieldValueProvider as OpportunityRoleModel)?.Name;

        /// <summary>
        /// isNew sets IsNewRecord, picks the add or edit label, and allows deletion only for
        /// existing roles.
        /// </summary>
        public OpportunityRoleCreateVm(string division, OpportunityRoleLite role, string name, string primaryContact, bool isNew, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceProvider) : base(new OpportunityRoleModel(role, name, primaryContact), viewModelStack, previousContext, serviceProvider) {
            IsNewRecord = isNew;
            _log = serviceProvider.LogFactory.Create<OpportunityRoleCreateVm>(this);
            DivisionContext = division;
            Label = Application.Current.Resources[isNew ? "Oppty_AddRole" : "Oppty_EditRole"]?.ToString();
            Base = role;
            CanDelete = !isNew;
            // Deleting removes nothing here: it sets Base.IsDeleted and closes with true.
            CmdDelete = new RelayCommand(x => {
                Base.IsDeleted = true;
                NotifyClose?.Invoke(true);
            });
            CmdConfirmDelete = new RelayCommand(x => { ShowConfirmation = true; });
            CmdCancelDelete = new RelayCommand(x => { ShowConfirmation = false; });
        }

        protected override void CreateFields() {
            // The contact field is renamed "Contact_velririx", so its value is read and written
            // under that name, including by the reference picker, which uses field.Name.
            FieldInfo info = metadataObj.Fields[SharedConstants.FIELD_CONTACT];
            info.Name = "Contact_velririx";
            List<Field> fields = new() {
                new Field(info, new LayoutElement() {
                    SectionOrder = 0,
                    TabOrder = 0,
                    Label = $"{Application.Current.Resources["Oppty_Contact"]}",
                    Editable = true,
                    Required = true
                }, true)
            };
            // TabOrder 0, 1 and 2 fix the display order as contact, role, primary. Role's picklist
            // values come straight from metadata.
            FieldInfo roleInfo = metadataObj.Fields["Role"];
            roleInfo.Name = "Role";
            Field roleField = new Field(roleInfo, new LayoutElement() {
                SectionOrder = 0,
                TabOrder = 1,
                Label = Application.Current.Resources["Oppty_Role"]?.ToString(),
                Editable = true,
                PicklistValues = roleInfo.PicklistValues,
                Required = false
            }, true);
            fields.Add(roleField);
            FieldInfo primaryInfo = metadataObj.Fields["IsPrimary"];
            primaryInfo.Name = "IsPrimary";
            Field primaryField = new Field(primaryInfo, new LayoutElement() {
                SectionOrder = 0,
                TabOrder = 2,
                Label = Application.Current.Resources["Oppty_PrimaryContact"]?.ToString(),
                Editable = true,
                Required = true
            }, true);
            fields.Add(primaryField);

            // Any property change on the primary field re-evaluates Role's required flag. The `is
            // true` test treats null as false: ticking primary makes Role required, and unticking
            // or clearing it does not.
            primaryField.PropertyChanged += (sender, args) => {
                roleField.ForceRequired(primaryField.FieldValue is true);
            };

            // These fields are built here rather than by base.CreateFields, so the general change
            // handler has to be attached by hand.
            foreach (Field f in fields) {
                f.PropertyChanged += FieldsPropertyChangedHandler;
            }

            // AllField is replaced outright, so only these three fields appear; no layout field
            // such as salesforceField is included.
            AllField = new ObservableCollection<Field>(fields);
        }

        protected override void SetFieldsValue() {
            base.SetFieldsValue();
            // Division__s is written only when a division was given, and after the base pass so
            // that pass cannot overwrite it.
            if (!string.IsNullOrEmpty(DivisionContext)) {
                fieldValueProvider.SetValue("Division__s", DivisionContext);
            }
        }

        protected override async Task InsertToDbAsync() {
        }
        
        /// <summary>
        /// A non-Field parameter throws ArgumentException. The picker offers only the field's
        /// ReferenceTo types and is titled with the StrContacts resource.
        /// </summary>
        protected override void OnReferenceClicked(object param) {
            if (param is not Field field) {
                throw new ArgumentException("Parameter should be a Field", nameof(param));
            }

            IEnumerable<string> types = field.ReferenceTo;

            CxReferencePickerVm cxReferencePickerVm = new(DivisionContext, ServiceInterface, ViewModelStack, CurrentSalesflowContext, 
                types, Application.Current.Resources["StrContacts"]?.ToString(), null, null, null);
            // The picker is popped on every close; a null bundle or a missing reference object
            // leaves the field unchanged.
            cxReferencePickerVm.NotifyClose += bundle => {
                ViewModelStack.Pop(false);
                if (bundle?.ReferenceObject is not null) {
                    // The reference is stored as a JObject holding identifier, type and label.
                    // SetFieldsValue then re-runs so the fields show the new value, and
                    // Division__s is applied again.
                    fieldValueProvider.SetValue(field.Name, new Newtonsoft.Json.Linq.JObject() {
                        ["identifier"] = bundle.ReferenceObject.GetIdentifier(),
                        ["type"] = bundle.ReferenceObject.GetReferenceObjectType(),
                        ["label"] = bundle.ReferenceObject.DisplayLabel
                    } as Newtonsoft.Json.Linq.JToken);
                    SetFieldsValue();
                }
            };
            ViewModelStack.Push(cxReferencePickerVm);
            cxReferencePickerVm.Init();
        }
        /// <summary>
        /// Public entry so that OpportunityCreateVm can check this sub-form before running its own
        /// validation.
        /// </summary>
        public bool Validate() {
            return ValidateFields();
        }
    }
}
