/*
 * Code-behind for a date-only field. DateValue is a nullable DateTime dependency property with no
 * change callback, so this class never reacts to or rewrites the date. The constructor limits the
 * calendar to the UiUtils display range. Each toggle-button layout pass nudges the open popup's
 * offset so it re-places itself. InputError maps onto WPF validation of BgTextBox's Text binding,
 * and mouse capture grabbed by calendar day buttons or items is released. Styles and a read-only
 * flag are exposed as dependency properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel.Validation;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using UserControl = System.Windows.Controls.UserControl;

namespace Views.Field
{
    /// <summary>
    /// Used for DatePicker UC
    /// </summary>
    public partial class DateUC : UserControl
    {
        public static readonly DependencyProperty IsReadOnlyViewProperty =
            DependencyProperty.Register("IsReadOnlyView", typeof (Boolean), typeof (DateUC), new PropertyMetadata(false));

        public DateUC()
        {
            // CalendarControl and BtnToggle are assigned during InitializeComponent, so the lines
            // that follow depend on running after it.
            InitializeComponent();
            CalendarControl.DisplayDateStart = UiUtils.MinDisplayDate;
            CalendarControl.DisplayDateEnd = UiUtils.MaxDisplayDate;
            // Stays subscribed for the life of the control; the handler acts only while DatePopup
            // is open.
            BtnToggle.LayoutUpdated += BtnToggle_LayoutUpdated;

        }

        /// <summary>
        /// Adding and then removing .01 leaves the offset where it was, but the two changes make
        /// the Popup recompute its placement after the toggle button's layout moves.
        /// </summary>
        private void BtnToggle_LayoutUpdated(object sender, EventArgs e)
        {
            if (DatePopup.IsOpen)
            {
                DatePopup.HorizontalOffset += .01;
                DatePopup.HorizontalOffset -= .01;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsReadOnlyView
        {
            get { return (bool)GetValue(IsReadOnlyViewProperty); }
            set { SetValue(IsReadOnlyViewProperty, value); }
        }

        public static readonly DependencyProperty DatePickerStyleProperty =
            DependencyProperty.Register("DatePickerStyle", typeof (Style), typeof (DateUC));

        public Style DatePickerStyle
        {
            get { return (Style) GetValue(DatePickerStyleProperty); }
            set { SetValue(DatePickerStyleProperty, value); }
        }

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof (Style), typeof (DateUC));

        public Style TextBlockStyle
        {
            get { return (Style)GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }

        /// <summary>
        /// Registered with a null default and no PropertyChangedCallback, unlike DateTimeUC, where
        /// the date is merged with a time part.
        /// </summary>
        public static readonly DependencyProperty DateValueProperty =
            DependencyProperty.Register("DateValue", typeof (DateTime?), typeof (DateUC), new PropertyMetadata(null));

        public DateTime? DateValue
        {
            get { return (DateTime?) GetValue(DateValueProperty); }
            set { SetValue(DateValueProperty, value); }
        }

        private void DatePicker_OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof (Style), typeof (DateUC));

        public Style TextBoxStyle
        {
            get { return (Style) GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }


        /// <summary>
        /// A non-null message becomes a ValidationError on BgTextBox's Text binding, with
        /// ErrorMessage as its content, and is applied with Validation.MarkInvalid. A null value
        /// calls Validation.ClearInvalid on the same binding instead.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = d as DateUC;
            // ReSharper disable PossibleNullReferenceException
            var vm = e.NewValue as ValidationMessage;
            // ReSharper restore PossibleNullReferenceException
            if (parent == null)
                return;

            if (vm != null)
            {
                var validationError =
                    new ValidationError(new DataTemplates.PseudoValidator(),
                        parent.BgTextBox.GetBindingExpression(TextBox.TextProperty))
                    {
                        ErrorContent = vm.ErrorMessage
                    };
                Validation.MarkInvalid(
                    parent.BgTextBox.GetBindingExpression(
                        TextBox.TextProperty), validationError);
                // Scrolling happens only when the message requests it. The parent FrameworkElement
                // is brought into view when present; otherwise the control itself is.
                if (!vm.ShouldScrollToView)
                    return;
                var element = parent.Parent as FrameworkElement;
                if (element != null)
                    element.BringIntoView();
                else
                    parent.BringIntoView();
            }
            else
                Validation.ClearInvalid(parent.BgTextBox.GetBindingExpression(TextBox.TextProperty));
        }

        /// <summary>
        /// The default is null, meaning no error. The callback fires only on an actual value
        /// change.
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty =
           DependencyProperty.Register("InputError", typeof(ValidationMessage), typeof(DateUC),
               new FrameworkPropertyMetadata(null,
                   OnInputErrorChanged));

        public ValidationMessage InputError
        {
            get { return (ValidationMessage)GetValue(InputErrorProperty); }
            set { SetValue(InputErrorProperty, value); }
        }

        private void CalendarControl_OnGotMouseCapture(Object sender, MouseEventArgs e)
        {
            // prevent errors when popup is closing but moving the mouse over the day buttons will cause the Capture event to fire and error
            var frameworkElement = e.OriginalSource as UIElement;
            // Only day buttons and calendar items lose capture; other elements keep whatever
            // capture they take.
            if (frameworkElement is CalendarDayButton || frameworkElement is CalendarItem)
            {
                frameworkElement.ReleaseMouseCapture();
            }
        }
    }
}
