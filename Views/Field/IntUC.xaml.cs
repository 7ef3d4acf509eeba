/*
 * A whole-number field control that keeps non-digits out of its text box and shows view-model
 * validation messages on it. Typed text is filtered by a regex in the preview handler, the space
 * key is swallowed separately, and pastes are checked by a handler attached on Loaded and detached
 * on Unloaded. The InputError dependency property marks or clears the validation error of the text
 * box's Text binding.
 */
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel.Validation;

namespace Views.Field
{
    public partial class IntUC
    {

        public static readonly DependencyProperty IsReadOnlyViewProperty =
            DependencyProperty.Register("IsReadOnlyView",
                                         typeof(bool),
                                         typeof(IntUC),
                                         new PropertyMetadata(false));

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle",
                                        typeof(Style),
                                        typeof(IntUC)
            );

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle",
                                        typeof(Style),
                                        typeof(IntUC)
            );

        public static readonly DependencyProperty InputErrorProperty =
            DependencyProperty.Register("InputError",
                                        typeof(ValidationMessage),
                                        typeof(IntUC),
                                        new FrameworkPropertyMetadata(null, OnInputErrorChanged)
            );

        public IntUC()
        {
            InitializeComponent();
            // The paste handler is added on each load and removed on each unload, so load and
            // unload cycles do not pile up handlers.
            Loaded += (sender, args) => DataObject.AddPastingHandler(IntTextBox, OnPaste);
            Unloaded += (sender, args) =>
                {
                    IntTextBox.Triggers.Clear();
                    IntTextBox.InputBindings.Clear();
                    DataObject.RemovePastingHandler(IntTextBox, OnPaste);
                };
        }

        /// <summary>
        /// Lets a paste through only when the data holds a string that int.TryParse accepts;
        /// anything else cancels it. "42" passes, while "abc", "4.2" or "3000000000" (beyond Int32)
        /// is cancelled. Because TryParse allows a leading sign and surrounding white space, "-5"
        /// or " 7" is accepted even though those characters cannot be typed.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            int x;
            if ((e.DataObject.GetDataPresent(typeof(string))) && int.TryParse((string) e.DataObject.GetData(typeof(string)), out x))
            {
                return;
            }
            e.CancelCommand();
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

        /// <summary>
        /// Blocks any typed text that contains a non-digit, so "-" and "." are refused.
        /// </summary>
        private void TbInt_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex intEntryParser = new Regex("[^0-9]+");
            e.Handled = intEntryParser.IsMatch(e.Text);
        }

        /// <summary>
        /// Space is swallowed here because the text box does not report it through
        /// PreviewTextInput, so the regex filter would not see it.
        /// </summary>
        private void IntTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A non-null message marks the Text binding invalid with the message text and may scroll
        /// the field into view; null clears the error.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = d as IntUC;
            if(uc == null)
            {
                return;
            }

            var validationMessage = e.NewValue as ValidationMessage;
            if(validationMessage != null)
            {
                var bindingExpression = uc.IntTextBox.GetBindingExpression(TextBox.TextProperty);
                var valdiationError = new ValidationError(new Views.DataTemplates.PseudoValidator(), bindingExpression)
                {
                    ErrorContent = validationMessage.ErrorMessage
                };
                Validation.MarkInvalid(bindingExpression, valdiationError);

                if (!validationMessage.ShouldScrollToView)
                {
                    return;
                }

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
                Validation.ClearInvalid(uc.IntTextBox.GetBindingExpression(TextBox.TextProperty));
            }
        }

        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputErrorProperty);
            set => SetValue(InputErrorProperty, value);
        }
    }
}
