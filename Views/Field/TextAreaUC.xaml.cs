/*
 * Code-behind for a multi-line text field control. It exposes a read-only flag, text box and text
 * block styles, and an input error as dependency properties. A non-null InputError attaches a
 * validation error to the Text binding of TextArea and can scroll the control's area into view;
 * null removes the error. When unloaded, the control removes the input bindings and triggers of
 * TextArea.
 */
using System.Windows;
using System.Windows.Controls;
using ViewModel.Models.MetaData;
using ViewModel.Validation;
using Views.DataTemplates;

namespace Views.Field
{
    public partial class TextAreaUC
    {
        public TextAreaUC()
        {
            InitializeComponent();
            // On unload, the input bindings and triggers of TextArea are removed. This class
            // registers no Loaded handler, so they are not put back if the same instance is loaded
            // again.
            Unloaded += (sender, args) =>
            {
                TextArea.InputBindings.Clear();
                TextArea.Triggers.Clear();
            };
        }

        /// <summary>
        ///     A DependencyProperty for the Uc input box/text block
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyViewProperty = DependencyProperty.Register("IsReadOnlyView", typeof(bool), typeof(TextAreaUC), new PropertyMetadata(default(bool)));

        /// <summary>
        ///     Getter-Setter for the UC input box/text block
        /// </summary>
        public bool IsReadOnlyView
        {
            get { return (bool)GetValue(IsReadOnlyViewProperty); }
            set { SetValue(IsReadOnlyViewProperty, value); }
        }

        /// <summary>
        ///     A DependencyProperty for the input box/text block
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(TextAreaUC));

        /// <summary>
        ///     Getter-Setter for the input box/text block
        /// </summary>
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        /// <summary>
        ///     A DependencyProperty for the box
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(TextAreaUC));

        /// <summary>
        ///     Getter-Setter for the box
        /// </summary>
        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }


        /// <summary>
        ///     A DependencyProperty for the input error
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty = DependencyProperty.Register("InputError", typeof(ValidationMessage), typeof(TextAreaUC),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnInputErrorChanged)));

        /// <summary>
        /// Called when InputError changes. A ValidationMessage is turned into a ValidationError
        /// with ErrorMessage as its content and PseudoValidator as its rule. That error is marked
        /// on the binding expression of TextArea.Text, which therefore needs to be data-bound.
        /// Null, or a non-ValidationMessage value, clears the error.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance comes from d; other types are ignored.
            if (!(d is TextAreaUC tTpl)) return;

            var validationMessage = e.NewValue as ValidationMessage;
            if (validationMessage != null)
            {
                var error = new ValidationError(new PseudoValidator(), tTpl.TextArea.GetBindingExpression(TextBox.TextProperty)) { ErrorContent = validationMessage.ErrorMessage };
                Validation.MarkInvalid(tTpl.TextArea.GetBindingExpression(TextBox.TextProperty), error);
                // Marking has already happened; ShouldScrollToView only decides whether to scroll
                // as well.
                if (!validationMessage.ShouldScrollToView) return;
                // Prefers scrolling the FrameworkElement parent into view so the containing
                // element shows; falls back to the control itself.
                var componentParent = tTpl.Parent as FrameworkElement;
                if (componentParent != null)
                    componentParent.BringIntoView();
                else
                    tTpl.BringIntoView();
            }
            else
            {
                // Clears errors on the Text binding expression, removing what MarkInvalid added.
                Validation.ClearInvalid(tTpl.TextArea.GetBindingExpression(TextBox.TextProperty));
            }
        }

        /// <summary>
        ///     Getter-Setter for the input error
        /// </summary>
        public ValidationMessage InputError
        {
            get { return (ValidationMessage)GetValue(InputErrorProperty); }
            set { SetValue(InputErrorProperty, value); }
        }
    }
}
