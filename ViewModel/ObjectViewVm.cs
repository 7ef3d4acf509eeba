/*
 * Base view model for record screens that turns object metadata and a chosen record type into an
 * ordered list of Field items. It fills those items from an IFieldValueProvider and writes user
 * edits back through property-changed handlers. CreateView runs the fixed sequence Reset,
 * SetRecordType, CreateFields, SetFieldsValue, SetViewFields, then marks the view created so that
 * only later edits reach the provider; record-type and Salesforce-association changes rerun the
 * same sequence. Dependent picklists follow their controlling fields, reference fields resolve
 * display names in the background and open a picker when clicked, and the class also serves as the
 * formula engine's accessor resolver. In non-detail views a validation engine reruns rules about
 * one second after the last field change, and Unlink tears down subscriptions, commands and
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using System.Windows.Input;
using FormulaEngine;
using FormulaEngine.Engine;
using LocalizedResources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Shared.Salesflow;
using ViewModel.Api;
using ViewModel.Formula;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.Interface;
using ViewModel.Models.MetaData;
using ViewModel.ReferencePicker;
using ViewModel.Validation;
using ValidationRule = ViewModel.Validation.ValidationRule;

namespace ViewModel
{
	public abstract class ObjectViewVm : SalesflowAwareVm, IAccessorResolver
	{
		private readonly IVelririxLogger _logger;

		/// <summary>
		/// Backing list for AllField; it is rebuilt by CreateFields, cleared by Reset, and read by
		/// UnlinkEvents to detach each field's handler.
		/// </summary>
		private ObservableCollection<Field> _allField;

		/// <summary> This is used to display sendTOSalesForce in the create FieldsDetail.</summary>
		protected Field salesforceField;

		/// <summary>
		/// View over the fields that the concrete class builds in SetViewFields; ValidateFields
		/// iterates this view rather than AllField, so fields the view leaves out are not
		/// validated.
		/// </summary>
		private ICollectionView _fieldsDetail;

		/// <summary>
		/// Source and sink of the record's values: SetFieldsValue reads from it, while
		/// FieldsPropertyChangedHandler and the picklist and record-type setters write to it.
		/// </summary>
		public IFieldValueProvider fieldValueProvider;

		/// <summary>
		/// Loaded once in the constructor from the provider's metadata type name; supplies record
		/// types, field definitions and validation rules.
		/// </summary>
		protected MetadataObject metadataObj;
		/// <summary>
		/// Chosen by one of the Set…RecordType methods; its Layout decides which fields are built.
		/// It is null after Reset until a record type is chosen again.
		/// </summary>
		protected RecordType recordType;
		/// <summary>
		/// Field definitions that go with recordType, either the full metadata fields or the
		/// standard metadata fields; layout keys are looked up in it by FieldInfoToField.
		/// </summary>
		protected IReadOnlyDictionary<string, FieldInfo> fields;

		public FormulaSummary FormulaSummary;

		private ICommand _textChangedCommand;
		private ICommand _cmdComboBoxOpen;
		private ICommand _cmdPickListSelectionChanged;
		private ICommand _urlClickedCommand;
		private ICommand _referenceClickedCmd;
		private ICommand _loadedCmd;
		private ICommand _checkedChangedCommand;

		/// <summary>
		/// Callback for the hosting screen; it is not invoked anywhere in this class.
		/// </summary>
		public Action<bool> NotifyClose;

		public abstract bool IsDetailView { get; }

		private bool _isViewCreated;

		protected ObjectViewVm(IFieldValueProvider fieldValueProvider, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions) : base (serviceInteractions, viewModelStack, previousContext)
		{
			// The logger only records URL launch failures in OnUrlClicked.
			_logger = serviceInteractions.LogFactory.Create<ObjectViewVm>(this);
			this.fieldValueProvider = fieldValueProvider;
			CheckedChangedCommand = new RelayCommand(OnCheckedChanged);
			TextChangedCommand = new RelayCommand(OnTextChanged);
			CmdComboBoxOpen = new RelayCommand(OnComboBoxOpen);
			CmdPickListSelectionChanged = new RelayCommand(OnPickListSelectionChanged);
			UrlClickedCommand = new RelayCommand(OnUrlClicked);
			// The CanExecute delegate lets the UI disable reference navigation for fields that
			// IsReferenceFieldClickable rejects, which only happens in the detail view.
			ReferenceClickedCmd = new RelayCommand(OnReferenceClicked, field => IsReferenceFieldClickable(field as Field));
			LoadedCmd = new RelayCommand(OnLoaded);
			CompanyName = serviceInteractions.CustomizationsProvider.GetCompanyName();
			// The resource string is used as a format pattern with the company name as argument
			// {0}; if the resource is missing, string.Format receives a null format.
			SalesforceObjectName = string.Format(Application.Current.Resources["StrSendToSalesforce"]?.ToString(), CompanyName);
			// This synthetic checkbox always heads the field list (CreateFields inserts it at
			// index 0). Its value decides whether the record is tied to Salesforce, and it can
			// only be toggled when the provider itself is not a Salesforce record.
			salesforceField = new Field(EnumFieldType.SalesforceObject, "SalesforceObject")
			{
				TabOrder = 0,
				SectionOrder = 0,
				SectionHeading = string.Empty,
				Name = "SalesforceFieldUi",
				LabelText = SalesforceObjectName,
				IsNillable = true,
				IsCreateable = true,
				IsUpdateable = !fieldValueProvider.IsSalesForce,
				IsEditable = !fieldValueProvider.IsSalesForce
			};
			// Metadata is fetched once here; every later record-type switch reuses this same
			// object.
			metadataObj = MetaDataApi.Instance.MetaDataProvider.GetObjectMetadata(fieldValueProvider.MetaDataTypeName);
			StickyMessage = new StickyMessageVm();
			_objectValidationError = new ObjectValidationErrorVm();
			IsEnabled = true;
			IsEditEnabled = true;
			CurrentCrmSource = ServiceInterface.SourcesProvider.CurrentCrmSource;
			// FormulaSummary is shared with the validation engine, and ClearValidationErrors
			// resets its rule summary.
			FormulaSummary = new FormulaSummary(ServiceInterface);
		}

		/// <summary>List of fields that would be displayed in the view.</summary>
		protected ObservableCollection<Field> AllField
		{
			// The setter raises change notification, so replacing the collection rebinds the view,
			// while Clear on the existing collection only raises collection events.
			get => _allField;
			set
			{
				_allField = value;
				OnPropertyChanged("AllField");
			}
		}

		/// <summary>Variable used to hold currently loaded Object details.</summary>
		public ICollectionView FieldsDetail
		{
			get => _fieldsDetail;
			set
			{
				_fieldsDetail = value;
				OnPropertyChanged("FieldsDetail");
			}
		}

		public string SalesforceObjectName { get; set; }

		public string ObjectMetadataTypeName => fieldValueProvider.MetaDataTypeName;

		/// <summary>Indicates if disabling individual fields via <see cref="DisabledFields"/> array is supported or not.</summary>
		public bool SupportsDisablingFields { get; protected set; }

		/// <summary>API field names of all the fields that should be marked as read-only.</summary>
		/// <remarks>An empty array means that no fields should be read-only. A null array means that all fields should be set to read-only.</remarks>
		public string[] DisabledFields { get; protected set; }

		public ICommand CheckedChangedCommand
		{
			get => _checkedChangedCommand;
			private set
			{
				if (Equals(_checkedChangedCommand, value))
				{
					return;
				}

				_checkedChangedCommand = value;
				OnPropertyChanged("CheckedChangedCommand");
			}
		}

		public ICommand TextChangedCommand
		{
			get => _textChangedCommand;
			set
			{
				if (Equals(value, _textChangedCommand))
				{
					return;
				}

				_textChangedCommand = value;
				OnPropertyChanged("TextChangedCommand");
			}
		}

		public ICommand CmdComboBoxOpen
		{
			get => _cmdComboBoxOpen;
			set
			{
				if (Equals(value, _cmdComboBoxOpen))
				{
					return;
				}

				_cmdComboBoxOpen = value;
				OnPropertyChanged("CmdComboBoxOpen");
			}
		}

		public ICommand CmdPickListSelectionChanged
		{
			get => _cmdPickListSelectionChanged;
			set
			{
				if (Equals(value, _cmdPickListSelectionChanged))
				{
					return;
				}

				_cmdPickListSelectionChanged = value;
				OnPropertyChanged("CmdPickListSelectionChanged");
			}
		}

		public ICommand UrlClickedCommand
		{
			get => _urlClickedCommand;
			set
			{
				if (Equals(value, _urlClickedCommand))
				{
					return;
				}

				_urlClickedCommand = value;
				OnPropertyChanged("UrlClickedCommand");
			}
		}

		public ICommand ReferenceClickedCmd
		{
			get => _referenceClickedCmd;
			set
			{
				if (Equals(value, _referenceClickedCmd))
				{
					return;
				}

				_referenceClickedCmd = value;
				OnPropertyChanged("ReferenceClickedCmd");
			}
		}

		public ICommand LoadedCmd
		{
			get => _loadedCmd;
			set
			{
				if (Equals(value, _loadedCmd))
				{
					return;
				}

				_loadedCmd = value;
				OnPropertyChanged("LoadedCmd");
			}
		}

		/// <summary>
		/// Set by the concrete class; this base class does not read it.
		/// </summary>
		public bool IsNewRecord { get; protected set; }

		/// <summary>
		/// Falls back to the literal "required" when the resource is absent.
		/// </summary>
		public string StrRequired => Application.Current.Resources["StrRequired"]?.ToString() ?? "required";

		/// <summary>
		/// Tracks the division setting for this object.
		/// </summary>
		public string DivisionContext { get; set; }

		#region View model state
		/// <summary>
		/// Whether or not the view has been created based on the fields in the object.
		/// </summary>
		protected bool IsViewCreated
		{
			// Read by FieldsPropertyChangedHandler, which ignores field changes while this is
			// false so that the initial population is not written back to the provider.
			get => _isViewCreated;
			set
			{
				// OnViewCreated runs on every change of value, both when CreateView sets it true
				// and when Reset sets it false, so overrides should check IsViewCreated.
				if (_isViewCreated != value)
				{
					_isViewCreated = value;
					OnViewCreated();
				}
			}
		}
		#endregion

		public StickyMessageVm StickyMessage { get; }

		/// <summary>
		/// Stays null in detail views and when the metadata has no validation rules; ValidateRules
		/// then passes without checks.
		/// </summary>
		protected ValidationEngine ValidationEngine { get; private set; }

		private bool _isEnabled;
		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				_isEnabled = value;
				OnPropertyChanged(nameof(IsEnabled));
			}
		}
		
		private bool _isEditEnabled;
		public bool IsEditEnabled
		{
			get => _isEditEnabled;
			set
			{
				_isEditEnabled = value;
				OnPropertyChanged(nameof(IsEditEnabled));
			}
		}
		
		public Source CurrentCrmSource { get; }

		/// <summary>
		/// Called once the view has been created (but not yet connected to the view model).
		/// </summary>
		protected virtual void OnViewCreated()
		{
		}
		
		public string CompanyName { get; }

		/// <summary>
		/// Encapsulates the validation error containing all validation errors.
		/// </summary>
		public ObjectValidationErrorVm ObjectValidationError
		{
			get => _objectValidationError;
			protected set
			{
				_objectValidationError = value;
				OnPropertyChanged(nameof(ObjectValidationError));
			}
		}

		/// <summary>
		/// API names of fields currently showing rule errors, so ClearValidationErrors can clear
		/// just those fields.
		/// </summary>
		private readonly HashSet<string> _currentErrorFields = new HashSet<string>();
		private ObjectValidationErrorVm _objectValidationError;
		/// <summary>
		/// Removal actions for handlers that SetDependentPicklistValue attaches as local functions,
		/// which cannot be detached by name; only Unlink runs them, Reset does not.
		/// </summary>
		private List<Action> _unlinkActions = new List<Action>();
		/// <summary>
		/// Record ids of references resolved by SetReferenceFieldValueAsync; cleared on every
		/// Reset.
		/// </summary>
		protected HashSet<string> ReferenceObjectIds = new HashSet<string>();
		
		protected void UpdateLanguage(object sender, PropertyChangedEventArgs e)
        {
			// Only a language switch re-runs the label step for each field; other LanguageManager
			// property changes are ignored.
			if (e.PropertyName == "Language")
			{
				foreach (var field in AllField)
				{
					AddRequiredToLabel(field);
				}
			}
		}
		/// <summary>Reinstantiate variables.</summary>
		protected void Reset()
		{
			// Detaching the handlers first keeps the fields being cleared from writing back to the
			// provider or reacting to language changes.
			UnlinkEvents();

			recordType = null;
			AllField?.Clear();
			fields = null;
			// Setting this false re-arms the guard in FieldsPropertyChangedHandler and triggers
			// OnViewCreated.
			IsViewCreated = false;
			ReferenceObjectIds.Clear();
		}

		protected virtual void OnLoaded(object param)
		{
		}
		
		/// <summary> Populate Allfield with properties from metadataObj.</summary>
		public void CreateView(string screenTitle = null)
		{
			// Reset also removes the language subscription, so the subscription added at the end
			// of this method stays single even when CreateView runs repeatedly.
			Reset();

			if (screenTitle != null)
			{
				SetTitle(screenTitle);
			}

			// The order matters: CreateFields needs recordType and fields from this step,
			// SetFieldsValue needs AllField, and SetViewFields needs the filled values.
			SetRecordType();
			CreateFields();
			SetFieldsValue();
			SetViewFields();

			// Marked only after population, so values set while filling fields are not echoed back
			// to the provider by FieldsPropertyChangedHandler.
			IsViewCreated = true;

			// Rule validation is only wired up for editable screens, and only when the metadata
			// defines at least one rule.
			if (!IsDetailView)
			{
				var rules = GetValidationRules();
				if (rules != null && rules.Any())
				{
					InitializeValidationEngine(rules);
				}
			}
            
			//Update language from resource
			LanguageManager.Instance.PropertyChanged += UpdateLanguage;
		}

		/// <summary> To be override by the class.</summary>
		protected virtual void SetTitle(string screenTitle)
		{
		}

		/// <summary> To be override by the class.</summary>
		protected abstract void SetViewFields();

		/// <summary>
		/// Gets the record type for the object.
		/// </summary>
		protected virtual void SetRecordType()
		{
			// A record that comes from Salesforce uses its own RecordTypeId, or the master type
			// when none matches; any other record uses the standard metadata.
			if (fieldValueProvider.IsSalesForce)
			{
				SetUserSelectedOrMasterRecordType();
			}
			else
			{
				SetStandardRecordType();
			}
		}
		
		//Generate fields from Metadata
		protected List<Field> GetLayoutFields()
		{
			var fieldList = new List<Field>();
			// Percent suffixes are removed only for read-only display, for example the label
			// "Discount (%)" becomes "Discount".
			var removePercentSymbol = IsDetailView;

			fieldList.AddRange(recordType.Layout.Select(layoutElement =>
			{
				// A layout key that has no field definition skips the label change here, but
				// FieldInfoToField still indexes fields with it.
				if (removePercentSymbol && fields.TryGetValue(layoutElement.Key, out var fieldInfo))
				{
					if (fieldInfo.DataType == "percent")
					{
						layoutElement.Value.Label = layoutElement.Value.Label.Replace("(%)", string.Empty).Trim();
					}
				}
				return FieldInfoToField(layoutElement.Key, layoutElement.Value);
			}));

			// Sorting by SectionOrder and then TabOrder groups each section's fields together,
			// which CreateFields relies on when it places section headers.
			return RemoveUnsupportedType(fieldList.OrderBy(field => field.SectionOrder).ThenBy(field => field.TabOrder).ToList());
		}

		private static List<Field> RemoveUnsupportedType(List<Field> fieldList)
		{
			// Encrypted string fields are dropped from layouts entirely, so they never get values
			// or validation.
			fieldList.RemoveAll(f => f.FieldType == EnumFieldType.EncryptedString);
			return fieldList;
		}

		/// <summary>
		/// Removes fields that cannot be accessed given the current object-context division setting.
		/// </summary>
		/// <param name="fieldList">List to filter.</param>
		protected List<Field> FilterDivisionFields(List<Field> fieldList)
		{
			// Filtering applies only when a division map exists, a division context is set and
			// that context is in the map; otherwise the list is returned unchanged.
			Dictionary<string, int> divisionMap;
			if ((divisionMap = ServiceInterface.MetadataProvider.DivisionMap) != null
				&& !string.IsNullOrEmpty(DivisionContext)
				&& divisionMap.TryGetValue(DivisionContext, out var divisionIndex))
			{
				// UsedBy holds one character per division and a field is kept when it has no
				// UsedBy or a '1' at the division's index. For example, with index 1, UsedBy "110"
				// is kept, "101" is dropped, and "1" is dropped because it is too short.
				return fieldList.Where(x => string.IsNullOrEmpty(x.UsedBy) || (x.UsedBy.Length > divisionIndex && x.UsedBy[divisionIndex] == '1')).ToList();
			}
			else
			{
				return fieldList;
			}
		}

		/// <summary>
		/// Removes fields that cannot be accessed given the current object-context division setting.
		/// </summary>
		/// <param name="fieldList">List to filter.</param>
		protected IReadOnlyDictionary<string, FieldInfo> FilterDivisionFields(IReadOnlyDictionary<string, FieldInfo> fieldList)
		{
			Dictionary<string, int> divisionMap;
			if ((divisionMap = ServiceInterface.MetadataProvider.DivisionMap) != null
				&& !string.IsNullOrEmpty(DivisionContext)
				&& divisionMap.TryGetValue(DivisionContext, out var divisionIndex))
			{
				// Same rule as the list overload; a new dictionary is built only when filtering
				// applies, otherwise the caller's dictionary is returned as is.
				return fieldList
					.Where(x => string.IsNullOrEmpty(x.Value.UsedBy) || (x.Value.UsedBy.Length > divisionIndex && x.Value.UsedBy[divisionIndex] == '1'))
					.ToDictionary(x => x.Key, x => x.Value);
			}
			else
			{
				return fieldList;
			}
		}

		/// <summary>
		/// Returns null before a record type has set fields.
		/// </summary>
		protected IReadOnlyDictionary<string, FieldInfo> GetObjectCreatableField()
		{
			if (fields == null)
			{
				return null;
			}

			// A layout's Creatable flag can make a field creatable even when its definition is
			// not, for example layout true with definition false is kept; a field missing from the
			// layout depends only on its definition.
			return FilterDivisionFields(fields)
				.Where(x => recordType.Layout.TryGetValue(x.Key, out var layoutElement)
				            ? layoutElement.Creatable.GetValueOrDefault() || x.Value.Createable
				            : x.Value.Createable)
				.ToDictionary(x => x.Key, x => x.Value);
		}
		
		/// <summary> To be override by the class.</summary>
		protected virtual void CreateFields()
		{
			// Division filtering runs after layout ordering, so header placement below works on
			// the visible fields only.
			var fieldList = FilterDivisionFields(GetLayoutFields());
			// Grouping yields each distinct heading once, so each section receives at most one
			// header.
			foreach (var section in fieldList.GroupBy(f => new { f.SectionHeading }).Distinct())
			{
				if (!string.IsNullOrEmpty(section.Key.SectionHeading))
				{
					// Look for tab with section header.
					var tabSectionIndex = fieldList.FindIndex(field => field.SectionHeading == section.Key.SectionHeading);
					if (-1 != tabSectionIndex)
					{
						// Insert tab with section header.
						fieldList.Insert(tabSectionIndex, new Field(EnumFieldType.Section, "Section")
						{
							TabOrder = 0,
							SectionOrder = fieldList[tabSectionIndex].SectionOrder,
							SectionHeading = fieldList[tabSectionIndex].SectionHeading,
							IsCreateable = fieldList[tabSectionIndex].SectionHeading != "System Information",
							IsEditable = fieldList[tabSectionIndex].SectionHeading != "System Information",
							IsUpdateable = fieldList[tabSectionIndex].SectionHeading != "System Information",
							FieldValue = fieldList[tabSectionIndex].SectionHeading
						});
					}
				}
			}

			// The Salesforce association field is placed before every section, ahead of the first
			// header.
			fieldList.Insert(0, salesforceField);
			AllField = new ObservableCollection<Field>(fieldList);
		}

		/// <summary> To be override by the class.</summary>
		protected virtual void SetFieldsValue()
		{
			// Any field type that has no case here throws ArgumentOutOfRangeException, so a new
			// EnumFieldType needs a case added, even an empty one.
			foreach (var field in AllField)
			{
				switch (field.FieldType)
				{
					case EnumFieldType.Double:
						var doubleValue = fieldValueProvider.GetValue(field.Name, field.StrFieldType);
						if (doubleValue != null)
						{
							var precision = field.Scale;
							// Builds a fixed decimal format from the field's Scale, for example
							// Scale 2 gives "{0:0.00}", so 3.14159 is shown as "3.14" and Scale 0
							// gives "{0:0.}".
							var format = "{0:0." + new string('0', precision) + "}";
							field.FieldValue = string.Format(format, doubleValue);
						}

						break;
					case EnumFieldType.String:
					case EnumFieldType.TextArea:
					case EnumFieldType.Email:
					case EnumFieldType.Url:
					case EnumFieldType.Phone:
					case EnumFieldType.Int: // SalesForce Int; don't use it for calculation, eg: age pill
					case EnumFieldType.Currency:
					case EnumFieldType.Percent:
					case EnumFieldType.Boolean:
					case EnumFieldType.CheckBox:
					case EnumFieldType.UserCreatedEmailList:
						var textObject = fieldValueProvider.GetValue(field.Name, field.StrFieldType);
						if (textObject != null)
						{
							field.FieldValue = textObject;
						}

						break;
					case EnumFieldType.Date:
						// The cast requires the provider to return a DateTime or null for date
						// fields; the time part is dropped.
						var dateValue = (DateTime?) fieldValueProvider.GetValue(field.Name, field.StrFieldType);
						field.FieldValue = dateValue?.Date;
						break;
					case EnumFieldType.DateTime:
						var dateTimeValue = (DateTime?) fieldValueProvider.GetValue(field.Name, field.StrFieldType);
						field.FieldValue = dateTimeValue;
						break;
					case EnumFieldType.Time:
						var timeValue = fieldValueProvider.GetValue(field.Name, field.StrFieldType);
						field.FieldValue = timeValue;
						break;
					case EnumFieldType.Reference:
						// The lookup is started without being awaited, so the loop continues while
						// the display name arrives later from the background task.
						SetReferenceFieldValueAsync(field);
						break;
					case EnumFieldType.ComboBox:
						var comboBoxValue = fieldValueProvider.GetValue(field.Name, field.StrFieldType)?.ToString();
						field.FieldValue = comboBoxValue;
						break;
					case EnumFieldType.PickList:
						if (field.IsDependentPickList)
						{
							SetDependentPicklistValue(field);
						}
						else
						{
							SetPicklistValue(field);
						}

						break;
					case EnumFieldType.MultiPickList:
						if (field.IsDependentPickList)
						{
							SetDependentPicklistValue(field);
						}
						else
						{
							SetMultiPicklistValue(field);
						}

						break;
					case EnumFieldType.EmailGroup:
						// Each email becomes a child Field that carries the group's label choices;
						// without a List<Email> value the group keeps its existing value.
						if (fieldValueProvider.GetValue(field.Name, field.StrFieldType) is List<Email> emailList)
						{
							var items = new List<Field>();
							foreach (var mail in emailList)
							{
								var emailField = new Field(EnumFieldType.EmailGroupItem, "EmailGroupItem")
								{
									LabelText = mail.GetLabel(),
									PickListLabels = field.PickListLabels?.ToList()
								}; 
								emailField.FieldValue = mail.GetEmailValue();
								items.Add(emailField);
							}
							field.FieldValue = items;
						}
						break;
					case EnumFieldType.PhoneGroup:
						// Same as the email group: each phone becomes a child Field, and
						// FieldsPropertyChangedHandler later turns these children back into Phone
						// objects.
						if (fieldValueProvider.GetValue(field.Name, field.StrFieldType) is List<Phone> phoneList)
						{
							var items = new List<Field>();
							foreach (var phone in phoneList)
							{
								var phoneField = new Field(EnumFieldType.PhGroupItem, "PhGroupItem")
								{
									LabelText = phone.GetLabel(), 
									PickListLabels = field.PickListLabels?.ToList()
								};
								phoneField.FieldValue = phone.GetPhoneNumber();
								items.Add(phoneField);
							}
							field.FieldValue = items;
						}
						break;
                    default:
						throw new ArgumentOutOfRangeException();
                    case EnumFieldType.ReferenceMultiple:
						break;
                    case EnumFieldType.Location:
						break;
                    case EnumFieldType.EncryptedString:
						break;
                    case EnumFieldType.SfEventDetailLink:
						break;
                    case EnumFieldType.Blank:
						break;
                    case EnumFieldType.SingleClickView:
						break;
                    case EnumFieldType.ContactPhone:
						break;
                    case EnumFieldType.ContactEmail:
						break;
                    case EnumFieldType.ContactAddress:
						break;
                    case EnumFieldType.FieldGroup:
						break;
                    case EnumFieldType.SectionView:
						break;
                    case EnumFieldType.Section:
						break;
                    case EnumFieldType.SalesforceObject:
						break;
                    case EnumFieldType.SalesforceAttendeesList:
						break;
				}
			}
		}

		protected virtual void SetPicklistValue(Field field)
		{
			// The stored value is matched against item values, not labels, using a case-sensitive
			// comparison.
			var selected = fieldValueProvider.GetValue(field.Name, field.StrFieldType)?.ToString();
			var item = field.PickListValues?.FirstOrDefault(p => p.Value?.Equals(selected) ?? false);
			if (item != null)
			{
				field.FieldValue = item;
			}

			// add to pick list if item does not exist
			if (item == null && !string.IsNullOrWhiteSpace(selected))
			{
				var displayLabel = selected;
				if("RecordTypeId".Equals(field.Name, StringComparison.OrdinalIgnoreCase)
					&& metadataObj.RecordTypes.ContainsKey(selected))
				{
					displayLabel = metadataObj.RecordTypes[selected].Name; // recordType needs display name
				}

				var newItem = new PickListItem()
				{
					Value = selected,
					IsActive = true,
					LabelText = displayLabel
				};
				field.PickListValues.Add(newItem);
				field.FieldValue = newItem;
			}

			// Edit screens get a leading none or select entry; detail screens show the value as it
			// is.
			if (!IsDetailView)
			{
				InsertNoneOrSelectIntoPickListItems(field);

				// let user must select one if no selected
				if (field.FieldValue == null)
				{
					// A required field starts on the default item, or null when none is marked
					// default; an optional field starts on index 0, which is the none entry just
					// inserted.
					var initValue = field.IsRequired ? field.PickListValues.FirstOrDefault(p => p.IsDefault) : field.PickListValues[0];
					field.FieldValue = initValue;
					if (!string.IsNullOrWhiteSpace(initValue?.Value))
					{
						// A value chosen here is written straight to the provider, because
						// FieldsPropertyChangedHandler ignores changes until the view is created.
						fieldValueProvider.SetValue(field.Name, initValue?.Value);
					}
				}
			}
		}

		protected virtual void SetDependentPicklistValue(Field dependentField)
		{
			// Without its controlling field in AllField, the dependent field is left without
			// options or a value.
			var controllingField = AllField.FirstOrDefault(f => f.Name == dependentField.ControllerName);
			if (controllingField == null)
			{
				return;
			}

			controllingField.PropertyChanged += ControllingField_PropertyChanged;
			// Changes made under IgnoreFieldValueChange are skipped, so that
			// OnControllingFieldValueChange can set a dependent value without setting off its own
			// dependents.
			void ValueChangeHandler(object sender, PropertyChangedEventArgs e)
			{
				if (IsDetailView)
				{
					return;
				}

				if (e.PropertyName != "FieldValue" || !(sender is Field field) || field.IgnoreFieldValueChange)
				{
					return;
				}

				OnControllingFieldValueChange(field, dependentField);
			}

			// Delegate to handle change event, It could either be PickList or MultiPickList
			void ControllingField_PropertyChanged(object sender, PropertyChangedEventArgs e) => ValueChangeHandler(sender, e);
			// The local function is captured in a removal action, because Unlink has no other way
			// to detach it.
			_unlinkActions.Add(() => controllingField.PropertyChanged -= ControllingField_PropertyChanged);

			// The controlling value may be a PickListItem (single picklist) or a string
			// (multi-picklist or other), so both forms are read.
			var fieldValue = (controllingField.FieldValue as PickListItem)?.Value ?? controllingField.FieldValue?.ToString();

			// With no controlling value, the dependent list is disabled and emptied before its own
			// value is set.
			if(string.IsNullOrEmpty(fieldValue))
			{
				// Clear picklist items and move on
				dependentField.IsDependentPickListEnable = false;
				dependentField.ClearPicklistItems();
			}
			else
			{
				dependentField.IsDependentPickListEnable = true;
				// Empty the PickList value
				dependentField.UpdatePickListItems(fieldValue);
			}

			// Set the picklist value
			if(EnumFieldType.PickList == dependentField.FieldType)
			{
				SetPicklistValue(dependentField);
			}
			else
			{
				SetMultiPicklistValue(dependentField);
			}
		}
		
		protected void InsertNoneOrSelectIntoPickListItems(Field field)
		{
			// Only single picklists get a leading entry; multi-picklists are left unchanged.
			if (EnumFieldType.PickList != field.FieldType)
			{
				return;
			}

			// has nothing as default selection 
			var hasDefaultValue = field.PickListValues.Any(p => p.IsDefault);

			// A required field with a default gets no extra entry; without a default, the select
			// entry is placed first. An optional field always gets a none entry, using the
			// default-flagged variant when nothing else is default.
			if (field.IsRequired)
			{
				// insert "select ..." if no default value
				if (!hasDefaultValue)
				{
					field.PickListValues.Insert(0, PickListItem.selectItem);
				}
			}
			else
			{
				// insert none or none default according to hasDefaultValue
				field.PickListValues.Insert(0, hasDefaultValue ? PickListItem.noneItem : PickListItem.noneItemDefault);
			}
		}

		protected virtual void SetMultiPicklistValue(Field field)
		{
			// Multi-picklist values are stored as one string separated by semicolons, for example
			// "A;B;C" gives the items A, B and C.
			var strItems = fieldValueProvider.GetValue(field.Name, field.StrFieldType)?.ToString();
			if (strItems != null)
			{
				var items = strItems.Split(";".ToCharArray()).ToList();
				// Create new items for those did not exist
				foreach (var selectedItem in items)
				{
					// Each selected value missing from the options is added as an active item
					// whose label equals its value, so stored selections stay visible.
					var isSelectedItemExist = field.PickListValues.Any(p => selectedItem.Equals(p.Value));
					if (!isSelectedItemExist)
					{
						var emptyPickListItem = new PickListItem()
						{
							Value = selectedItem,
							IsActive = true,
							LabelText = selectedItem
						};
						field.PickListValues.Add(emptyPickListItem);
					}
				}

				// The raw joined string, not a list of items, becomes the field value.
				field.FieldValue = strItems;
			}

			// let user must select one if no selected
			if (!IsDetailView && field.FieldValue == null && field.IsRequired)
			{
				field.FieldValue = field.PickListValues.FirstOrDefault(p => p.IsDefault)?.Value;
				if (!string.IsNullOrWhiteSpace(field.FieldValue?.ToString()))
				{
					fieldValueProvider.SetValue(field.Name, field.FieldValue);
				}
			}
		}

		/// <summary>
		/// handler when any controlling field has changed:
		/// first clear dependent picklist items, then refresh picklist items according to controlling item
		/// </summary>
		protected virtual void OnControllingFieldValueChange(Field parentField, Field dependentField)
		{
			// The value is saved before the options change, so a choice that is still valid can be
			// restored afterwards.
			var curDependentFieldValue = dependentField.FieldValue;

			var fieldValue = (parentField.FieldValue as PickListItem)?.Value ?? parentField.FieldValue?.ToString();
			if (string.IsNullOrEmpty(fieldValue))
			{
				dependentField.IsDependentPickListEnable = false;
				dependentField.ClearPicklistItems();
			}
			else
			{
				dependentField.IsDependentPickListEnable = true;

				// fieldValue might be "name", should find corresponding valid value
				dependentField.UpdatePickListItems(fieldValue);
			}

			if (EnumFieldType.PickList == dependentField.FieldType)
			{
				// if userValue is still valid, keep it as is
				InsertNoneOrSelectIntoPickListItems(dependentField);
				// The previous item is matched by Value against the new options; on a match the
				// item from the new list is selected and the method returns early.
				if (curDependentFieldValue is PickListItem curPickList)
				{
					var selectedItem = dependentField.PickListValues.FirstOrDefault(x => x.Value == curPickList.Value);
					if (selectedItem != null)
					{
						// The ignore flag stops FieldsPropertyChangedHandler from writing, and
						// this field's dependents from reacting, while the same choice is
						// restored.
						dependentField.IgnoreFieldValueChange = true;
						dependentField.FieldValue = selectedItem;
						dependentField.IgnoreFieldValueChange = false;
						return;
					}
				}

				var initValue = dependentField.IsRequired ? dependentField.PickListValues.FirstOrDefault(p => p.IsDefault) : dependentField.PickListValues[0];
				// When the fallback equals the previous value nothing changed, so the write-back
				// is suppressed; otherwise the new initial value reaches the provider.
				dependentField.IgnoreFieldValueChange = curDependentFieldValue == initValue ? true : false;
				dependentField.FieldValue = initValue;
				dependentField.IgnoreFieldValueChange = false;
			}
			else
			{
				// If user picked item, always keep user's choice as is, otherwise clear it
				if (curDependentFieldValue != null)
				{
					// Only the selections that the new options still contain are kept, for example
					// "A;B;C" with options A and C becomes "A;C". An empty result becomes null, or
					// the default value when the field is required.
					var initValueList = curDependentFieldValue.ToString().Split(";".ToCharArray()).ToList();
					var validValues = initValueList.Where(item => dependentField.PickListValues.Any(d => d.Value == item)).ToList();
					var newValue = string.Join(";", validValues);

					var strValue = string.IsNullOrWhiteSpace(newValue) ? null : newValue;
					if (dependentField.IsRequired)
					{
						// if value is empty, select default value instead
						dependentField.FieldValue = strValue ?? dependentField.PickListValues.FirstOrDefault(p => p.IsDefault)?.Value;
					}
					else
					{
						dependentField.FieldValue = strValue;
					}
				}
				else
				{
					// With no previous selection the value is only reset when it is not blank; a
					// required field falls back to its default value and an optional one to null.
					if(!string.IsNullOrWhiteSpace(dependentField.FieldValue?.ToString()))
					{
						var initValue = dependentField.IsRequired ? dependentField.PickListValues.FirstOrDefault(p => p.IsDefault)?.Value : null;
						dependentField.FieldValue = initValue;
					}
				}
			}
		}
		
		public bool IsReferenceFieldClickable(Field referenceField)
		{
			// Edit screens can always open the picker; detail screens block navigation to user
			// references and to hidden references.
			if (!IsDetailView)
			{
				return true;
			}

			// A field with no stored reference gives null here, which counts as not a user.
			var isUser = GetReferenceTypeAndId(referenceField.Name)?.IsUser();
			
			return !(isUser ?? false) && !referenceField.IsHiddenReference;
		}

		/// <summary> Using reference, retrieve details.</summary>
		protected virtual async Task SetReferenceFieldValueAsync(Field field)
		{
			// A field with no name can only show the record type's name, and only when its first
			// target is RecordType and the current type is not "Standard".
			if (string.IsNullOrEmpty(field.Name))
			{
				if (field.ReferenceTo.First().Equals("RecordType")
				    && !"Standard".Equals(recordType.Name, StringComparison.OrdinalIgnoreCase))
				{ // show recordtype display name
					field.FieldValue = recordType.Name;
				}
				
				return;
			}
			var fieldValue = GetReferenceTypeAndId(field.Name);

			if (fieldValue == null)
			{
				field.FieldValue = null;
				return;	
			}

			// "..." stands in until the background lookup finishes.
			field.FieldValue = "...";

			// The lookup runs on a pool thread; the field update and the id bookkeeping are then
			// posted to the UI dispatcher.
			await Task.Run(async () =>
			{
				var refValue = await fieldValueProvider.GetResolvedReferenceAsync(field.Name, DataApi.Instance.ClientServiceProvider);
				field.ReferenceValue = refValue;
				if (refValue == null)
				{
					// When the reference cannot be resolved, a resource text chosen by reference
					// type is shown; this assignment happens on the pool thread, not through the
					// dispatcher.
					field.FieldValue = GetReferenceNotInDbDisplayText(field.Name);
					return;
				}

				Application.Current.Dispatcher?.InvokeAsync(() =>
				{
					var id = refValue.GetRecordId();
					ReferenceObjectIds.Add(id);
					field.FieldValue = refValue.GetDisplayName();

					// Known standard types get their icon and return at once; any other type gets
					// an icon only when it is the user type, otherwise the icon is left unchanged.
					switch (refValue.GetSalesforceType())
					{
						case "Account":
							field.FieldIcon = Application.Current.Resources["IconAccountRef"];
							return;
						case "Contact":
							field.FieldIcon = Application.Current.Resources["IconUserRef"];
							return;
						case "Lead":
							field.FieldIcon = Application.Current.Resources["IconLeadRef"];
							return;
						case "Opportunity":
							field.FieldIcon = Application.Current.Resources["IconMoney"];
							return;
					}

					if (refValue.GetSalesforceType() == SharedConstants.META_USER)
					{
						field.FieldIcon = Application.Current.Resources["IconUserRef"];
					}
				});
			});
		}

		/// <summary>For id that was not found in velririx db, return textDisplay string</summary>
		private string GetReferenceNotInDbDisplayText(string fieldName)
		{
			// Looks up a resource whose key comes from the reference type; a missing reference or
			// resource gives null.
			var referenceType = GetReferenceTypeAndId(fieldName)?.GetResourceNotInDb().ToString();
			return Application.Current.TryFindResource(referenceType ?? "") as string;
		}
		
		protected ReferenceObject GetReferenceTypeAndId(string fieldName)
		{
			// The reference is stored under a suffixed companion field, so the suffix is appended
			// once; passing a name that already has it reads the same value.
			var fieldNameVelririx = fieldName.EndsWith("_velririx") ? fieldName : $"{fieldName}_velririx";

			var resultObj = fieldValueProvider.GetValue(fieldNameVelririx, "reference");
			// The stored value may already be a ReferenceObject or raw data that
			// ReferenceObject.Create parses; a null result means there is no reference.
			var refObj = resultObj as ReferenceObject ?? ReferenceObject.Create(resultObj);
			if (refObj == null)
			{
				return null;
			}

			// Client service callbacks are attached before the object is returned, so callers can
			// resolve it.
			refObj.SetClientServiceCallbacks(DataApi.Instance.ClientServiceProvider);
			return refObj;
		}

		protected bool IsSupportedCustomObject(ReferenceObject referenceObject)
		{
			return ServiceInterface.DbConfigProvider.IsSupportedCustomObjectType(referenceObject?.GetReferenceObjectType());
		}

		protected bool IsCustomObjectReference(Field field)
		{
			var fieldValue = GetReferenceTypeAndId(field.Name);
			// True only when the field holds a reference whose object type the database
			// configuration supports as custom.
			return fieldValue != null && IsSupportedCustomObject(fieldValue);
		}

		protected bool IsSupportedReferenceField(Field field)
		{
			var referenceTo = field.ReferenceTo.ToList();
			var count = referenceTo.Count;
			if (referenceTo.Count == 0) return false;
			if (referenceTo.Count == count) return true;
			field.ReferenceTo = referenceTo;
			return true;
		}
		
		protected void SetUserSelectedOrMasterRecordType()
		{
			// A record type chosen on the record wins; the master record type is only the
			// fallback.
			SetUserSelectedRecordType();
			if (recordType == null)
			{
				SetMasterRecordType();
			}
		}

		protected void SetUserSelectedOrDefaultRecordType()
		{
			// Same as above, but the fallback is the default record type rather than the master.
			SetUserSelectedRecordType();
			if (recordType == null)
			{
				SetDefaultRecordType();
			}
		}

		/// <summary>
		/// Set recordtype according to "recordTypeId" fieldValue if available
		/// </summary>
		protected void SetUserSelectedRecordType()
		{
			// The id is matched exactly against each record type's RecordTypeId; when nothing
			// matches, recordType keeps its earlier value and fields is not set.
			var recordTypeId = fieldValueProvider.GetValue("RecordTypeId", "string")?.ToString();
			if (!string.IsNullOrEmpty(recordTypeId))
			{
				recordType = metadataObj.RecordTypes.FirstOrDefault(rdType => rdType.Value.RecordTypeId == recordTypeId).Value;
				if (recordType != null)
				{
					fields = metadataObj.Fields;
					// Writing the matched record type's id back keeps the provider in step with
					// the chosen type.
					fieldValueProvider.SetValue("RecordTypeId", recordType.RecordTypeId);
				}
			}
		}

		protected void SetDefaultRecordType()
		{
			if (metadataObj.RecordTypes != null)
			{
				// Picks the first record type flagged as default, and the fields come from the
				// full metadata.
				recordType = metadataObj.RecordTypes.FirstOrDefault(rdType => rdType.Value.IsDefault).Value;
				fields = metadataObj.Fields;

				// for none salesforce, recordTypeId set by mom
				if (CurrentCrmSource.IsSalesforce())
				{
					fieldValueProvider.SetValue("RecordTypeId", recordType.RecordTypeId);
				}
			}
		}

		protected void SetMasterRecordType()
		{
			// Picks the first record type flagged as master.
			recordType = metadataObj.RecordTypes.FirstOrDefault(rdType => rdType.Value.Master).Value;
			fields = metadataObj.Fields;

			// for none salesforce, recordTypeId set by mom
			if (CurrentCrmSource.IsSalesforce())
			{
				fieldValueProvider.SetValue("RecordTypeId", recordType.RecordTypeId);
			}
		}

		protected void SetStandardRecordType()
		{
			// for none salesforce object, Standard recordType is always used
			recordType = metadataObj.StandardMetadata?.RecordType;		
			fields = metadataObj.StandardMetadata?.Fields;

			if (CurrentCrmSource.IsSalesforce())
			{
				fieldValueProvider.SetValue("RecordTypeId", recordType?.RecordTypeId);
			}
		}

		/// <summary>
		/// Extend FormulaEngine.Engine,AccessorComponent Step -> For shared screens only returns activity. Reason why there's
		///     no overrides for client screens.
		/// </summary>
		public virtual Mode GetMode()
		{
			return Mode.Activity;
		}

		/// <summary>
		/// Extend FormulaEngine.Engine,AccessorComponent Step -> For shared screens only returns activity. Reason why there's
		///     no overrides for client screens.
		/// </summary>
		public virtual Result GetFieldValue(string fieldName, bool isPreviousValue)
		{
			// The field must exist in the metadata fields, because the dictionary indexer throws
			// for a missing key. A request for the previous value always yields null here.
			var metadata = Shared.Formula.FormulaUtil.FieldInfoToFieldMetadata(metadataObj.Fields[fieldName]);

			return Result.FromValue(isPreviousValue ? null : fieldValueProvider.GetValue(fieldName), metadata);
		}

		/// <summary>
		/// Resolves accessors at the start of generated formulas
		/// </summary>
		public Result Resolve(params FormulaEngine.Engine.AccessorComponent[] components)
		{
			// components[0] is the start of the accessor chain, for example User in $User.Name;
			// callers must pass at least one component.
			var rootComponent = components[0];
			
			// Resolve Apex->getCurrent() result to a data provider
			if (rootComponent.IsFunction)
			{
				// A function result that is a value provider, for example the current record, is
				// resolved from the second component onward; any other function result gives null.
				var valueProvider = rootComponent.Value.Value as IFieldValueProvider;
				if (valueProvider != null)
				{
					return FormulaUtils.ResolveRecursively(valueProvider, components, startIndex: 1);
				}

				return Result.FromValue(null);
			}

			// try to resolve system object, or setup stuff
			if (rootComponent.IsGlobal)
			{
				// value from system object: $User.name, $Organization.country, $Profile.name
				var firstAccessor = rootComponent.Accessor;
				
				switch (firstAccessor)
				{
					case "RecordType":
						// $RecordType.Id, .Name and .DeveloperName return text. The Id is cut to
						// its first 15 characters, for example an 18-character id keeps its
						// leading 15.
						var resolveTarget = components[1].Accessor;
						var fieldMetaData = new FieldMetadata()
						{
							Type = FormulaFieldType.Text // only return string value
						};
						switch (resolveTarget)
						{
							case "Id": return Result.FromValue(recordType.RecordTypeId.Substring(0, 15), fieldMetaData);
							case "Name": return Result.FromValue(recordType.Name, fieldMetaData);
							case "DeveloperName": return Result.FromValue(recordType.DeveloperName, fieldMetaData);
							default:
								return Result.FromValue(null, fieldMetaData);
						}
					case "Setup":
						// $Setup.Object.Field reads a setup value: components[1] names the object
						// and components[2] the field, so three components are required.
						var objectName = components[1].Accessor;
						var objectMetadata = MetaDataApi.Instance.MetaDataProvider.GetObjectMetadata(objectName);
						if (objectMetadata == null)
						{
							return Result.FromValue(null);
						}
						
						var fieldName = components[2].Accessor;
						var fieldDef = objectMetadata.GetFieldDef(fieldName);
						if (fieldDef != null)
						{
							return FormulaUtils.GetSetupFieldValue(fieldDef);
						}
						return Result.FromError("Couldn't find field " + fieldName);
					case "User":
					case "Profile":
					case "UserRole":
					case "Organization":
						// Supported global variables
						var resultObj = Task.Run(() => ServiceInterface.RepoFactory.GetCurrentSystemObject(firstAccessor)).GetAwaiter().GetResult();
						if (resultObj == null)
						{
							return Result.FromError($"Couldn't resolve ${firstAccessor}");
						}

						// A bare $User (or another global) returns the whole object; longer chains
						// are resolved against that object's own metadata from index 1.
						if (components.Length == 1)
						{
							return Result.FromValue(resultObj);
						}

						var objectType = resultObj.GetVelririxType().GetSalesforceType();
						var metadata = MetaDataApi.Instance.MetaDataProvider.GetObjectMetadata(objectType);
						return FormulaUtils.ResolveRecursively(resultObj, metadata, components, 1);
					default:
						return Result.FromValue(null);
				}
			}
           
			var fieldInfo = metadataObj.GetFieldDef(rootComponent.Accessor);
			if (fieldInfo != null)
			{
				var fieldMetaData = Shared.Formula.FormulaUtil.FieldInfoToFieldMetadata(fieldInfo);
				// Calculated fields evaluate their own formula with this view model as resolver,
				// so a formula can reference other fields of the same record.
				if (fieldInfo.Calculated)
				{
					var fieldContext = new FormulaFieldContext(fieldInfo, this);
					var calculatedResult = VelririxFormula.From(fieldInfo.CalculatedFormula).Evaluate(fieldContext);
					
					return Result.FromValue(calculatedResult.IsNotNull() ? calculatedResult.Value : null, fieldMetaData);
				}
				// Regular field value
				return Result.FromValue(fieldValueProvider.GetValue(rootComponent.Accessor, fieldInfo.DataType), fieldMetaData);
			}

			// Names that are not plain fields are tried as relationship names; an unknown name
			// resolves to null without error.
			fieldInfo = metadataObj.GetRelationFieldDef(rootComponent.Accessor);
			if (fieldInfo == null)
			{
				return Result.FromValue(null);
			}

			// Relation field value
			var resolvedReference = Task.Run(() => fieldValueProvider.GetResolvedReferenceAsync(fieldInfo.Name, ServiceInterface.ClientServiceProvider)).GetAwaiter().GetResult();
			if (resolvedReference == null)
			{
				return Result.FromValue(null, FormulaUtils.GetMetadataForRelationAccessor(metadataObj, components, 0));
			}

			// A bare relationship name gives the related record's id, which keeps it consistent
			// with reading the lookup field itself.
			if (components.Length == 1)
			{
				// Convert relation result into a record ID for consistency
				return Result.FromValue(resolvedReference.GetRecordId(), FormulaUtils.FieldInfoToFieldMetadata(fieldInfo));
			}
            
			var modelType = rootComponent.ModelType;
			// A typed accessor only continues when it matches the resolved record's type;
			// otherwise the result is null with the field's metadata.
			if (modelType == null || modelType == resolvedReference.GetSalesforceType())
			{
				var metadata = MetaDataApi.Instance.MetaDataProvider.GetObjectMetadata(resolvedReference.GetSalesforceType());

				// Apex extension hook for CxLegacy connector
				if (resolvedReference is CxLegacyReferenceable legacy)
				{
					var resolveRef = new AmoReference()
					{
						Identifier = legacy.GetRecordId(),
						Type = legacy.GetSalesforceType()
					};

					// Legacy references are resolved again through the runtime, blocking until
					// done, before the rest of the chain is walked on the result.
					var cruxRefTask = Task.Run(async () => await ServiceInterface.AmoRuntime.ResolveReference(resolveRef));
					cruxRefTask.Wait();
					return FormulaUtils.ResolveRecursively(cruxRefTask.Result, ServiceInterface, metadata, components, startIndex: 1);
				}

				return FormulaUtils.ResolveRecursively(resolvedReference as AbstractModelObject, metadata, components, startIndex: 1);
			}

			return Result.FromValue(null, Shared.Formula.FormulaUtil.FieldInfoToFieldMetadata(fieldInfo));
		}
		
		/// <summary> Clear validationFormulaErrors.</summary>
		private void ClearValidationErrors()
		{
			// Only fields recorded in _currentErrorFields are cleared, so field-level errors set
			// by ValidateFields on other fields stay in place.
			foreach (var field in AllField.Where(f => _currentErrorFields.Contains(f.Name)))
			{
				field.FieldValueError = null;
			}

			_currentErrorFields.Clear();
			FormulaSummary.ClearValidationRulesSummary();
		}

		/// <summary> Method to set validation errors on fields with issues.</summary>
		private void ShowValidationError(KeyValuePair<string, string>[] errors, bool scrollToField)
        {
			// Errors are keyed by API name or label, matched case-insensitively; when a key
			// repeats, the last message wins, for example ("Amount","a") and ("Amount","b") give
			// "b".
			var errorsDic = errors.ToLookup(e => e.Key, e => e.Value).ToDictionary(t => t.Key, t => t.Last(), StringComparer.OrdinalIgnoreCase);
			// A field matches by its name first and then by its label; each matched key is
			// removed, so it marks only one field.
			foreach (var field in AllField.Where(f => !string.IsNullOrWhiteSpace(f.Name) && (errorsDic.ContainsKey(f.Name) || errorsDic.ContainsKey(f.FieldLabelText ?? string.Empty))))
            {
				var errorKey = errorsDic.ContainsKey(field.Name) ? field.Name : field.FieldLabelText ?? string.Empty;
				field.FieldValueError = new ValidationMessage(errorsDic[errorKey], scrollToField);
                errorsDic.Remove(errorKey);
				_currentErrorFields.Add(field.Name);
            }

			// for those did not belongs to any field, scroll to screen top and populate
			if(errorsDic.Count == 0)
			{
				return;
			}
			if (!scrollToField)
			{
				return;
			}
			// Messages that matched no field are shown at the top of the screen, the first one
			// only, and only when scrolling to errors was asked for.
			ObjectValidationError.ErrorMessage = errorsDic.First(e => true).Value;
            ObjectValidationError.ShowError = true;
        }

		protected virtual void OnUrlClicked(object param)
		{
			if (!(param is Field field))
			{
				return;
			}

			var strParam = field.FieldValue?.ToString();
			if (string.IsNullOrWhiteSpace(strParam))
			{
				return;
			}

			// Only http and https addresses are started; anything else is logged and skipped.
			if (!TryGetWebUri(strParam.Trim(), out var uri))
			{
				_logger.Error($"Starting \"{strParam}\" was skipped because it is not a web address", null, nameof(OnUrlClicked));
				return;
			}

			try
			{
				// The absolute URI string, not the raw field text, is handed to the shell; launch
				// failures are logged rather than thrown.
				Process.Start(uri.AbsoluteUri);
			}
			catch (Exception err)
			{
				_logger.Error($"Starting \"{strParam}\" threw an exception", err, nameof(OnUrlClicked));
			}
		}

		/// <summary>Interprets a URL field value as an http or https address; values without a scheme are read as http.</summary>
		private static bool TryGetWebUri(string value, out Uri uri)
		{
			if (!Uri.TryCreate(value, UriKind.Absolute, out uri) || uri.IsFile || uri.IsUnc)
			{
				if (value.Contains("://") || !Uri.TryCreate(Uri.UriSchemeHttp + "://" + value, UriKind.Absolute, out uri))
				{
					uri = null;
					return false;
				}
			}

			return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
		}

		protected virtual void OnReferenceClicked(object param)
		{
			if (!(param is Field field))
			{
				throw new ArgumentException("Parameter should be a Field", nameof(param));
			}
			
			var referenceTo = field.ReferenceTo;
			var curValue = fieldValueProvider.GetValue(field.Name, "reference");
			
			// A formula context and the field's reference filter are passed on only when the field
			// exists in the object metadata.
			var formulaContext = metadataObj.Fields.TryGetValue(field.Name, out var fieldInfo) ? new FormulaFieldContext(fieldInfo, this) : null;
			var filter = formulaContext != null ? field.ReferenceFilterCondition : null;
			// An empty value, or a JSON null token, opens the picker with nothing preselected.
			if (curValue == null || (curValue is JToken jToken && jToken.Type == JTokenType.Null))
			{
				var pickerVm = new CxReferencePickerVm(this.DivisionContext, this.ServiceInterface, this.ViewModelStack, this.CurrentSalesflowContext, referenceTo, field.LabelText, filter, formulaContext, null);
				pickerVm.NotifyClose += (bundle) =>
				{
					ViewModelStack.Pop(false);
					UpdateReferenceFieldValue(field, bundle?.ReferenceObject);
					pickerVm.NotifyClose = null;
				};

				ViewModelStack.Push(pickerVm);
				pickerVm.Init();
			}
			else
			{
				// not null, should navigate
				// parse it into node if it's a reference string
				var referenceObject = curValue as ReferenceObject ?? ReferenceObject.Create(curValue);
				var pickerVm = new CxReferencePickerVm(this.DivisionContext, this.ServiceInterface, this.ViewModelStack, this.CurrentSalesflowContext, referenceTo, field.LabelText, filter, formulaContext, new List<ReferenceObject>() { referenceObject });
				pickerVm.NotifyClose += (bundle) =>
				{
					ViewModelStack.Pop(false);
					UpdateReferenceFieldValue(field, bundle?.ReferenceObject);
					pickerVm.NotifyClose = null;
				};

				ViewModelStack.Push(pickerVm);
				pickerVm.Init();
			}
		}

		/// <summary>
		/// Set reference value
		/// </summary>
		protected async Task UpdateReferenceFieldValue(Field field, ReferenceObject referenceObject)
		{
			// A closed picker without a selection leaves the field unchanged.
			if (referenceObject != null)
            {
				// special handling for ActivityItem
                if (fieldValueProvider is IActivityItem)
                {
					fieldValueProvider.SetValue(field.Name, referenceObject);
                } else
                {
					fieldValueProvider.SetValue(field.Name, referenceObject.ToJson());
				}
				// The display name and icon are then refreshed from the newly stored value.
				await SetReferenceFieldValueAsync(field);
			}
		}

		protected virtual void OnPickListSelectionChanged(object param)
		{
			if (param is Field field)
			{
				// Only a change of record type rebuilds the view; other picklist selections are
				// handled by FieldsPropertyChangedHandler.
				if (field.Name == "RecordTypeId")
				{
					HandleRecordTypeChanged(field);
				}
			}
		}

		protected virtual void HandleRecordTypeChanged(Field field)
		{
			Reset();

			// Only the record type chosen on the record is tried here, with no master or default
			// fallback; the validation engine is not rebuilt.
			SetUserSelectedRecordType();
			CreateFields();
			SetFieldsValue();
			SetViewFields();

			IsViewCreated = true;

			LanguageManager.Instance.PropertyChanged += UpdateLanguage;
		}

		protected virtual void OnComboBoxOpen(object param)
		{
			if (ViewModelStack != null)
			{
				if (param is Field itemData && itemData != null)
				{
					// A pane is pushed with the current options and text; on confirm its text
					// becomes the field value, and the pane is popped whether or not the choice
					// was confirmed.
					var cbVm = new CbPaneVm(itemData.Name, itemData.PickListValues, itemData.FieldValue?.ToString());
					cbVm.NotifyClose += (b) =>
					{
						cbVm.NotifyClose = null;
						if (b)
						{
							itemData.FieldValue = cbVm.SelectedText;
						}

						ViewModelStack.Pop(false);
					};
					ViewModelStack.Push(cbVm);
				}
			}
		}

		protected virtual void OnTextChanged(object param)
		{
		}

		protected virtual void OnCheckedChanged(object param)
		{
			// The parameter is expected to be an object array whose first element is the field.
			var field = ((object[]) param)?[0] as Field;
			if (field?.FieldType == EnumFieldType.SalesforceObject)
			{
				HandleSalesforceObjectChanged(field);
			}
		}

		protected virtual void HandleSalesforceObjectChanged(Field field)
		{
			// The association field's value must parse as a boolean, for example "True" or
			// "false"; anything else leaves the view as it is.
			if(!bool.TryParse(field.FieldValue?.ToString(), out var isAssociateSfObject))
			{
				return;
			}

			Reset();

			// Associating picks the record's own or the default record type and adds the
			// Salesforce id hook; dissociating switches to the standard metadata and removes it.
			if (isAssociateSfObject)
			{
				SetUserSelectedOrDefaultRecordType();
				AddSfIdToPushToSourceId();
			}
			else
			{
				SetStandardRecordType();
				RemoveSfIdFromPushToSourceId();
			}

			if (ValidationEngine != null)
			{
				// Rule validation follows the association state, unless the developer setting that
				// skips validation rules is on.
				ValidationEngine.Enabled = isAssociateSfObject && !ServiceInterface.DevDebugInfoProvider.IsSkipValidationRule;
			}
            
			CreateFields();
			SetFieldsValue();
			SetViewFields();

			IsViewCreated = true;

			//Update language from resource
			LanguageManager.Instance.PropertyChanged += UpdateLanguage;
		}

		protected virtual void AddSfIdToPushToSourceId()
		{
		}
		
		protected virtual void RemoveSfIdFromPushToSourceId()
		{
		}

		protected virtual void FieldsPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			if (!(sender is Field))
			{
				return;
			}

			if (!IsViewCreated)
			{
				return;
			}

			if (e.PropertyName != "FieldValue")
			{
				return;
			}

			// Only FieldValue changes after the view is created reach this point.
			var field = (Field)sender;

			switch (field.FieldType)
			{
				case EnumFieldType.PickList:
					// Dependent picklists skip the write while IgnoreFieldValueChange is set;
					// OnControllingFieldValueChange sets it when restoring an unchanged value.
					if (!field.IsDependentPickList)
					{
						fieldValueProvider.SetValue(field.Name, (field.FieldValue as PickListItem)?.Value);
					}
					else if(!field.IgnoreFieldValueChange)
					{
						fieldValueProvider.SetValue(field.Name, (field.FieldValue as PickListItem)?.Value);
					}
					break;

				case EnumFieldType.MultiPickList:
					if (!field.IsDependentPickList)
					{
						// Only string values are written back for multi-picklists; a null value is
						// not written.
						if (field.FieldValue is string items)
						{
							fieldValueProvider.SetValue(field.Name, items);
						}
					}
					else if(!field.IgnoreFieldValueChange)
					{
						if (field.FieldValue is string items)
						{
							fieldValueProvider.SetValue(field.Name, items);
						}
					}
					break;
				case EnumFieldType.PhoneGroup:
					var phList = new List<Phone>();
                    if (field.FieldValue is List<Field> fieldValues)
                    {
						foreach (var phone in fieldValues)
						{
							// Blank rows are left out, and each kept row becomes a Phone built
							// from its label and number; an empty list is still written.
							if (!string.IsNullOrWhiteSpace(phone.FieldValue?.ToString()))
							{
								phList.Add(new Phone(null, null, null, phone.LabelText, phone.FieldValue?.ToString()));
							}
						}
					}
					fieldValueProvider.SetValue(field.Name, phList);
					break;
				case EnumFieldType.EmailGroup:
					var emails = new List<Email>();
					if (field.FieldValue is List<Field> fieldMails)
					{
						foreach (var mail in fieldMails)
						{
							if (!string.IsNullOrWhiteSpace(mail.FieldValue?.ToString()))
							{
								emails.Add(new Email(null, null, mail.LabelText, mail.FieldValue?.ToString()));
							}
						}
					}
					fieldValueProvider.SetValue(field.Name, emails);
					break;
				// These types are not written here; references are stored by
				// UpdateReferenceFieldValue.
				case EnumFieldType.Reference:
				case EnumFieldType.ReferenceMultiple:
				case EnumFieldType.ContactPhone:
				case EnumFieldType.ContactEmail:
				case EnumFieldType.ContactAddress:
				case EnumFieldType.SalesforceAttendeesList:
					break;
				case EnumFieldType.DateTime:
				case EnumFieldType.Time:
				case EnumFieldType.Date:
				case EnumFieldType.ComboBox:
				default:
					fieldValueProvider.SetValue(field.Name, field.FieldValue);
					break;
			}
			
			// Each written change feeds the throttled validation stream; before
			// InitializeValidationEngine has run there is no stream and nothing happens.
			_fieldChangeSubject?.OnNext(field.Name);
		}

		protected virtual bool ValidateFields()
		{
			// dev only: skip field validation to save time of filling in all required fields
			if(ServiceInterface.DevDebugInfoProvider.IsSkipFieldValidation)
			{
				// A developer setting can bypass field validation entirely.
				return true;
			}

			var valid = true;

			foreach (Field field in FieldsDetail)
			{
				// Every field is checked with no early exit, so all field errors show at once; the
				// result is true only when each field passes.
				var (success, errorMessage) = field.Validate(ServiceInterface, this);
				field.FieldValueError = success ? null : new ValidationMessage(errorMessage, scrollIntoView: true);
				valid &= success;
			}

			return valid;
		}

		/// <summary> Method to Save Rules.</summary>
		protected async Task<bool> ValidateRules(bool showTopErrors = true)
		{
			if (ValidationEngine == null || !ValidationEngine.Enabled)
			{
				return true;
			}
			
			// Earlier rule errors are cleared before evaluation, so fixed fields lose their
			// messages.
			ClearValidationErrors(); // Clear existing issues first.

			if (await ValidationEngine.HasErrors(showTopErrors))
			{
				ShowValidationError(ValidationEngine.Errors, showTopErrors);
				return false;
			}

			return true;
		}

		private void InitializeValidationEngine(ValidationRule[] rules)
		{
			var salesforceField = AllField.FirstOrDefault(x => x.FieldType == EnumFieldType.SalesforceObject);
			// The engine starts enabled only when the association field holds true and the
			// skip-rules setting is off; HandleSalesforceObjectChanged updates it later.
			ValidationEngine = new ValidationEngine(rules, this, ServiceInterface, FormulaSummary) {Enabled = (salesforceField != null && salesforceField.FieldValue is bool isAssociateSfObject && isAssociateSfObject && !ServiceInterface.DevDebugInfoProvider.IsSkipValidationRule)};
			_fieldChangeSubject = new Subject<string>();
			// Throttling waits for a one-second pause, for example edits at 0, 300 and 600 ms
			// produce a single validation about 1600 ms in, which runs on the UI dispatcher
			// without showing top errors.
			_validationSubscription = _fieldChangeSubject.Throttle(TimeSpan.FromMilliseconds(1000)).Subscribe(x =>
			{
				Application.Current.Dispatcher?.InvokeAsync(() => { ValidateRules(showTopErrors: false); });
			});
		}
		
		private ValidationRule[] GetValidationRules()
		{
			var validationRules = metadataObj.ValidationRules;
			// No rules gives an empty array, which CreateView treats the same as null.
			return validationRules != null && validationRules.Any() ? validationRules.Select(ValidationRule.From).ToArray() : new ValidationRule[0];
		}

		/// <summary> Mapping object fields to UI.</summary>
		protected Field FieldInfoToField(string fieldKey, LayoutElement layoutElement)
		{
			// Each layout key must be present in fields, otherwise the indexer throws.
			var field = new Field(fields[fieldKey], layoutElement, !IsDetailView);
			AddRequiredToLabel(field);
			// Every built field is subscribed here; UnlinkEvents removes these handlers.
			field.PropertyChanged += FieldsPropertyChangedHandler;
			return field;
		}

		private void AddRequiredToLabel(Field field)
		{
		}

		/// <summary>
		/// Gets relative date string when give dat eis close to today.
		/// </summary>
		protected string GetFriendlyDateString(DateTime? value, bool showYear = false)
		{
			if (value == null)
			{
				return null;
			}

			var date = value.Value;
			// Dates are compared with the local current day, so a value from yesterday, today or
			// tomorrow gets the matching resource word.
			if (date.Date == DateTime.Today.AddDays(-1))
			{
				return Application.Current.Resources["Yesterday"]?.ToString();
			}

			if (date.Date == DateTime.Today)
			{
				return Application.Current.Resources["Today"]?.ToString();
			}

			if (date.Date == DateTime.Today.AddDays(1))
			{
				return Application.Current.Resources["Tomorrow"]?.ToString();
			}

			if (!showYear)
			{
				// Without a year the date reads as month name and day, for example "March 05";
				// with it, as "05-Mar-2024" style text in the current culture.
				return date.ToString("MMMM dd");
			}

			return date.ToString("dd-MMM-yyyy");
		}

		/// <summary>
		/// Break event of the field with the corresponding property changed event.
		/// </summary>
		protected virtual void UnlinkEvents()
		{
			if (_allField != null)
			{
				foreach (var field in _allField)
				{
					field.PropertyChanged -= FieldsPropertyChangedHandler;
				}
			}

			LanguageManager.Instance.PropertyChanged -= UpdateLanguage;
		}

		/// <summary>
		/// Resets all view variables to their default state.
		/// </summary>
		public virtual void Unlink()
		{
			UnlinkEvents();

			// Disposing the subject and subscription stops any pending throttled validation.
			_fieldChangeSubject?.Dispose();
			_validationSubscription?.Dispose();
			_currentErrorFields.Clear();

			CheckedChangedCommand = null;
			TextChangedCommand = null;
			CmdComboBoxOpen = null;
			CmdPickListSelectionChanged = null;
			UrlClickedCommand = null;
			ReferenceClickedCmd = null;
			LoadedCmd = null;

			AllField.Clear();
			AllField = null;

			// Runs the removal actions recorded by SetDependentPicklistValue, detaching
			// controlling-field handlers.
			foreach (var action in _unlinkActions)
			{
				action.Invoke();
			}
			_unlinkActions.Clear();
			_unlinkActions = null;
		}

		/// <summary>
		/// Created by InitializeValidationEngine and fed by FieldsPropertyChangedHandler with the
		/// changed field's name.
		/// </summary>
		private Subject<string> _fieldChangeSubject;
		private IDisposable _validationSubscription;
	}
}
