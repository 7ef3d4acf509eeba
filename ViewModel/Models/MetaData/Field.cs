/*
 * Field is a view-model for one form field. It is filled from a FieldInfo and a LayoutElement (or
 * made bare from a type), and it tracks the field's value, picked reference, picklist choices and
 * validation error, raising change notifications. Validate is the main entry point: it first
 * handles blank input, then sends non-blank values to a type-specific check. Group checks call
 * Validate on each child Field. The reference check blocks until an asynchronous filter test
 * finishes. EvaluateRequired must run again whenever the picklist contents or the layout's
 * required flag change, because it recomputes IsRequired and LabelText from both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Shared;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using ViewModel.Validation;
using Constants = Shared.Constants;

namespace ViewModel.Models.MetaData
{
    public class Field : VmBase
    {
        /// <summary>
        /// These results and the message strings below are read once from
        /// Application.Current.Resources when the class is first used, so Application.Current must
        /// exist by then. A message is null if its resource key is missing.
        /// </summary>
        public static readonly (bool valid, string message) ValidInput = (true, null);
        public static readonly (bool valid, string message) ErrorInputRequired = (false, Application.Current.Resources["StrFieldRequired"]?.ToString());
        public static readonly (bool valid, string message) ErrorInputCannotBeNull = (false, Application.Current.Resources["StrCannotBeNull"]?.ToString());
        public static readonly (bool valid, string message) ErrorInvalidInput = (false, Application.Current.Resources["StrInvalidInput"]?.ToString());

        public static readonly string StrDigitLessOrEqual =
            Application.Current.Resources["StrDigitLessOrEqual"]?.ToString();

        public static readonly string StrDigitAfterDecimalLessOrEqual =
            Application.Current.Resources["StrDigitAfterDecimalLessOrEqual"]?.ToString();

        public static readonly string StrCharLessOrEqual =
            Application.Current.Resources["StrCharLessOrEqual"]?.ToString();

        /// <summary>
        /// Returns (true, null) on success, or false with a display message. It does not set
        /// FieldValueError on this field; only the group checks set it, on their children.
        /// </summary>
        public (bool valid, string message) Validate(IServiceInteractions serviceInteractions,
            IAccessorResolver resolver)
        {
            var result = ValidInput;

            // If FieldValue is null, the ?. chain gives null, so null and whitespace-only values
            // both take this branch. IsRequired wins over IsNillable: a blank required field is
            // always an error.
            if (string.IsNullOrWhiteSpace(FieldValue?.ToString().Trim()))
            {
                if (IsRequired)
                    return ErrorInputRequired;

                return IsNillable
                    ? ValidInput
                    : ErrorInputCannotBeNull;
            }

            // Only non-blank values reach this switch. Types listed without a check below pass as
            // valid, and an enum value not listed throws ArgumentOutOfRangeException.
            switch (FieldType)
            {
                case EnumFieldType.String:
                    result = IsValidStringType();
                    break;
                case EnumFieldType.TextArea:
                    result = IsValidStringType();
                    break;
                case EnumFieldType.Email:
                    result = IsValidEmailType();
                    break;
                case EnumFieldType.Url:
                    result = IsValidUrlType();
                    break;
                case EnumFieldType.Phone:
                    result = IsValidPhoneType();
                    break;
                case EnumFieldType.Int:
                    result = IsValidIntType();
                    break;
                case EnumFieldType.Currency:
                    result = IsValidDoubleType();
                    break;
                case EnumFieldType.Percent:
                    result = IsValidDoubleType();
                    break;
                case EnumFieldType.Double:
                    result = IsValidDoubleType();
                    break;
                case EnumFieldType.PickList:
                    result = IsValidPickListType();
                    break;
                case EnumFieldType.Reference:
                    result = IsValidReferenceType(serviceInteractions, resolver);
                    break;
                case EnumFieldType.EmailGroup:
                    result = IsValidEmailGroupType(serviceInteractions, resolver);
                    break;
                case EnumFieldType.PhoneGroup:
                    result = IsValidPhoneGroupType(serviceInteractions, resolver);
                    break;
                case EnumFieldType.PhGroupItem:
                    result = IsValidPhoneType();
                    break;
                case EnumFieldType.EmailGroupItem:
                    result = IsValidEmailType();
                    break;
                case EnumFieldType.UserCreatedEmailList:
                    result = IsValidListOfEmails();
                    break;
                case EnumFieldType.Boolean:
                case EnumFieldType.CheckBox:
                case EnumFieldType.Time:
                case EnumFieldType.Date:
                case EnumFieldType.DateTime:
                case EnumFieldType.ComboBox:
                case EnumFieldType.MultiPickList:
                case EnumFieldType.ReferenceMultiple:
                case EnumFieldType.Location:
                case EnumFieldType.EncryptedString:
                case EnumFieldType.SfEventDetailLink:
                case EnumFieldType.Blank:
                case EnumFieldType.SingleClickView:
                case EnumFieldType.ContactPhone:
                case EnumFieldType.ContactEmail:
                case EnumFieldType.ContactAddress:
                case EnumFieldType.FieldGroup:
                case EnumFieldType.SectionView:
                case EnumFieldType.Section:
                case EnumFieldType.SalesforceObject:
                case EnumFieldType.SalesforceAttendeesList:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        private (bool valid, string message) IsValidPickListType()
        {
            // FieldValue must be a PickListItem instance. Any other object, such as a plain
            // string, is rejected even if it is non-blank.
            if (!(FieldValue is PickListItem pickListValue))
                return ErrorInvalidInput;

            if (string.IsNullOrWhiteSpace(pickListValue.Value))
            {
                if (IsRequired)
                    return ErrorInputRequired;

                if (!IsNillable)
                    return ErrorInputCannotBeNull;
            }

            return ValidInput;
        }

        private (bool valid, string message) IsValidStringType()
        {
            // Length counts trimmed characters. A Length of 0 or less turns the limit off; for
            // example, with Length 5, "abcdef" fails with the char-limit message plus "5".
            var value = FieldValue.ToString().Trim();

            if (Length > 0 && value.Length > Length)
                return (false, $"{StrCharLessOrEqual} {Length}");

            return ValidInput;
        }

        private (bool valid, string message) IsValidReferenceType(
            IServiceInteractions serviceInteractions, IAccessorResolver resolver)
        {
            var proposedValueNull = FieldValue == null;

            // The requirement here is judged on ReferenceValue, not on FieldValue.
            if (IsRequired && ReferenceValue is null)
                return ErrorInputRequired;

            // Filters are only checked when a reference is picked and filter conditions exist.
            // They are keyed by the referenced record's type, and a type with no entry counts as
            // valid.
            if (ReferenceValue is { } && ReferenceFilterCondition != null)
            {
                var amoReference = new AmoReference()
                {
                    Identifier = ReferenceValue.GetRecordId(),
                    Type = ReferenceValue.GetSalesforceType()
                };

                if (!ReferenceFilterCondition.TryGetValue(amoReference.Type, out var referenceFilterNode))
                    return ValidInput;

                // The reference is resolved and then tested against the filter node on a
                // thread-pool task. Any exception inside counts as a pass, so a failed lookup
                // never blocks the form.
                var validationTask = Task.Run(async () =>
                    {
                        try
                        {
                            var resolvedValue = await serviceInteractions
                                .AmoRuntime
                                .ResolveReference(amoReference);

                            var filterValidator = new FilterValidator(serviceInteractions,
                                referenceFilterNode);

                            // The formula context is built from the fieldInfo given to the
                            // constructor, so fields made with the type-only constructor pass null
                            // here.
                            return await filterValidator.IsValidFor(resolvedValue,
                                new FormulaFieldContext(fieldInfo, resolver));
                        }
                        catch (Exception)
                        {
                            return true;
                        }
                    }
                );

                // Wait blocks the calling thread until resolution and filtering finish, which
                // keeps Validate synchronous for its callers.
                validationTask.Wait();

                // A failed filter reports its own ErrorMessage, or the fixed fallback text when
                // that is null.
                return validationTask.Result
                    ? ValidInput
                    : (false, referenceFilterNode.ErrorMessage ?? "Selection no longer valid");
            }

            if (proposedValueNull)
            {
                if (IsRequired)
                    return ErrorInputRequired;
            }

            return ValidInput;
        }

        private (bool valid, string message) IsValidIntType()
        {
            var value = FieldValue.ToString().Trim();

            // Digits limits the raw trimmed length, so a sign counts: with Digits 3, "-123" has
            // length 4 and fails even though it has three digits. After the length check, the
            // value must parse as a long.
            if (Digits > 0 && value.Length > Digits)
                return (false, $"{StrDigitLessOrEqual} {Digits}");

            return !long.TryParse(value, out var longValue)
                ? ErrorInvalidInput
                : ValidInput;
        }

        private (bool valid, string message) IsValidDoubleType()
        {
            var value = FieldValue.ToString().Trim();

            // The value is split on '.', so a value using another decimal separator is not split.
            // Example with Precision 5 and Scale 2: "1.234" fails the scale check (3 > 2), and
            // "1234.5" fails the integer-part check (4 > 5 − 2 = 3).
            string[] valueParts = value.Split('.');
            // Check Scale
            if (Scale > 0 && valueParts.Length == 2 && valueParts[1].Length > Scale)
                return (false, $"{StrDigitAfterDecimalLessOrEqual} {Scale}");

            // Check Precision
            var maxSignificantDigits = (Precision - Scale);
            if (maxSignificantDigits > 0 && valueParts[0].Length > maxSignificantDigits)
                return (false, $"{StrDigitLessOrEqual} {maxSignificantDigits}");

            // decimal.TryParse uses the current culture, so only values in that culture's format
            // get past this check.
            return !decimal.TryParse(value, out var decimalValue)
                ? ErrorInvalidInput
                : ValidInput;
        }

        private (bool valid, string message) IsValidEmailGroupType(
            IServiceInteractions serviceInteractions, IAccessorResolver resolver)
        {
            var allIsValid = true;
            // The group's value is expected to be a list of child Fields. Each non-blank child is
            // validated on its own and gets its own FieldValueError. &= keeps allIsValid false
            // once any child fails, while the loop still marks every child. A value that is not a
            // List<Field> passes.
            if (FieldValue is List<Field> groupValues)
            {
                foreach (var item in groupValues)
                {
                    if (!string.IsNullOrWhiteSpace(item.FieldValue?.ToString()))
                    {
                        var isValidValue = item.Validate(serviceInteractions, resolver);
                        allIsValid &= isValidValue.valid;
                        item.FieldValueError = isValidValue.valid
                            ? null
                            : new ValidationMessage(isValidValue.message, true);
                    }
                }
            }

            return !allIsValid
                ? ErrorInvalidInput
                : ValidInput;
        }

        private (bool valid, string message) IsValidEmailType()
        {
            var value = FieldValue.ToString().Trim();
            return ValidateEmailFormat(value);
        }

        private (bool valid, string message) ValidateEmailFormat(string proposedEmail)
        {
            // Attempt to make a valid domain from Unicode domains
            // Derived from http://stackoverflow.com/a/26439308/1971239
            string DomainMapper(Match match)
            {
                // IdnMapping.GetAscii turns a Unicode domain into its ASCII (Punycode) form. Group
                // 1 is the "@" and group 2 is the domain, so only the part after the first "@" is
                // rewritten.
                var idn = new IdnMapping();
                var domainName = idn.GetAscii(match.Groups[2].Value);

                return match.Groups[1].Value + domainName;
            }

            try
            {
                // Rewriting the domain can throw, for example on a regex timeout after 200 ms or
                // an ArgumentException for a domain IdnMapping rejects. Either way the address is
                // reported as invalid.
                proposedEmail = Regex.Replace(proposedEmail, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (Exception)
            {
                return ErrorInvalidInput;
            }

            try
            {
                // The pattern is matched case-insensitively with a 250 ms timeout. A timeout lands
                // in the catch below and so counts as invalid.
                if (Regex.IsMatch(proposedEmail,
                    @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$"
                    , RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
                {
                    // Proposed email has passed validation
                    return ValidInput;
                }
            }
            catch
            {
                // Something went wrong. Fall through to default return below
            }

            return ErrorInvalidInput;
        }

        private (bool valid, string message) IsValidListOfEmails()
        {
            var value = FieldValue.ToString().Trim();

            var emails = value.Split(new[] { ";", " ", "," }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var email in emails)
            {
                var emailResult = ValidateEmailFormat(email);

                if (!emailResult.valid)
                    return (false, "Invalid Email " + email);
            }

            return ValidInput;
        }


        private (bool valid, string message) IsValidPhoneGroupType(
            IServiceInteractions serviceInteractions, IAccessorResolver resolver)
        {
            var allIsValid = true;
            // Same child-by-child logic as the email group. Each child is checked by its own
            // FieldType, usually the phone check, which accepts any non-blank value.
            if (FieldValue is List<Field> groupValues)
            {
                foreach (var item in groupValues)
                {
                    if (!string.IsNullOrWhiteSpace(item.FieldValue?.ToString()))
                    {
                        var isValidValue = item.Validate(serviceInteractions, resolver);
                        allIsValid &= isValidValue.valid;
                        item.FieldValueError = isValidValue.valid
                            ? null
                            : new ValidationMessage(isValidValue.message, true);
                    }
                }
            }

            return !allIsValid
                ? ErrorInvalidInput
                : ValidInput;
        }

        /// <summary>
        /// Phone values need no format check; any non-blank value passes Validate.
        /// </summary>
        private (bool valid, string message) IsValidPhoneType()
        {
            return ValidInput;
        }

        private (bool valid, string message) IsValidUrlType() => ValidInput;

        public object DefaultValue { get; set; }

        public bool IsDefaultedOnCreate { get; set; }

        public bool IsEditable { get; set; }

        /// <summary>
        /// Notification is raised only when the text actually changes. EvaluateRequired sets this
        /// on every call, so repeated calls with the same label stay quiet.
        /// </summary>
        public string LabelText
        {
            get => _labelText;
            set
            {
                if (string.Equals(_labelText, value))
                    return;
                _labelText = value;
                OnPropertyChanged();
            }
        }

        private string _labelText;

        /// <summary>
        /// Holds the full picklist taken from the layout. UpdatePickListItems filters from this
        /// set, so narrowing PickListValues never loses items for later calls.
        /// </summary>
        private PickListItem[] _allPickListItems;

        /// <summary>
        /// The setter swaps in a whole collection and always notifies, even when the same instance
        /// is assigned again.
        /// </summary>
        public ObservableCollection<PickListItem> PickListValues
        {
            get => _pickListValues;
            set
            {
                _pickListValues = value;
                OnPropertyChanged(nameof(PickListValues));
            }
        }

        private bool _isDependentPickListEnable = true;
        private ObservableCollection<PickListItem> _pickListValues;

        public IEnumerable<string> PickListLabels { get; set; }

        public bool IsRequired { get; set; }

        public string SectionHeading { get; set; }

        public int SectionOrder { get; set; }

        public int TabOrder { get; set; }

        public bool IsNillable { get; set; }

        public bool IsUpdateable { get; set; }

        public bool IsCreateable { get; set; }

        public bool IsAutoNumber { get; set; }

        public bool IsCalculated { get; set; }

        public string ControllerName { get; set; }

        public bool IsCustom { get; set; }

        public string DefaultValueFormula { get; set; }

        public bool IsDependentPickList { get; set; }

        public int Digits { get; set; }

        public string ExtraTypeInfo { get; set; }

        public bool IsHtmlFormatted { get; set; }

        public int Length { get; set; }

        public string Name { get; set; }

        public int Precision { get; set; }

        public IEnumerable<string> ReferenceTo { get; set; }

        public int Scale { get; set; }

        public EnumFieldType FieldType { get; set; }

        public string StrFieldType { get; set; }

        public bool IsUnique { get; set; }

        public object FieldDefaultValue { get; set; }

        public bool IsFieldDefaultedOnCreate { get; set; }

        public string FieldLabelText { get; set; }

        public string UsedBy { get; set; }

        public List<PickListItem> FieldPickListValues { get; set; }

        public bool IgnoreFieldValueChange { get; set; } = false;

        public Field ParentField { get; private set; }

        public Dictionary<string, ReferenceFilterNode> ReferenceFilterCondition
        {
            get;
            set;
        }

        /// <summary>
        /// Setting a value clears FieldValueError. A caller that sets both must set the value
        /// first, or the error it just set is wiped.
        /// </summary>
        public object FieldValue
        {
            get => _fieldValue;
            set
            {
                _fieldValue = value;
                OnPropertyChanged(nameof(FieldValue));
                FieldValueError = null;
            }
        }

        public bool IsDependentPickListEnable
        {
            get => _isDependentPickListEnable;
            set
            {
                // Changes are ignored for fields that are not dependent picklists, so the value
                // stays at its initial true for them.
                if (!IsDependentPickList || value == _isDependentPickListEnable)
                    return;

                _isDependentPickListEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsHiddenReference is computed from this value, so the setter also raises a notification
        /// for it.
        /// </summary>
        public IReferenceable ReferenceValue
        {
            get { return _referenceValue; }
            set
            {
                _referenceValue = value;
                OnPropertyChanged(nameof(ReferenceValue));
                OnPropertyChanged(nameof(IsHiddenReference));
            }
        }

        /// <summary>
        /// True when no reference is set, or when the reference is an AbstractModelObject whose
        /// IsHidden() returns true. Other IReferenceable types are never hidden.
        /// </summary>
        public bool IsHiddenReference =>
            ReferenceValue == null ||
            ReferenceValue is AbstractModelObject abstractModelObject &&
            abstractModelObject.IsHidden();

        public object FieldIcon
        {
            get { return _fieldIcon; }
            set
            {
                _fieldIcon = value;
                OnPropertyChanged(nameof(FieldIcon));
            }
        }

        public ValidationMessage FieldValueError
        {
            get { return _fieldValueError; }
            set
            {
                _fieldValueError = value;
                OnPropertyChanged(nameof(FieldValueError));
            }
        }

        private object _fieldValue;
        private IReferenceable _referenceValue;
        private object _fieldIcon;
        private ValidationMessage _fieldValueError;
        /// <summary>
        /// fieldInfo is used by reference filter validation. layoutElement is the source that
        /// EvaluateRequired and ForceRequired read and write. Both stay null in the type-only
        /// constructor.
        /// </summary>
        protected readonly FieldInfo fieldInfo;
        protected readonly LayoutElement layoutElement;
        private readonly bool _isEditMode;

        public const string MultiPickListValueSeparator = ";";

        /// <summary>
        /// Builds a bare field with no layout or metadata. EvaluateRequired is not called here, and
        /// ForceRequired does nothing on such a field.
        /// </summary>
        public Field(EnumFieldType fieldType, string strFieldType)
        {
            FieldType = fieldType;
            StrFieldType = strFieldType;
        }

        /// <summary>
        /// Every read is null-tolerant, so either argument may be null and defaults are used
        /// instead: false, 0, 1 for the orders, or an empty label and list.
        /// </summary>
        public Field(FieldInfo fieldInfo, LayoutElement layoutElement, bool isEditMode)
        {
            _isDependentPickListEnable = true;
            this.fieldInfo = fieldInfo;
            this.layoutElement = layoutElement;
            _isEditMode = isEditMode;

            DefaultValue = layoutElement?.DefaultValue;
            IsDefaultedOnCreate = layoutElement?.DefaultedOnCreate ?? false;
            IsEditable = layoutElement?.Editable ?? false;

            LabelText = layoutElement?.Label ?? "";
            _allPickListItems = layoutElement?.PicklistValues?.Select(x => new PickListItem(x))?.ToArray() ?? new PickListItem[0];
            PickListValues = _allPickListItems.Any() ? new ObservableCollection<PickListItem>(_allPickListItems) : new ObservableCollection<PickListItem>();
            PickListLabels = layoutElement?.PicklistLabels;
            IsRequired = layoutElement?.Required ?? false;
            SectionHeading = layoutElement?.SectionHeading;
            SectionOrder = layoutElement?.SectionOrder ?? 1;
            TabOrder = layoutElement?.TabOrder ?? 1;

            IsAutoNumber = fieldInfo?.AutoNumber ?? false;
            IsCalculated = fieldInfo?.Calculated ?? false;
            ControllerName = fieldInfo?.ControllerName;
            // The layout's Creatable takes priority, and FieldInfo.Createable is only used when
            // the layout has no value.
            IsCreateable = layoutElement?.Creatable ?? fieldInfo?.Createable ?? false;
            IsCustom = fieldInfo?.Custom ?? false;
            DefaultValueFormula = fieldInfo?.DefaultValueFormula;
            IsDependentPickList = fieldInfo?.DependentPicklist ?? false;
            Digits = fieldInfo?.Digits ?? 0;
            ExtraTypeInfo = fieldInfo?.ExtraTypeInfo;
            IsHtmlFormatted = fieldInfo?.HtmlFormatted ?? false;
            Length = fieldInfo?.Length ?? 0;
            Name = fieldInfo?.Name;
            IsNillable = fieldInfo?.Nillable ?? false;
            Precision = fieldInfo?.Precision ?? 0;
            ReferenceTo = fieldInfo?.ReferenceTo;
            ReferenceFilterCondition = fieldInfo?.ReferenceFilterCondition;
            Scale = fieldInfo?.Scale ?? 0;
            StrFieldType = fieldInfo?.DataType;
            // DataType, or "None" when fieldInfo is null, is converted by Utils.ToEnum with
            // EnumFieldType.String given as the second argument.
            FieldType = Utils.ToEnum(fieldInfo?.DataType ?? "None", EnumFieldType.String);
            IsUnique = fieldInfo?.Unique ?? false;
            IsUpdateable = fieldInfo?.Updateable ?? false;

            FieldDefaultValue = fieldInfo?.DefaultValue;
            IsFieldDefaultedOnCreate = fieldInfo?.DefaultedOnCreate ?? false;
            FieldLabelText = fieldInfo?.Label ?? string.Empty;

            FieldPickListValues = fieldInfo?.PicklistValues?.Select(x => new PickListItem(x))?.ToList() ??
                                  new List<PickListItem>();
            UsedBy = fieldInfo?.UsedBy;

            // This must run last: it reads FieldType and PickListValues set above, and it
            // overwrites IsRequired and LabelText that were copied from the layout.
            EvaluateRequired();
        }

        /// <summary>
        /// For sources where IsSalesforce() is false, creatability alone decides. Otherwise,
        /// required fields and the FIELD_OWNERID_VELRIRIX field also use creatability alone, while
        /// other fields must be both editable and creatable.
        /// </summary>
        public bool IsEditableOnCreation(Source source)
        {
            if (!source.IsSalesforce())
                return IsCreateable;

            if (IsRequired)
                return IsCreateable;

            if (string.Equals(Name, Constants.SharedConstants.FIELD_OWNERID_VELRIRIX,
                StringComparison.OrdinalIgnoreCase))

                return IsCreateable;

            return IsEditable && IsCreateable;
        }

        /// <summary>
        /// For sources where IsSalesforce() is true, the FIELD_OWNERID_VELRIRIX field (matched
        /// case-insensitively) stays editable even when IsEditable is false.
        /// </summary>
        public bool IsEditableOnEdit(Source source)
        {
            return !source.IsSalesforce()
                ? IsEditable
                : IsEditable
                  || string.Equals(Name, Constants.SharedConstants.FIELD_OWNERID_VELRIRIX, StringComparison.OrdinalIgnoreCase);
        }

        public void ClearPicklistItems()
        {
            // IgnoreFieldValueChange stays true only while the list is replaced and the
            // requirement is recomputed, then goes back to false. An empty list makes
            // picklist-type fields not required.
            IgnoreFieldValueChange = true;
            PickListValues = new ObservableCollection<PickListItem>();
            EvaluateRequired();
            IgnoreFieldValueChange = false;
        }

        public void UpdatePickListItems(string value)
        {
            IgnoreFieldValueChange = true;
            // Keeps only the items from the full set whose IsValidForValue accepts the given
            // value. The requirement is then recomputed, because it depends on the item count.
            PickListValues = new ObservableCollection<PickListItem>(_allPickListItems.Where(x => x.IsValidForValue(value)).ToArray());
            EvaluateRequired();
            IgnoreFieldValueChange = false;
        }

        public void ForceRequired(bool required)
        {
            // Without a layout element there is nowhere to store the flag, so the call does
            // nothing. Otherwise it changes the shared LayoutElement object itself.
            if (layoutElement == null) return;
            layoutElement.Required = required;
            EvaluateRequired();
        }

        public void EvaluateRequired()
        {
            switch (FieldType)
            {
                case EnumFieldType.PickList:
                case EnumFieldType.ComboBox:
                case EnumFieldType.ContactPhone:
                case EnumFieldType.ContactEmail:
                case EnumFieldType.ContactAddress:
                    // Picklist-like fields are required only if they have at least one choice and
                    // the layout marks them required. For example, a required "Status" with three
                    // items in edit mode becomes "Status (…)" with the StrRequired resource text
                    // inside the brackets.
                    IsRequired = (PickListValues?.Count ?? 0) > 0 && (layoutElement?.Required ?? false);
                    LabelText = IsRequired && _isEditMode
                        ? $"{layoutElement?.Label} ({Application.Current.Resources["StrRequired"]})"
                        : layoutElement?.Label;
                    break;
                default:
                    IsRequired = layoutElement?.Required ?? false;
                    LabelText = layoutElement?.Label ?? "";
                    break;
            }
        }
    }
}
