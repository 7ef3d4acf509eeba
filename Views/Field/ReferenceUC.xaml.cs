/*
 * Code-behind for a reference field control. It exposes dependency properties for a read-only
 * flag, a clickable-reference flag, styles for the text block, the reference run and the text box,
 * and an input error. When unloaded, it snapshots the input bindings of gg and the
 * IsReferenceClickable value, then clears both. On the next load it puts them back, so an instance
 * that is unloaded and loaded again keeps its click handling. InputError marks or clears a
 * validation error on the Text binding of BgTextBox, the same way the other field controls do.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel.Validation;
using Views.DataTemplates;

namespace Views.Field
{
    public partial class ReferenceUC
    {

        public bool IsReadOnlyView
        {
            get { return (bool)GetValue(IsReadOnlyViewProperty); }
            set { SetValue(IsReadOnlyViewProperty, value); }
        }

        /// <summary>
        /// Forced to false while the control is unloaded and set back to its saved value on the
        /// next load, so bindings to it see the change.
        /// </summary>
        public bool IsReferenceClickable
        {
            get { return (bool)GetValue(IsReferenceClickableProperty); }
            set { SetValue(IsReferenceClickableProperty, value); }
        }

        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }

        public Style ReferenceRunStyle
        {
            get { return (Style)GetValue(ReferenceRunStyleProperty); }
            set { SetValue(ReferenceRunStyleProperty, value); }
        }


        /// <summary>
        ///     A DependencyProperty for the Uc input box/text block
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyViewProperty = DependencyProperty.Register("IsReadOnlyView", typeof(bool), typeof(ReferenceUC), new PropertyMetadata(default(bool)));

        /// <summary>
        ///     A DependencyProperty for the  text block
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(ReferenceUC));

        /// <summary>
        ///     A DependencyProperty for the text block
        /// </summary>
        public static readonly DependencyProperty IsReferenceClickableProperty = DependencyProperty.Register("IsReferenceClickable", typeof(bool), typeof(ReferenceUC), new PropertyMetadata(default(bool)));

        /// <summary>
        ///     A DependencyProperty for the text block
        /// </summary>
        public static readonly DependencyProperty ReferenceRunStyleProperty = DependencyProperty.Register("ReferenceRunStyle", typeof(Style), typeof(ReferenceUC));

        public ReferenceUC()
        {
            InitializeComponent();
            // Closure locals shared by the two handlers below. A non-null savedBindings means a
            // snapshot has been taken and is still waiting to be restored.
            InputBinding[] savedBindings = null;
            var wasClickable = false;
            Loaded += (sender, args) =>
            {
                // On a first load nothing was saved, so the input bindings declared for gg are
                // left untouched.
                if (savedBindings == null)
                    return;
                foreach (var binding in savedBindings)
                    gg.InputBindings.Add(binding);
                // Restores the flag captured at unload, undoing the false set by the unload
                // handler.
                IsReferenceClickable = wasClickable;
                // Clearing the snapshot lets the next unload take a fresh one.
                savedBindings = null;
            };
            Unloaded += (sender, args) =>
            {
                // A snapshot is taken only when none is pending. Example: gg has 2 bindings and
                // the first unload saves both and clears gg. If a second unload then arrives
                // before any load, the count is 0. Without this guard the 2 saved bindings would
                // be overwritten by an empty array, and the saved flag by false.
                if (savedBindings == null)
                {
                    savedBindings = new InputBinding[gg.InputBindings.Count];
                    // The array holds the same InputBinding objects, and the Loaded handler
                    // re-adds them to gg.
                    gg.InputBindings.CopyTo(savedBindings, 0);
                    wasClickable = IsReferenceClickable;
                }
                // Runs on every unload, whether or not a snapshot was just taken, so gg never
                // keeps bindings while unloaded.
                gg.InputBindings.Clear();
                IsReferenceClickable = false;
            };
        }

        /// <summary>
        ///     A DependencyProperty for the input error
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty = DependencyProperty.Register("InputError", typeof(ValidationMessage), typeof(ReferenceUC),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnInputErrorChanged)));

        /// <summary>
        /// Called when InputError changes. A ValidationMessage becomes a ValidationError on the
        /// Text binding of BgTextBox, using PseudoValidator as the rule and ErrorMessage as the
        /// content. Null, or a value of any other type, clears the error. The Text property of
        /// BgTextBox is expected to be data-bound, since the error is tied to that binding
        /// expression.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ReferenceUC tTpl)) return;

            var validationMessage = e.NewValue as ValidationMessage;
            if (validationMessage != null)
            {
                var error = new ValidationError(new PseudoValidator(), tTpl.BgTextBox.GetBindingExpression(TextBox.TextProperty)) { ErrorContent = validationMessage.ErrorMessage };
                Validation.MarkInvalid(tTpl.BgTextBox.GetBindingExpression(TextBox.TextProperty), error);
                // The error remains marked; scrolling happens only when the message asks for it.
                if (!validationMessage.ShouldScrollToView) return;
                // A FrameworkElement parent is scrolled into view so the containing element is
                // shown; otherwise the control scrolls itself into view.
                var componentParent = tTpl.Parent as FrameworkElement;
                if (componentParent != null)
                    componentParent.BringIntoView();
                else
                    tTpl.BringIntoView();
            }
            else
            {
                // Clears errors on the same binding expression that MarkInvalid used.
                Validation.ClearInvalid(tTpl.BgTextBox.GetBindingExpression(TextBox.TextProperty));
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

        /// <summary>
        ///     A DependencyProperty for the input box/text block
        /// </summary>
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(ReferenceUC));

        /// <summary>
        ///     Getter-Setter for the input box/text block
        /// </summary>
        public Style TextBoxStyle
        {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }
    }
}
