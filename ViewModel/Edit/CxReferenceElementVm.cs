/*
 * Holds a form field that points at another record and stores the same reference object it shows.
 * Setting the shown value picks an icon from the record type and resolves the reference in the
 * background to fill Display. Validate checks the required rule and, when the field's metadata
 * holds a filter for the record's type, resolves the record and waits for the filter's result. The
 * picker command hands this element to the callback given at construction.
 */
using Shared;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models.Abstract;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Shared.Constants;
using ViewModel.Properties;
using ViewModel.Validation;

namespace ViewModel.Edit
{
    public class CxReferenceElementVm : CxFormElementVm<AmoReference, AmoReference>
    {
        private string _display;
        private object _icon;
        private ICommand _cmdPicker;

        /// <summary>
        /// The base runs first, so the value is stored before the icon and display text change.
        /// </summary>
        protected override void SetUiValue(AmoReference value)
        {
            base.SetUiValue(value);
            if (value != null)
            {
                switch (value.Type)
                {
                    case "Account":
                        Icon = Application.Current.Resources["IconAccountRef"];
                        break;
                    case "Contact":
                        Icon = Application.Current.Resources["IconUserRef"];
                        break;
                    case "Lead":
                        Icon = Application.Current.Resources["IconLeadRef"];
                        break;
                    case "Opportunity":
                        Icon = Application.Current.Resources["IconMoney"];
                        break;
                    default:
                        // A user reference reuses the contact icon. Other unlisted types leave the
                        // icon as it was before.
                        if (value.Type == SharedConstants.META_USER)
                            Icon = Application.Current.Resources["IconUserRef"];
                        break;
                }

                // Resolution runs on a thread-pool task that isn't awaited, so Display is filled
                // in later from that task rather than before SetUiValue returns.
                Task.Run(async () =>
                {
                    var cruxObject = await ServiceInteractions.AmoRuntime.ResolveReference(value);
                    Display = cruxObject.Display;
                } );
                
            }
            else
            {
                // Clearing the value clears both the display text and the icon.
                Display = null;
                Icon = null;
            }
        }

        public override void Validate()
        {
            IsValid = !Required || _uiValue != null;
            if (!IsValid)
            {
                ErrorMessage = Application.Current.Resources["StrFieldRequired"]?.ToString();
                return;
            }

            ErrorMessage = null;

            if (_uiValue != null && Info.Field.ReferenceFilterCondition != null)
            {
                // A filter applies only to the referenced record's type, and types without an
                // entry pass with the error already cleared.
                if (!Info.Field.ReferenceFilterCondition.TryGetValue(_uiValue.Type, out var filterNode)) return;
                // The task resolves the record and evaluates the filter node against it, using
                // this field's formula context and accessor resolver.
                var validationTask = Task.Run(async () =>
                {
                    try
                    {
                        var cruxObject = await ServiceInteractions.AmoRuntime.ResolveReference(_uiValue);
                        var validator = new FilterValidator(ServiceInteractions, filterNode);
                        return await validator.IsValidFor(cruxObject, new FormulaFieldContext(Info.Field, AccessorResolver));

                    }
                    catch (Exception)
                    {
                        // Any failure while resolving or evaluating counts as valid, so the error
                        // message stays cleared.
                        return true;
                    }
                });
                // Validate blocks until the filter result is known, so IsValid and ErrorMessage
                // are final when it returns.
                validationTask.Wait();
                IsValid = validationTask.Result;

                if (!IsValid)
                {
                    // Uses the filter's own message when it has one, and a fixed text otherwise.
                    ErrorMessage = filterNode.ErrorMessage ?? "Selection no longer valid";
                }
            }
        }

        protected override AmoReference UiToValue(AmoReference uiValue)
        {
            return uiValue;
        }

        protected override AmoReference ValueToUi(AmoReference value)
        {
            return value;
        }

        public CxReferenceElementVm(IServiceInteractions serviceInteractions, Action<CxReferenceElementVm> showPicker, CxFormElementInfo info, IAccessorResolver accessorResolver) : base(info)
        {
            ServiceInteractions = serviceInteractions;
            AccessorResolver = accessorResolver;
            // Copies the target record types from the field metadata into an array, so ReferenceTo
            // must not be null.
            Types = info.Field.ReferenceTo.ToArray();
            // The command ignores its parameter and passes this element to showPicker.
            CmdPicker = new RelayCommand(x => { showPicker.Invoke(this); });
        }

        public IServiceInteractions ServiceInteractions { get; }

        public IAccessorResolver AccessorResolver { get; }

        public string[] Types { get; set; }

        public string Display
        {
            get => _display;
            set
            {
                if (value == _display) return;
                _display = value;
                OnPropertyChanged(nameof(Display));
            }
        }

        public object Icon
        {
            get => _icon;
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public ICommand CmdPicker
        {
            get => _cmdPicker;
            set
            {
                if (Equals(value, _cmdPicker)) return;
                _cmdPicker = value;
                OnPropertyChanged(nameof(CmdPicker));
            }
        }
    }
}
