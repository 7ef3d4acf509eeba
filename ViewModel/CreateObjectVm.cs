/*
 * Base for screens that create a new record: it marks the record as new, decides which fields are
 * offered for entry, and handles save and cancel. The actual insert is left to subclasses through
 * InsertToDbAsync. A preset Division__s value is moved into DivisionContext and written back only
 * if the layout holds that field. When the standard object may not be created, the salesforceField
 * flag is locked in both the constructor and SetFieldsValue. Saving runs field checks, then rule
 * checks, then the insert, and closes with true.
 */
using FormulaEngine;
using Shared;
using Shared.Metadata;
using Shared.Salesflow;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ViewModel.Models.Interface;
using ViewModel.Models.MetaData;

namespace ViewModel
{
    public abstract class CreateObjectVm : ObjectViewVm, IEditor
    {
        public IFieldValueProvider CreatedObject => fieldValueProvider;

        private string _header;
        private ICommand _cmdSave;
        private ICommand _cmdCancel;


        public virtual ICollectionView CreateViewFields
        {
            get
            {
                // A new view and filter are built on each read, so the view assigned in
                // SetViewFields is independent of any later read.
                var collectionView = new CollectionViewSource { Source = AllField }.View;
                var source = ServiceInterface.SourcesProvider.CurrentCrmSource;
                collectionView.Filter = item =>
                {
                    // Checks run in order. Unsupported or custom reference fields are dropped
                    // first. RecordTypeId and SalesforceObject fields are then kept even when not
                    // editable on creation. All other fields depend on IsEditableOnCreation for
                    // the current CRM source.
                    if (!(item is Field field))
                    {
                        return false;
                    }

                    // Exclude reference fields that are not supported or are custom
                    if (EnumFieldType.Reference == field.FieldType)
                    {
                        if (!IsSupportedReferenceField(field) || field.IsCustom)
                        {
                            return false;
                        }
                    }

                    if (field.Name?.Equals("RecordTypeId") == true)
                    {
                        return true;
                    }

                    if (field.FieldType == EnumFieldType.SalesforceObject)
                    {
                        return true;
                    }

                    return field.IsEditableOnCreation(source);
                };
                return collectionView;
            }
        }

        protected CreateObjectVm(IFieldValueProvider fieldValueProvider, IViewModelStack viewModelStack,
            SalesflowContext previousContext, IServiceInteractions serviceInteractions)
            : base(fieldValueProvider, viewModelStack, previousContext, serviceInteractions)
        {
            // A non-empty preset Division__s value wins over the user's own division. An empty or
            // missing value falls back to UserInfo.Division.
            var divisionVal = fieldValueProvider.GetValue("Division__s", "string");
            var divisionStr = divisionVal?.ToString();
            DivisionContext = string.IsNullOrEmpty(divisionStr) ? serviceInteractions.UserInfoProvider.UserInfo.Division : divisionStr;
            if (!string.IsNullOrEmpty(divisionStr))
            {
                // Cleared so the field starts empty. SetLayoutFieldsDefaultValue later writes
                // DivisionContext back when the layout has the field.
                fieldValueProvider.SetValue("Division__s", null);
            }

            IsNewRecord = true;

            // When creating the standard object is not allowed, a null or true salesforceField
            // value is made read-only so the user cannot change it.
            if (!ServiceInterface.CustomizationsProvider.CanCreateStandardObject(fieldValueProvider.MetaDataTypeName, false))
            {
                if (salesforceField.FieldValue == null || (salesforceField.FieldValue is bool value && value))
                {
                    salesforceField.IsEditable = false;
                    salesforceField.IsUpdateable = false;
                }
            }

            // Only a confirmed discard closes the screen, with false; choosing to keep editing
            // leaves it open.
            DiscardConfirmation = new DiscardConfirmVm(discard =>
            {
                if (discard)
                {
                    NotifyClose?.Invoke(false);
                }
            })
            {
                Title = Application.Current.Resources["StrUnsavedChanges"]?.ToString(),
                Message = Application.Current.Resources["StrSureDiscardChanges"]?.ToString(),
                DangerLabel = Application.Current.Resources["StrDiscardChanges"]?.ToString(),
                CancelLabel = Application.Current.Resources["StrKeepEditing"]?.ToString()
            };

            CmdSave = new RelayCommand(SaveClicked);
            CmdCancel = new RelayCommand(CancelClicked);
        }

