/*
 * Code-behind for a pick-list field control that exposes dependency properties for its XAML to
 * bind: a read-only flag, text block and text box styles, a selection-changed command and an input
 * error. Setting InputError to a ValidationMessage attaches a validation error to the Text binding
 * of BgTextBox, so the error shows on that box, and can scroll the control's area into view.
 * Setting it to null removes the error. The control drops the command and the combo box's input
 * bindings when unloaded, and re-reads the bound command when loaded again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel.Validation;
using Views.DataTemplates;

namespace Views.Field
{
    public partial class PickListUC
    {
        public PickListUC()
        {
            InitializeComponent();
            // On unload, SetCurrentValue sets the command to null while leaving any binding on
            // SelectionChanged in place. SetValue would replace that binding, and the Loaded
            // handler below could then not restore the command.
            Unloaded += (sender, args) =>
            {
                CmBox.InputBindings.Clear();
                SetCurrentValue(SelectionChangedProperty, null);
            };
            // UpdateTarget pulls the bound command back into SelectionChanged after the unload
            // handler nulled it. If the property is not bound, GetBindingExpression returns null
            // and the null-conditional call does nothing. The combo box input bindings cleared on
            // unload are not re-added here.
            Loaded += (sender, args) => { GetBindingExpression(SelectionChangedProperty)?.UpdateTarget(); };
        }

        /// <summary>
        ///     A DependencyProperty for the Uc input box/text block
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyViewProperty = DependencyProperty.Register("IsReadOnlyView", typeof(bool), typeof(PickListUC), new PropertyMetadata(default(bool)));

        /// <summary>
        ///     Getter-Setter for the UC input box/text block
        /// </summary>
        public bool IsReadOnlyView
        {
            get { return (bool)GetValue(IsReadOnlyViewProperty); }
            set { SetValue(IsReadOnlyViewProperty, value); }
        }

        /// <summary>
        ///     A DependencyProperty for the box
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(PickListUC));

        /// <summary>
        ///     Getter-Setter for the box
        /// </summary>
        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }

        /// <summary>
        ///     A DependencyProperty for the box
        /// </summary>
        public static readonly DependencyProperty SelectionChangedProperty = DependencyProperty.Register("SelectionChanged", typeof(ICommand), typeof(PickListUC));

        /// <summary>
        ///     Getter-Setter for the box
        /// </summary>
        public ICommand SelectionChanged
        {
            get { return (ICommand)GetValue(SelectionChangedProperty); }
            set { SetValue(SelectionChangedProperty, value); }
        }

        /// <summary>
        ///     A DependencyProperty for the input box/text block
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(PickListUC));

        /// <summary>
        ///     Getter-Setter for the input box/text block
        /// </summary>
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        /// <summary>
        ///     A DependencyProperty for the input error
        /// </summary>
        public static readonly DependencyProperty InputValidationMessageProperty = DependencyProperty.Register("InputError", typeof(ValidationMessage), typeof(PickListUC),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnInputErrorChanged)));

        /// <summary>
        ///     Getter-Setter for the input error
        /// </summary>
        public ValidationMessage InputError
        {
            get { return (ValidationMessage)GetValue(InputValidationMessageProperty); }
            set { SetValue(InputValidationMessageProperty, value); }
        }

        /// <summary>
        /// Maps InputError changes onto WPF validation. A ValidationMessage is passed to
        /// Validation.MarkInvalid as a ValidationError whose content is its ErrorMessage.
        /// PseudoValidator is passed as the rule. Null, or any value that is not a
        /// ValidationMessage, clears the error instead. The error attaches to the binding
        /// expression of BgTextBox.Text, so that property is expected to be data-bound.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Property callbacks are static, so the instance is recovered from d; any other type
            // is ignored.
            if (!(d is PickListUC tTpl)) return;

            var validationMessage = e.NewValue as ValidationMessage;
            if (validationMessage != null)
            {
                var error = new ValidationError(new PseudoValidator(), tTpl.BgTextBox.GetBindingExpression(TextBox.TextProperty)) { ErrorContent = validationMessage.ErrorMessage };
                Validation.MarkInvalid(tTpl.BgTextBox.GetBindingExpression(TextBox.TextProperty), error);
                // The error stays marked either way; only the scrolling depends on
                // ShouldScrollToView.
                if (!validationMessage.ShouldScrollToView) return;
                // When the parent is a FrameworkElement, bringing it into view shows the whole
                // containing element rather than only this control. Without such a parent, the
                // control scrolls itself into view.
                var componentParent = tTpl.Parent as FrameworkElement;
                if (componentParent != null)
                    componentParent.BringIntoView();
                else
                    tTpl.BringIntoView();
            }
            else
            {
                // Removes the errors recorded on that same Text binding expression, so the error
                // display goes away.
                Validation.ClearInvalid(tTpl.BgTextBox.GetBindingExpression(TextBox.TextProperty));
            }
        }
    }
}
