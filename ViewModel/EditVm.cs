/*
 * Base for edit and create screens of a record: it decides which fields are shown for editing,
 * fills defaults when a record is switched to a CRM object, and routes save and cancel. Two
 * field-value providers are kept, the live one from the base class and an initial snapshot, and
 * formula evaluation reads previous values from the snapshot only in edit mode. Saving runs
 * ValidateFields before handing off to the subclass's SaveClicked, while cancelling either closes
 * at once or shows a discard confirmation, depending on IsDirty. Field setup follows the base
 * order, with CreateFields removing the record-type field and SetFieldsValue applying defaults
 * before the base values.
 */
using Shared;
using Shared.Constants;
using Shared.Models;
using Shared.Models.CoreModel;
using static Shared.Models.CoreModel.Enums;
using Shared.Salesflow;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel.Formula;
using ViewModel.Models.Interface;
using ViewModel.Models.MetaData;
using ViewModel.Salesflow;
using System.Linq;
using FormulaEngine;
using FormulaEngine.Engine;

namespace ViewModel
{
    public abstract class EditVm : ObjectViewVm, IEditor
    {
        /// <summary>
        /// Snapshot of the values at open; only GetFieldValue reads it, for previous values in edit
        /// mode.
        /// </summary>
        private readonly IFieldValueProvider _initialFieldValueProvider;
        /// <summary>
        /// Whether the record was a Salesforce object when the screen opened; fixed for the
        /// screen's life and drives CanChangeSalesforceObject, RemoveRecordTypeField and
        /// SetDefaultValue.
        /// </summary>
        private readonly bool _isInitiallySalesforce;
        /// <summary>
        /// True once CRM defaults are in place; starts true for records that were already
        /// Salesforce objects, so SetDefaultValue never applies defaults to them.
        /// </summary>
        protected bool isDefaultValueSetToObjectFields = false;

        private string _header;

        protected readonly string initialRecordTypeId;

        private ICommand _cmdSave;
        private ICommand _cmdCancel;
        private DiscardConfirmVm _discardConfirmation;

        protected abstract void SaveClicked(object param);

        public ICommand CmdSave
        {
            get => _cmdSave;
            set
            {
                if (Equals(value, _cmdSave)) return;
                _cmdSave = value;
                OnPropertyChanged("CmdSave");
            }
        }

        public ICommand CmdCancel
        {
            get => _cmdCancel;
            set
            {
                if (Equals(value, _cmdCancel)) return;
                _cmdCancel = value;
                OnPropertyChanged("CmdCancel");
            }
        }

        /// <summary>
        /// Builds a new filtered view over AllField on every read; the identifier and sync-error
        /// checks run once when the view is built, not per item. Object-type fields always show,
        /// unsupported or custom reference fields never show, and the rest show if editable under
        /// the current CRM source.
        /// </summary>
        public virtual ICollectionView EditViewFields
        {
            get
            {
                var collectionViewSource = new CollectionViewSource { Source = AllField };

                var hasSalesforceIdentifier = HasSalesforceIdentifier();
                var hasSalesforceSyncError = HasSalesforceSyncError();

                var crmSource = this.ServiceInterface.SourcesProvider.CurrentCrmSource;

                collectionViewSource.View.Filter = (item =>
                {
                    if (!(item is Field field))
                    {
                        return false;
                    }

                    if (field.FieldType == EnumFieldType.SalesforceObject)
                    {
                        return true;
                    }

                    if (EnumFieldType.Reference == field.FieldType)
                    {
                        if (!IsSupportedReferenceField(field) || field.IsCustom)
                        {
                            return false;
                        }

                    }


                    // A record with no Id but a sync error is treated as still being created; e.g.
                    // an empty Id with status SyncError uses IsEditableOnCreation, while a present
                    // Id uses IsEditableOnEdit.
                    if (!hasSalesforceIdentifier && hasSalesforceSyncError)
                    {
                        return field.IsEditableOnCreation(crmSource);
                    }
                    else
                    {
                        return field.IsEditableOnEdit(crmSource);
                    }
                });

                return collectionViewSource.View;
            }
        }

        public override bool IsDetailView => false;

        public bool CanChangeSalesforceObject => !_isInitiallySalesforce;

        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public DiscardConfirmVm DiscardConfirmation
        {
            get => _discardConfirmation;
            set
            {
                if (Equals(value, _discardConfirmation)) return;
                _discardConfirmation = value;
                OnPropertyChanged("DiscardConfirmation");
            }
        }

        /// <summary>
        /// The division context comes from the record's Division__s value and falls back to the
        /// user's division when empty. The record type id is left null when
        /// CurrentCrmSource.IsEvleVex() is true.
        /// </summary>
        protected EditVm(IFieldValueProvider fieldValueProvider, IFieldValueProvider initialFieldValueProvider, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions) : base(fieldValueProvider, viewModelStack, previousContext, serviceInteractions)
        {
            _initialFieldValueProvider = initialFieldValueProvider;

            DivisionContext = fieldValueProvider.GetValue("Division__s", "string")?.ToString();
            if (string.IsNullOrEmpty(DivisionContext))
            {
                DivisionContext = serviceInteractions.UserInfoProvider.UserInfo.Division;
            }

            // The screen closes, with a false refresh flag, only when the user chooses to discard;
            // choosing to keep editing does nothing.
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

            CmdSave = new RelayCommand(SaveRecord);
            CmdCancel = new RelayCommand(CancelClicked);

            _isInitiallySalesforce = fieldValueProvider.IsSalesForce;
            isDefaultValueSetToObjectFields = _isInitiallySalesforce;
            initialRecordTypeId = CurrentCrmSource.IsEvleVex() ? null : fieldValueProvider.GetValue("RecordTypeId", "string")?.ToString();
        }

