/*
 * A numeric field control that lets through only digits and at most one typed decimal point, and
 * shows view-model validation messages on its text box. Keystrokes are filtered in the preview
 * handler before they reach the text box. Whenever the InputError dependency property changes, it
 * marks or clears the WPF validation state of the text box's Text binding.
 */
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel.Validation;

namespace Views.Field
{
    public partial class DoubleUC
    {
        /// <summary>
        /// Any character that is neither a digit nor a dot; applied while the text has no dot yet.
        /// </summary>
        private const string DECIMAL_PATTERN = "[^0-9.]";
        /// <summary>
        /// Any non-digit, dot included; applied once the text holds a dot, so a second one is
        /// refused.
        /// </summary>
        private const string DIGIT_PATTERN = "[^0-9]";

        public static readonly DependencyProperty IsReadOnlyViewProperty =
            DependencyProperty.Register("IsReadOnlyView",
                                         typeof(bool),
                                         typeof(DoubleUC),
                                         new PropertyMetadata(false));

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle",
                                        typeof(Style),
                                        typeof(DoubleUC)
            );

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle",
                                        typeof(Style),
                                        typeof(DoubleUC)
            );

        /// <summary>
        /// The change callback runs only when the stored value changes, so assigning an equal
        /// message again does not re-mark the field.
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty =
            DependencyProperty.Register("InputError",
                                        typeof(ValidationMessage),
                                        typeof(DoubleUC),
                                        new FrameworkPropertyMetadata(null, OnInputErrorChanged)
            );

        public DoubleUC()
        {
            InitializeComponent();
            // When the control is unloaded, the text box's input bindings and triggers are
            // dropped.
            Unloaded += (sender, args) =>
                {
                    DoubleTextBox.InputBindings.Clear();
                    DoubleTextBox.Triggers.Clear();
                };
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

        /// <summary>
        /// Setting Handled blocks the typed text. With "3.1" shown, typing "." matches the
        /// digit-only pattern and is blocked; with "31" shown, "." passes the decimal pattern and
        /// is accepted. Pasted text does not go through this handler.
        /// </summary>
        private void TbDouble_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if(textbox != null && textbox.Text.IndexOf('.') != -1)
            {
                e.Handled = Regex.IsMatch(e.Text, DIGIT_PATTERN);
            }
            else
            {
                e.Handled = Regex.IsMatch(e.Text, DECIMAL_PATTERN);
            }
        }

        public Style TextBlockStyle
        {
            get => (Style)GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }

        /// <summary>
        /// A non-null message marks the Text binding invalid with the message as its error content,
        /// so the text box's validation visuals show it; null clears that error.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = d as DoubleUC;
            if(uc == null)
            {
                return;
            }

            var validationMessage = e.NewValue as ValidationMessage;
            if(validationMessage != null)
            {
                var bindingExpression = uc.DoubleTextBox.GetBindingExpression(TextBox.TextProperty);
                var valdiationError = new ValidationError(new Views.DataTemplates.PseudoValidator(), bindingExpression)
                {
                    ErrorContent = validationMessage.ErrorMessage
                };
                Validation.MarkInvalid(bindingExpression, valdiationError);

                if (!validationMessage.ShouldScrollToView)
                {
                    return;
                }

                // When scrolling is requested, the logical parent is brought into view if it is a
                // FrameworkElement; otherwise the control itself is.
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
                Validation.ClearInvalid(uc.DoubleTextBox.GetBindingExpression(TextBox.TextProperty));
            }
        }

        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputErrorProperty);
            set => SetValue(InputErrorProperty, value);
        }
    }
}
