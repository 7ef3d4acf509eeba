/*
 * Code-behind for a combined date-and-time field that keeps three nullable DateTime dependency
 * properties in step. DateTimeValue holds the full value, while DateValue and TimeValue are parts
 * that can be set on their own. Changing DateTimeValue copies it into both parts. Changing a part
 * rebuilds DateTimeValue from that part plus the other components of the old value, and component
 * equality checks end the round trip. The constructor bounds the calendar and keeps the open popup
 * placed. InputError drives WPF validation on BgTextBox.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ViewModel.Validation;
using Application = System.Windows.Application;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using UserControl = System.Windows.Controls.UserControl;

namespace Views.Field
{
    public partial class DateTimeUC
    {
        public static readonly DependencyProperty IsReadOnlyViewProperty =
            DependencyProperty.Register("IsReadOnlyView", typeof (Boolean), typeof (DateTimeUC), new PropertyMetadata(false));

        public DateTimeUC()
        {
            // CalendarControl and BtnToggle are assigned inside InitializeComponent, so the lines
            // that follow must come after it.
            InitializeComponent();
            // Limits the calendar's navigable range to the UiUtils bounds.
            CalendarControl.DisplayDateStart = UiUtils.MinDisplayDate;
            CalendarControl.DisplayDateEnd = UiUtils.MaxDisplayDate;
            // LayoutUpdated fires on every layout pass, but the handler does work only while the
            // popup is open.
            BtnToggle.LayoutUpdated += BtnToggle_LayoutUpdated;

        }

        /// <summary>
        /// Moving HorizontalOffset forward and back by .01 nets to no shift, but it registers two
        /// changes. Those changes make the Popup recompute its position against its target after
        /// the toggle button's layout moves.
        /// </summary>
        private void BtnToggle_LayoutUpdated(object sender, EventArgs e)
        {
            if (DateTimePopup.IsOpen)
            {
                DateTimePopup.HorizontalOffset += .01;
                DateTimePopup.HorizontalOffset -= .01;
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
            get { return (bool) GetValue(IsReadOnlyViewProperty); }
            set { SetValue(IsReadOnlyViewProperty, value); }
        }

        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register("TextBlockStyle", typeof (Style), typeof (DateTimeUC));

        public Style TextBlockStyle
        {
            get { return (Style) GetValue(TextBlockStyleProperty); }
            set { SetValue(TextBlockStyleProperty, value); }
        }

        public static readonly DependencyProperty DateTimeValueProperty =
            DependencyProperty.Register("DateTimeValue", typeof (DateTime?), typeof (DateTimeUC),
                new PropertyMetadata(null, OnDateTimeValueChanged));

        /// <summary>
        /// Fans the new full value out to both parts through SetDateTimeValues.
        /// </summary>
        private static void OnDateTimeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DateTimeUC)?.SetDateTimeValues();
        }

        /// <summary>
        /// Gives each part the whole DateTimeValue. Each part's callback then finds its components
        /// already equal to DateTimeValue and writes nothing back, which ends the cycle. Example:
        /// setting DateTimeValue to null makes both parts null, and their callbacks reassign null,
        /// which is no change.
        /// </summary>
        private void SetDateTimeValues()
        {
            DateValue = DateTimeValue;
            TimeValue = DateTimeValue;
        }

        public DateTime? DateTimeValue
        {
            get { return (DateTime?) GetValue(DateTimeValueProperty); }
            set { SetValue(DateTimeValueProperty, value); }
        }

        public static readonly DependencyProperty DateValueProperty =
            DependencyProperty.Register("DateValue", typeof (DateTime?), typeof (DateTimeUC),
                new PropertyMetadata(null, OnDateValueChanged));

        /// <summary>
        /// If either value is null, the date part replaces DateTimeValue whole; clearing the date
        /// therefore clears the field, and a first date carries whatever time it holds. Otherwise
        /// only a different year, month or day causes a rebuild that keeps the old hour, minute and
        /// second. Example: an old value of day 5 at 14:30:15 and a new DateValue of day 9 at
        /// midnight give day 9 at 14:30:15.
        /// </summary>
        private static void OnDateValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var d2 = d as DateTimeUC;
            if (d2 == null)
                return;

            if (d2.DateTimeValue == null || d2.DateValue == null)
                d2.DateTimeValue = d2.DateValue;
            else
            {
                var newDate = d2.DateValue.Value;
                var oldDateTime = d2.DateTimeValue.Value;
                if (oldDateTime.Year != newDate.Year
                    || oldDateTime.Month != newDate.Month
                    || oldDateTime.Day != newDate.Day)
                {
                    // The rebuilt value has zero milliseconds and Kind Unspecified. Assigning it
                    // re-enters SetDateTimeValues, so DateValue ends up holding this full value
                    // with the kept time; the next callback sees equal components and stops.
                    d2.DateTimeValue = new DateTime(newDate.Year, newDate.Month, newDate.Day, oldDateTime.Hour, oldDateTime.Minute, oldDateTime.Second);
                }
            }
        }

        public DateTime? DateValue
        {
            get { return (DateTime?) GetValue(DateValueProperty); }
            set { SetValue(DateValueProperty, value); }
        }

        public static readonly DependencyProperty TimeValueProperty =
            DependencyProperty.Register("TimeValue", typeof(DateTime?), typeof(DateTimeUC),
                new PropertyMetadata(null, OnTimeValueChanged));

        /// <summary>
        /// With no DateTimeValue yet, the time part becomes the whole value, its date included. A
        /// null TimeValue while DateTimeValue is set changes nothing, so the full value keeps its
        /// old time. Otherwise only a different hour, minute or second causes a rebuild that keeps
        /// the old year, month and day. Example: day 5 at 14:30:15 with a new time of 09:00:00
        /// gives day 5 at 09:00:00, with milliseconds dropped.
        /// </summary>
        private static void OnTimeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var d2 = d as DateTimeUC;
            if (d2 == null)
                return;
            
            if (d2.DateTimeValue == null)
                d2.DateTimeValue = d2.TimeValue;
            else if (d2.TimeValue != null)
            {
                var newTime = d2.TimeValue.Value;
                var oldDateTime = d2.DateTimeValue.Value;
                if (oldDateTime.Hour != newTime.Hour
                    || oldDateTime.Minute != newTime.Minute
                    || oldDateTime.Second != newTime.Second)
                {
                    d2.DateTimeValue = new DateTime(oldDateTime.Year, oldDateTime.Month, oldDateTime.Day, newTime.Hour, newTime.Minute, newTime.Second);
                }
            }
        }
        public DateTime? TimeValue
        {
            get { return (DateTime?)GetValue(TimeValueProperty); }
            set { SetValue(TimeValueProperty, value); }
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof (Style), typeof (DateTimeUC));

        public Style TextBoxStyle
        {
            get { return (Style) GetValue(TextBoxStyleProperty); }
            set { SetValue(TextBoxStyleProperty, value); }
        }


        /// <summary>
        /// Works the same way as in the currency field, but the error is attached to BgTextBox's
        /// Text binding. That box's error template is therefore the one that shows the message.
        /// </summary>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var parent = d as DateTimeUC;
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
                // The scroll goes to the parent FrameworkElement when there is one, so the
                // surrounding container comes into view; otherwise the control scrolls itself.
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
        /// The default is null, meaning no error is shown. Assigning the same message instance
        /// again does not re-run the callback.
        /// </summary>
        public static readonly DependencyProperty InputErrorProperty =
           DependencyProperty.Register("InputError", typeof(ValidationMessage), typeof(DateTimeUC),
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
            // Only CalendarDayButton and CalendarItem sources give up capture; capture taken by
            // any other element inside the calendar is left in place.
            if (frameworkElement is CalendarDayButton || frameworkElement is CalendarItem)
            {
                frameworkElement.ReleaseMouseCapture();
            }
        }
    }
}
