using System.Windows;
using System.Windows.Controls;
using ViewModel.Validation;

namespace Views.Field
{
    /// <summary>
    /// Interaction logic for ComboBox.xaml
    /// </summary>
    public partial class ComboBoxUC
    {
        public ComboBoxUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false, so the control is editable unless a binding or setter says otherwise.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyViewProperty =
            DependencyProperty.Register(name: nameof(IsReadOnlyView),
                propertyType: typeof(bool),
                ownerType: typeof(ComboBoxUC),
                new PropertyMetadata(defaultValue: false));

        /// <summary>
        /// Read-only control
        /// </summary>
        public bool IsReadOnlyView
        {
	        get => (bool)GetValue(IsReadOnlyViewProperty);
	        set => SetValue(IsReadOnlyViewProperty, value);
        }

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register(name: nameof(TextBlockStyle),
                propertyType: typeof(Style),
                ownerType: typeof(ComboBoxUC)
            );

        public Style TextBlockStyle
        {
            get => (Style)GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register(name: nameof(TextBoxStyle),
                propertyType: typeof(Style),
                ownerType: typeof(ComboBoxUC)
            );

        public Style TextBoxStyle
        {
            get => (Style)GetValue(TextBoxStyleProperty);
            set => SetValue(TextBoxStyleProperty, value);
        }

        #region OnSelect

        /// <summary>
        /// Each button's Tag must be set, and its string form becomes the value. DataContext is
        /// dynamic, so any object with a settable FieldValue that accepts a string works. A missing
        /// member fails only at run time.
        /// </summary>
        private void OnSelect(object sender, RoutedEventArgs e)
        {
	        if (sender is Button button)
		        ((dynamic)DataContext).FieldValue = button.Tag.ToString();
        }

        #endregion

        #region Validation handling

        /// <summary>
        /// Callback that handlex the input error.
        /// Tells WPF to handle this type of error and show the message, etc.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ComboBoxUC obj))
            {
                return;
            }

            // Anything other than a ValidationMessage, null included, clears the mark, so setting
            // InputError to null is how an error is removed.
            if (e.NewValue is ValidationMessage ve)
            {
                // Validation error occurs when value is DependencyProprty.UnsetValue
                // UnSetValue is default value set with PropertyMetaData
                // Called AFTER value from source is assigned to this control

                // Create validation error for WPF using error content.

                // Validation.PropertyName is string
                var validationError = new ValidationError(
                    new DataTemplates.PseudoValidator(),
                    // This is where the binding is to computer source name by Name=FieldValue
                    // {Binding FieldValue, Mode=TwoWay, Source={x:Reference root}, ValidatesOnDataErrors=True}
                    obj.txtRaw.GetBindingExpression(TextBox.TextProperty))
                {
                    ErrorContent = ve.ErrorMessage,
                };

                // Inserts red picture in control to flag error. Shows tooltip with error message
                Validation.MarkInvalid(
                    // From WPF in control (TextBox for textbox controls)
                    obj.txtRaw.GetBindingExpression(TextBox.TextProperty),

                    // Local created (above) validation error object
                    validationError);

                // The error stays marked whether or not scrolling is requested.
                if (!ve.ShouldScrollToView)
                {
                    return;
                }

                // When the parent is a FrameworkElement, it is scrolled to instead of this
                // control, so the whole enclosing element shows. Otherwise the control itself is
                // scrolled to.
                if (obj.Parent is FrameworkElement frameworkElement)
                {
                    // Brings this control halfway into focus
                    frameworkElement.BringIntoView();
                }
                else
                {
                    obj.BringIntoView();
                }
            }
            else
            {
                // Removes all errors from the control visually
                Validation.ClearInvalid(
                    obj.txtRaw.GetBindingExpression(TextBox.TextProperty));
            }
        }

        /// <summary>
        /// The registration's null default matters: WPF calls OnInputErrorChanged only when the
        /// value changes. The first message fires it, but assigning an equal message again does
        /// not, so reset to null before showing the same error again.
        /// </summary>
        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputErrorProperty);
            set => SetValue(value: value,
                dp: InputErrorProperty);
        }

        // Using a DependencyProperty as the backing store for InputError.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InputErrorProperty =
                    DependencyProperty.Register(name: nameof(InputError),
                propertyType: typeof(ValidationMessage),
                ownerType: typeof(ComboBoxUC),
                typeMetadata:new FrameworkPropertyMetadata(defaultValue: null, // must be null for this to work
                propertyChangedCallback: OnInputErrorChanged)
            );


        #endregion
    }
}
