/*
 * Hosts an email text box and passes view-model validation messages onto it. When InputError is
 * set to a ValidationMessage, the callback marks the Text binding of EmailTextBox invalid with
 * that message. Any other value clears the mark. PickListLabels and TextBoxStyle have no callbacks
 * and only hold values for the XAML to bind against.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ViewModel.Validation;
using Views.DataTemplates;

namespace Views.Field.Group
{
    public partial class EmailGroupItem
    {
        public EmailGroupItem()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PickListLabelsProperty = DependencyProperty.Register(
            nameof(PickListLabels),
            typeof(List<string>),
            typeof(EmailGroupItem)
        );

        public IList<string> PickListLabels
        {
            get => (IList<string>)GetValue(PickListLabelsProperty);
            set => SetValue(PickListLabelsProperty, value);
        }

        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register(
            nameof(TextBoxStyle),
            typeof(Style),
            typeof(EmailGroupItem)
        );

        public Style TextBoxStyle
        {
            get => (Style)GetValue(TextBoxStyleProperty);
            set => SetValue(TextBoxStyleProperty, value);
        }

        /// <summary>
        /// Runs on every InputError change. The error is attached to the Text binding expression
        /// rather than raised by a binding rule, so WPF shows its usual validation display even
        /// though this method does not validate the text itself.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is EmailGroupItem view))
                return;
            if (e.NewValue is ValidationMessage inputError)
            {
                var validationError = new ValidationError(new PseudoValidator(), view.EmailTextBox.GetBindingExpression(TextBox.TextProperty))
                {
                    ErrorContent = inputError.ErrorMessage
                };
                Validation.MarkInvalid(view.EmailTextBox.GetBindingExpression(TextBox.TextProperty), validationError);
                // Scrolling targets the parent when it is a FrameworkElement, so the surrounding
                // row is brought into view; otherwise the control itself is.
                if (inputError.ShouldScrollToView)
                {
                    if (view.Parent is FrameworkElement frameworkElement)
                        frameworkElement.BringIntoView();
                    else
                        view.BringIntoView();
                }
            }
            else
                Validation.ClearInvalid(view.EmailTextBox.GetBindingExpression(TextBox.TextProperty));
        }

        /// <summary>
        /// This is registered under the name InputError so that it matches the CLR property below,
        /// even though the field has a different name.
        /// </summary>
        public static readonly DependencyProperty InputValidationMessageProperty = DependencyProperty.Register(
            "InputError",
            typeof(ValidationMessage),
            typeof(EmailGroupItem),
            new FrameworkPropertyMetadata(null, OnInputErrorChanged)
        );

        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputValidationMessageProperty);
            set => SetValue(InputValidationMessageProperty, value);
        }
    }
}
