/*
 * Code-behind for a currency entry field. It filters typed characters so the inner text box takes
 * only digits, with a '.' accepted only while the box holds none. It exposes style and read-only
 * settings as dependency properties. It also turns an InputError value into a WPF validation error
 * on the text box's Text binding. Setting InputError to a message marks that binding invalid and
 * may scroll the field into view, and setting it to null clears the error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel.Validation;

namespace Views.Field
{
    /// <summary>
    /// Interaction logic for CurrencyUC.xaml
    /// </summary>
    public partial class CurrencyUC
    {
        public static readonly DependencyProperty IsReadOnlyViewProperty =
            DependencyProperty.Register("IsReadOnlyView", typeof (Boolean), typeof (CurrencyUC), new PropertyMetadata(false));

        /// <summary>
        /// A character class matching anything that is not a digit or '.'; a match anywhere in the
        /// typed text rejects that input.
        /// </summary>
        private const string DECIMAL_PATTERN = "[^0-9.]";
        /// <summary>
        /// A stricter class used once the text already contains a '.', so a further point is
        /// refused.
        /// </summary>
        private const string DIGIT_PATTERN = "[^0-9]";

        /// <summary>
        /// Initializes a new instance of the <see cref="CurrencyUC"/> class.
        /// </summary>
        public CurrencyUC()
        {
            // must remove the InputBindings and Triggers or it'll crash
            InitializeComponent();
            // The collections are emptied on Unloaded, so a control that is unloaded and later
            // loaded again keeps them empty.
            Unloaded += (sender, args) =>
            {
                TbCurrency.InputBindings.Clear();
                TbCurrency.Triggers.Clear();
            };
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsReadOnlyView
        {
            get { return (Boolean)GetValue(IsReadOnlyViewProperty); }
            set { SetValue(IsReadOnlyViewProperty, value); }
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof (Style), typeof (CurrencyUC));

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof (Style), typeof (CurrencyUC));

        public Style TextBoxStyle
        {
            get {return (Style)GetValue(TextBoxStyleProperty);}
            set { SetValue(TextBoxStyleProperty, value);}
        }

        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }


        /// <summary>
        /// Setting Handled to true cancels the text input. Example: with text "12.5", typing "."
        /// matches DIGIT_PATTERN and is blocked, while "7" passes. With "125", typing "." passes
        /// DECIMAL_PATTERN. If the sender is not a TextBox, the looser pattern applies.
        /// </summary>
        private void TbCurrency_OnPreviewTextInput(Object sender, TextCompositionEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && tb.Text.IndexOf('.') != -1)
                e.Handled = Regex.IsMatch(e.Text, DIGIT_PATTERN);
            else
                e.Handled = Regex.IsMatch(e.Text, DECIMAL_PATTERN);
        }

        /// <summary>
        /// Runs when InputError changes value. A non-null message is wrapped in a ValidationError
        /// bound to the text box's Text binding expression, with ErrorMessage as its content and a
        /// DataTemplates.PseudoValidator as the rule argument. Validation.MarkInvalid then applies
        /// it. A null message removes the error with Validation.ClearInvalid.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = d as CurrencyUC;
            // ReSharper disable PossibleNullReferenceException
            var vm = e.NewValue as ValidationMessage;
            // ReSharper restore PossibleNullReferenceException
            if (parent == null)
                return;

            if (vm != null)
            {
                var validationError =
                    new ValidationError(new DataTemplates.PseudoValidator(), parent.TbCurrency.GetBindingExpression(TextBox.TextProperty))
                    {
                        ErrorContent = vm.ErrorMessage
                    };
                Validation.MarkInvalid(
                    parent.TbCurrency.GetBindingExpression(
                        TextBox.TextProperty), validationError);

                // Scrolling happens only when the message asks for it. The parent FrameworkElement
                // is brought into view when there is one, so its surroundings show too; otherwise
                // the control scrolls itself.
                if (!vm.ShouldScrollToView)
                    return;
                var element = parent.Parent as FrameworkElement;
                if (element != null)
                    element.BringIntoView();
                else
                    parent.BringIntoView();
            }
            else
                Validation.ClearInvalid(parent.TbCurrency.GetBindingExpression(TextBox.TextProperty));
        }

        /// <summary>
        /// The default is null, meaning no error. The callback fires only when the value actually
        /// changes, so assigning the same message instance again does not mark the box a second
        /// time.
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty =
            DependencyProperty.Register("InputError", typeof (ValidationMessage), typeof (CurrencyUC),
                new FrameworkPropertyMetadata(null,
                    OnInputErrorChanged));

        public ValidationMessage InputError
        {
            get { return (ValidationMessage) GetValue(InputErrorProperty); }
            set { SetValue(InputErrorProperty, value); }
        }
    }
}