        protected override void SetTitle(string screenTitle)
        {
            Header = screenTitle;
        }

        /// <summary>
        /// Only records that started as Salesforce objects lose the RecordTypeId field; all others
        /// keep it.
        /// </summary>
        protected virtual void RemoveRecordTypeField()
        {
            if (!_isInitiallySalesforce)
                return;
            Field recordTypeField = AllField?.FirstOrDefault(f => "RecordTypeId".Equals(f.Name));

            if (recordTypeField != null)
            {
                AllField.Remove(recordTypeField);
            }
        }

        protected override void CreateFields()
        {
            base.CreateFields();
            RemoveRecordTypeField();
        }

        /// <summary>
        /// Defaults are set before the base loads values into the fields, and the object-type field
        /// is then synced to the provider's current flag.
        /// </summary>
        protected override void SetFieldsValue()
        {
            SetDefaultValue();
            base.SetFieldsValue();
            salesforceField.FieldValue = fieldValueProvider.IsSalesForce;
        }

        /// <summary>
        /// Applies once, only under the EvleVex source, and only when a record that was not a
        /// Salesforce object at open has since been switched to one. An empty Division__s field
        /// takes DivisionContext, and if that field does not exist the value is set to null.
        /// </summary>
        protected void SetDefaultValue()
        {
            if (_isInitiallySalesforce || !fieldValueProvider.IsSalesForce) return;
            if (!isDefaultValueSetToObjectFields && CurrentCrmSource.IsEvleVex())
            {
                var divisionField = AllField.FirstOrDefault(x => x.Name == "Division__s");
                if (string.IsNullOrEmpty(divisionField?.FieldValue?.ToString()))
                {
                    fieldValueProvider.SetValue("Division__s",
                        divisionField != null ? DivisionContext : null);
                }

                GetObjectCreatableField();
                isDefaultValueSetToObjectFields = true;
            }
        }

        /// <summary>
        /// Skips when an owner is already set; otherwise it looks up the current user on a worker
        /// thread and blocks until that finishes, so the owner is in place before the caller
        /// continues. If no user is found, the owner stays unset.
        /// </summary>
        protected void SetOwnerId()
        {
            if (fieldValueProvider.GetValue(SharedConstants.FIELD_OWNERID_VELRIRIX,
                    "reference") != null)
                return;

            var ownerIdTask =
                System.Threading.Tasks.Task.Run(async () =>
                {
                    var currentUser =
                        (await ServiceInterface.RepoFactory.GetSalesforceUserRepository().GetCurrentUser())
                        ?.AsReferenceObject();
                    if (currentUser != null) fieldValueProvider.SetValue(SharedConstants.FIELD_OWNERID_VELRIRIX, currentUser.ToJson());
                });
            ownerIdTask.Wait();
        }

        protected override void SetViewFields()
        {
            FieldsDetail = EditViewFields;
        }

        /// <summary>
        /// A clean screen closes at once without a refresh flag and a dirty one shows the
        /// confirmation. The base IsDirty returns false, so the prompt appears only when a subclass
        /// overrides it.
        /// </summary>
        protected virtual void CancelClicked(object param)
        {
            if (!IsDirty())
            {
                NotifyClose?.Invoke(false);
            }
            else
            {
                DiscardConfirmation.ShowConfirmation = true;
            }
        }

        protected virtual bool IsDirty()
        {
            return false;
        }

        protected bool HasSalesforceIdentifier()
        {
            return !string.IsNullOrEmpty(fieldValueProvider.GetValue("Id", "string") as string);
        }

        protected bool HasSalesforceSyncError()
        {
            return fieldValueProvider.GetRecordSyncStatus().Equals(RecordSyncStatus.SyncError);
        }

        private void SaveRecord(object param)
        {
            if (!ValidateFields())
            {
                return;
            }

            SaveClicked(param);
        }

        /// <summary>
        /// Edit mode means a Salesforce object in Synced status; any other status, including
        /// SyncError, counts as create mode for formulas.
        /// </summary>
        protected bool IsEditingCrmObject()
        {
            return fieldValueProvider.IsSalesForce && fieldValueProvider.GetRecordSyncStatus().Equals(RecordSyncStatus.Synced);
        }

        public override FormulaEngine.Mode GetMode()
        {
            return IsEditingCrmObject() ? FormulaEngine.Mode.Edit : FormulaEngine.Mode.Create;
        }

        /// <summary>
        /// Metadata is looked up by field name in metadataObj.Fields. Previous values come from the
        /// initial snapshot in edit mode; in create mode, or for current values, the live provider
        /// is used.
        /// </summary>
        public override Result GetFieldValue(string fieldName, bool isPreviousValue)
        {
            FieldMetadata metadata =
                FormulaUtils.FieldInfoToFieldMetadata(metadataObj.Fields[fieldName]);
            if (isPreviousValue && GetMode() == FormulaEngine.Mode.Edit)
            {
                var value = _initialFieldValueProvider.GetValue(fieldName);
                return Result.FromValue(value, metadata);
            }
            else
            {
                var value = fieldValueProvider.GetValue(fieldName);
                return Result.FromValue(value, metadata);
            }
        }
    }
}