        /// <summary>
        /// Implemented by each subclass to write the record. SaveClicked awaits it before closing.
        /// </summary>
        protected abstract Task InsertToDbAsync();

        protected override void SetTitle(string screenTitle)
        {
            Header = screenTitle ;
        }

        protected override void SetRecordType()
        {
            SetUserSelectedOrDefaultRecordType();
        }

        protected void SetLayoutFieldsDefaultValue()
        {
            var divisionField = AllField.FirstOrDefault(x => x.Name == "Division__s");
            // If the layout has no Division__s field, the value is set to null instead of
            // DivisionContext.
            fieldValueProvider.SetValue("Division__s", (divisionField != null) ? DivisionContext : null);
        }

        protected override void SetFieldsValue()
        {
            base.SetFieldsValue();

            // Same permission check as in the constructor, applied after base.SetFieldsValue has
            // run.
            if (!ServiceInterface.CustomizationsProvider.CanCreateStandardObject(fieldValueProvider.MetaDataTypeName, false))
            {
                if (salesforceField.FieldValue == null || (salesforceField.FieldValue is bool value && value))
                {
                    salesforceField.FieldValue = "False";        // trigger the subscription logic
                    salesforceField.IsEditable = false;
                    salesforceField.IsUpdateable = false;

                    // Deferred through the dispatcher so the change handler runs after the current
                    // field setup finishes. Returning here skips the record-type assignment below.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        HandleSalesforceObjectChanged(salesforceField);
                    });
                    return;
                }
            }

            // True for any record type other than standard and false for standard. A null
            // recordType makes the nullable result null.
            salesforceField.FieldValue = !recordType?.RecordTypeId.Equals("standard");
        }

        protected override void SetViewFields()
        {
            FieldsDetail = CreateViewFields;
        }

        /// <summary>
        /// Each failed check returns without closing. NotifyClose runs only after InsertToDbAsync
        /// has completed.
        /// </summary>
        protected async void SaveClicked(object param)
        {
            if (!ValidateFields())
            {
                return;
            }

            if (!await ValidateRules(true))
            {
                return;
            }

            await InsertToDbAsync();
            NotifyClose?.Invoke(true);
        }

        protected virtual void CancelClicked(object param)
        {
            // IsDirty returns false in this class, so unless a subclass overrides it, cancel
            // closes at once without the discard prompt.
            if (IsDirty())
            {
                DiscardConfirmation.ShowConfirmation = true;
            }
            else
            {
                NotifyClose?.Invoke(false);
            }
        }

        protected virtual bool IsDirty()
        {
            return false;
        }

        public override Mode GetMode()
        {
            return Mode.Create;
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public ICommand CmdSave
        {
            get
            {
                return _cmdSave;
            }
            set
            {
                if (Equals(value, _cmdSave)) return;
                _cmdSave = value;
                OnPropertyChanged("CmdSave");
            }
        }

        public ICommand CmdCancel
        {
            get
            {
                return _cmdCancel;
            }
            set
            {
                if (Equals(value, _cmdCancel)) return;
                _cmdCancel = value;
                OnPropertyChanged("CmdCancel");
            }
        }

        /// <summary>
        /// Creation screens always allow changing the object flag and never count as a detail view.
        /// </summary>
        public bool CanChangeSalesforceObject => true;
        public override bool IsDetailView => false;

        public DiscardConfirmVm DiscardConfirmation { get; }
    }
}
