/*
 * Base for form field view models. It holds the field's metadata, the shown label, the required
 * and read-only flags, two separate validity states with their messages, and the WPF element that
 * displays the field. Each setter raises a change notification only when the value actually
 * differs. Subclasses supply Load and may override Validate, and they report edited values keyed
 * by Id through ValueSink.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Windows;
using Shared.Metadata;

namespace ViewModel.Edit
{
    public abstract class CxFormElementVm : VmBase
    {
        public CxFormElementInfo Info { get; }

        public string Id => Info.Id;

        public string FieldType => Info.Field.DataType;

        /// <summary>
        /// Id, FieldType and Section read through Info, so Info and its Field and Layout must be
        /// non-null when they are read.
        /// </summary>
        public string Section => Info.Layout.SectionHeading;

        /// <summary>
        /// Looked up on every access; a missing resource yields null.
        /// </summary>
        protected static string RequiredText => Application.Current.Resources["StrRequired"]?.ToString();

        private bool _required;
        private bool _isValid;
        private string _errorMessage;
        private string _label;
        private FrameworkElement _element;
        /// <summary>
        /// Rule validity is tracked apart from IsValid, and the Validate here does not touch it.
        /// </summary>
        private string _ruleError;
        private bool _isRuleValid;
        private bool _isReadOnly;

        public string Label
        {
            get => _label;
            set
            {
                if (value == _label)
                    return;
                _label = value;
                OnPropertyChanged(nameof(Label));
            }
        }

        public bool Required
        {
            get => _required;
            set
            {
                if (value == _required)
                    return;
                _required = value;
                OnPropertyChanged(nameof(Required));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (value == _isReadOnly)
                    return;
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (value == _isValid)
                    return;
                _isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public bool IsRuleValid
        {
            get => _isRuleValid;
            set
            {
                if (value == _isRuleValid)
                    return;
                _isRuleValid = value;
                OnPropertyChanged(nameof(IsRuleValid));
            }
        }

        public string RuleError
        {
            get => _ruleError;
            set
            {
                if (value == _ruleError)
                    return;
                _ruleError = value;
                OnPropertyChanged(nameof(RuleError));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (value == _errorMessage)
                    return;
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public FrameworkElement Element
        {
            get => _element;
            set
            {
                if (Equals(value, _element))
                    return;
                _element = value;
                OnPropertyChanged(nameof(Element));
            }
        }

        /// <summary>
        /// Receives (Id, value) pairs; while null, the element is unconnected and nothing is
        /// reported.
        /// </summary>
        public Subject<KeyValuePair<string, object>> ValueSink { get; set; }

        /// <summary>
        /// Runs synchronously on the UI dispatcher and only scrolls Element into view; it does
        /// nothing when no element is attached.
        /// </summary>
        public void Focus()
        {
            Application.Current.Dispatcher.Invoke(() => { Element?.BringIntoView(); });
        }

        /// <summary>
        /// By default every value is valid; subclasses replace this with their own checks.
        /// </summary>
        public virtual void Validate()
        {
            IsValid = true;
            ErrorMessage = null;
        }

        public abstract void Load(object seed);

        /// <summary>
        /// For layout label "Name" with Required set, the result is "Name (" plus the StrRequired
        /// resource plus ")". The Required setter does not call this, so call UpdateLabel after
        /// changing Required to refresh Label.
        /// </summary>
        protected void UpdateLabel()
        {
            Label = Required ? $"{Info.Layout.Label} ({RequiredText})" : Info.Layout.Label;
        }

        /// <summary>
        /// IsValid and IsRuleValid start true, and the label is built once from Info.Layout, which
        /// must be non-null.
        /// </summary>
        protected CxFormElementVm(CxFormElementInfo info)
        {
            Info = info;
            Required = info.Layout.Required;
            IsValid = true;
            IsRuleValid = true;
            UpdateLabel();
        }
    }
}
