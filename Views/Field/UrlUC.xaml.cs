/*
 * Hosts a URL text box with read-only and style properties and shows view-model validation
 * messages on it. On unload, the constructor's handlers detach every input binding and trigger
 * from UrlTextBox and keep them in local arrays, then put them back on the next load. InputError
 * works as in the other field controls: a ValidationMessage marks the Text binding invalid and may
 * scroll the control into view, and anything else clears the mark.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel.Validation;
using Views.DataTemplates;

namespace Views.Field
{
    public partial class UrlUC
    {
        public UrlUC()
        {
            InitializeComponent();
            // Both handlers share these arrays through their closures. Null means nothing is held,
            // which is the state before the first unload and after each restore.
            InputBinding[] savedBindings = null;
            TriggerBase[] savedTriggers = null;
            Loaded += (sender, args) =>
            {
                // A load with nothing saved, such as the first one, leaves the text box as the
                // XAML built it.
                if (savedBindings == null)
                    return;
                foreach (var binding in savedBindings)
                    UrlTextBox.InputBindings.Add(binding);
                foreach (var trigger in savedTriggers)
                    UrlTextBox.Triggers.Add(trigger);
                savedBindings = null;
                savedTriggers = null;
            };
            Unloaded += (sender, args) =>
            {
                // A snapshot is taken only when none is held, so a second unload with no load in
                // between does not overwrite the saved items with the already emptied collections.
                if (savedBindings == null)
                {
                    savedBindings = new InputBinding[UrlTextBox.InputBindings.Count];
                    UrlTextBox.InputBindings.CopyTo(savedBindings, 0);
                    savedTriggers = new TriggerBase[UrlTextBox.Triggers.Count];
                    UrlTextBox.Triggers.CopyTo(savedTriggers, 0);
                }
                // Clearing runs on every unload, so the text box holds no bindings or triggers
                // while it is detached.
                UrlTextBox.InputBindings.Clear();
                UrlTextBox.Triggers.Clear();
            };
        }

        public static readonly DependencyProperty IsReadOnlyViewProperty = DependencyProperty.Register(
            nameof(IsReadOnlyView),
            typeof(bool),
            typeof(UrlUC),
            new PropertyMetadata(false)
        );

        public bool IsReadOnlyView
        {
            get => (bool) GetValue(IsReadOnlyViewProperty);
            set => SetValue(IsReadOnlyViewProperty, value);
        }

        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register(
            nameof(TextBoxStyle),
            typeof(Style),
            typeof(UrlUC)
        );


        public Style TextBoxStyle
        {
            get => (Style) GetValue(TextBoxStyleProperty);
            set => SetValue(TextBoxStyleProperty, value);
        }

        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register(
    nameof(TextBlockStyle),
    typeof(Style),
    typeof(UrlUC)
);

        public Style TextBlockStyle
        {
            get => (Style) GetValue(TextBlockStyleProperty);
            set => SetValue(TextBlockStyleProperty, value);
        }

        private void TbUrl_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        /// <summary>
        /// Attaches the message to the Text binding expression of UrlTextBox so WPF's validation
        /// display shows it. The parent is scrolled into view when it is a FrameworkElement;
        /// otherwise the control itself is.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UrlUC view))
                return;
            if (e.NewValue is ValidationMessage inputError)
            {
                var validationError = new ValidationError(new PseudoValidator(), view.UrlTextBox.GetBindingExpression(TextBox.TextProperty))
                {
                    ErrorContent = inputError.ErrorMessage
                };
                Validation.MarkInvalid(view.UrlTextBox.GetBindingExpression(TextBox.TextProperty), validationError);
             
                if (inputError.ShouldScrollToView)
                {
                    if (view.Parent is FrameworkElement frameworkElement)
                        frameworkElement.BringIntoView();
                    else
                        view.BringIntoView();
                }
            }
            else
                Validation.ClearInvalid(view.UrlTextBox.GetBindingExpression(TextBox.TextProperty));
        }

        public static readonly DependencyProperty InputErrorProperty = DependencyProperty.Register(
            "InputError",
            typeof(ValidationMessage),
            typeof(UrlUC),
            new FrameworkPropertyMetadata(null, OnInputErrorChanged)
        );

        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputErrorProperty);
            set => SetValue(InputErrorProperty, value);
        }
    }
}
