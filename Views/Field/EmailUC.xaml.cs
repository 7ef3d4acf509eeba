/*
 * An e-mail field control that shows view-model validation messages on its text box. It applies no
 * input filtering of its own. The InputError dependency property marks the text box's Text binding
 * invalid with the message, or clears the error when set to null, and can scroll the field into
 * view.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ViewModel.Validation;

namespace Views.Field
{
    public partial class EmailUC
    {
        /// <summary>
        /// Defaults to false; the two style properties below have no default and stay null unless
        /// set.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyViewProperty =
            DependencyProperty.Register("IsReadOnlyView",
                                         typeof(bool),
                                         typeof(EmailUC),
                                         new PropertyMetadata(false));

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle",
                                        typeof(Style),
                                        typeof(EmailUC)
            );

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle",
                                        typeof(Style),
                                        typeof(EmailUC)
            );

        /// <summary>
        /// Changing this property is the only path in this class that marks or clears the text
        /// box's validation error.
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty =
            DependencyProperty.Register("InputError",
                                        typeof(ValidationMessage),
                                        typeof(EmailUC),
                                        new FrameworkPropertyMetadata(null, OnInputErrorChanged)
            );

        public EmailUC()
        {
            InitializeComponent();
            // Only input bindings are cleared on unload; no triggers or paste handlers are
            // involved here.
            Unloaded += (sender, args) => EmailTextBox.InputBindings.Clear();
        }

        public bool IsReadOnlyView
        {
            get => (bool)GetValue(IsReadOnlyViewProperty);
            set => SetValue(IsReadOnlyViewProperty, value);
        }

        public Style TextBoxStyle
        {
            get => (Style)GetValue(TextBoxStyleProperty);
            set => SetValue(TextBoxStyleProperty, value);
        }

        public Style TextBlockStyle
        {
            get => (Style)GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }

        private void TextBox_OnPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every change of InputError. A non-null message builds a ValidationError whose
        /// ErrorContent is the message text and attaches it to the Text binding; a null value
        /// removes the error that MarkInvalid attached.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = d as EmailUC;
            if(uc == null)
            {
                return;
            }

            var validationMessage = e.NewValue as ValidationMessage;
            if(validationMessage != null)
            {
                var bindingExpression = uc.EmailTextBox.GetBindingExpression(TextBox.TextProperty);
                var valdiationError = new ValidationError(new Views.DataTemplates.PseudoValidator(), bindingExpression)
                {
                    ErrorContent = validationMessage.ErrorMessage
                };
                Validation.MarkInvalid(bindingExpression, valdiationError);

                // Messages without the scroll flag stop here, after marking.
                if (!validationMessage.ShouldScrollToView)
                {
                    return;
                }

                // Scrolls the logical parent when it is a FrameworkElement; otherwise the control
                // scrolls itself.
                if (uc.Parent is FrameworkElement)
                {
                    ((FrameworkElement)uc.Parent).BringIntoView();
                }
                else
                {
                    uc.BringIntoView();
                }
            }
            else
            {
                Validation.ClearInvalid(uc.EmailTextBox.GetBindingExpression(TextBox.TextProperty));
            }
        }

        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputErrorProperty);
            set => SetValue(InputErrorProperty, value);
        }
    }
}
