/*
 * Wraps a toggle button with a read-only mode, styles, a CheckedChanged command and a validation
 * display. The command is emptied when the control unloads and re-read from its binding when it
 * loads again. InputError drives both the WPF validation mark and the border of BgTextBox.
 * IsChecked and the style properties only store values for the XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewModel.Validation;
using Views.DataTemplates;

namespace Views.Field
{
    public partial class ToggleUC
    {
        public ToggleUC()
        {
            InitializeComponent();
            // SetCurrentValue clears the command without removing its binding, which lets the
            // Loaded handler below restore it by pushing the source value to the target again. A
            // plain SetValue would replace the binding and leave nothing to restore.
            Unloaded += (sender, args) => { SetCurrentValue(CheckedChangedProperty, null); };
            // The null-conditional skips the refresh when CheckedChanged was set directly rather
            // than bound.
            Loaded += (sender, args) => { GetBindingExpression(CheckedChangedProperty)?.UpdateTarget(); };
        }
       

        public static readonly DependencyProperty IsReadOnlyViewProperty = DependencyProperty.Register(
           nameof(IsReadOnlyView),
           typeof(bool),
           typeof(ToggleUC),
           new PropertyMetadata(false)
       );


        public bool IsReadOnlyView
        {
            get => (bool)GetValue(IsReadOnlyViewProperty);
            set => SetValue(IsReadOnlyViewProperty, value);
        }

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            nameof(IsChecked),
            typeof(bool),
            typeof(ToggleUC),
            new PropertyMetadata(false)
        );

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public static readonly DependencyProperty ToggleBtnStyleProperty = DependencyProperty.Register(
            nameof(ToggleBtnStyle),
            typeof(Style),
            typeof(ToggleUC)
        );


        public Style ToggleBtnStyle
        {
            get => (Style)GetValue(ToggleBtnStyleProperty);
            set => SetValue(ToggleBtnStyleProperty, value);
        }

        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register(
    nameof(TextBlockStyle),
    typeof(Style),
    typeof(ToggleUC)
);


        public Style TextBlockStyle
        {
            get => (Style)GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }

        public static readonly DependencyProperty CheckedChangedProperty = DependencyProperty.Register(
            nameof(CheckedChanged),
            typeof(ICommand),
            typeof(ToggleUC)
        );

        public ICommand CheckedChanged
        {
            get => (ICommand)GetValue(CheckedChangedProperty);
            set => SetValue(CheckedChangedProperty, value);
        }

        private void ToggleBtn_OnChecked(object sender, RoutedEventArgs e)
        {

        }

        private void ToggleBtn_OnUnchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Validation is shown through the Text binding of BgTextBox rather than through the toggle
        /// itself. The mark is paired with a visible border: 1 pixel and black while a message is
        /// present, 0 and transparent once it is cleared.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ToggleUC view))
                return;
            if (e.NewValue is ValidationMessage inputError)
            {
                var validationError = new ValidationError(new PseudoValidator(), view.BgTextBox.GetBindingExpression(TextBox.TextProperty))
                {
                    ErrorContent = inputError.ErrorMessage
                };
                Validation.MarkInvalid(view.BgTextBox.GetBindingExpression(TextBox.TextProperty), validationError);
                view.BgTextBox.BorderBrush = Brushes.Black;
                view.BgTextBox.BorderThickness = new Thickness(1);
                // The parent is scrolled to when it is a FrameworkElement, so the surrounding row
                // becomes visible; otherwise the control scrolls itself into view.
                if (inputError.ShouldScrollToView)
                {
                    if (view.Parent is FrameworkElement frameworkElement)
                        frameworkElement.BringIntoView();
                    else
                        view.BringIntoView();
                }
            }
            else
            {
                Validation.ClearInvalid(view.BgTextBox.GetBindingExpression(TextBox.TextProperty));
                view.BgTextBox.BorderBrush = Brushes.Transparent;
                view.BgTextBox.BorderThickness = new Thickness(0);
            }
        }

        /// <summary>
        /// Any value that is not a ValidationMessage, including null, takes the clearing branch of
        /// the callback, which also hides the border.
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty = DependencyProperty.Register(
            "InputError",
            typeof(ValidationMessage),
            typeof(ToggleUC),
            new FrameworkPropertyMetadata(null, OnInputErrorChanged)
        );

        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputErrorProperty);
            set => SetValue(InputErrorProperty, value);
        }
    }
}
