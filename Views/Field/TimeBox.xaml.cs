/*
 * Edits a time of day as separate hour, minute and AM/PM parts and keeps them in step with a
 * nullable DateTime. Changes to Hours or Minutes are range-checked and zero-padded, then
 * UpdateTimeStr folds them back into Time. A change to Time instead writes all three parts while
 * _skip is set, so those writes do not feed back into Time. TimeStr holds the last text built from
 * Time, and UpdateTimeStr compares against it to decide whether Time must be rebuilt.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Views.Field
{
    public partial class TimeBox
    {
        /// <summary>
        /// This is true only while TimeChanged writes the part properties; UpdateTimeStr returns
        /// early while it is set.
        /// </summary>
        private bool _skip;

        public TimeBox()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register(
            nameof(Hours),
            typeof(string),
            typeof(TimeBox),
            new FrameworkPropertyMetadata("12", HoursChanged)
            {
                BindsTwoWayByDefault = true
            }
        );

        /// <summary>
        /// Only whole numbers from 1 to 12 are accepted. For example, "7" becomes "07", while "13"
        /// or "ab" is replaced by the previous value. Either way the property is set again, which
        /// re-enters this callback with the corrected value.
        /// </summary>
        private static void HoursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue) return;
            if (d is TimeBox view)
            {
                if (int.TryParse(e.NewValue.ToString(), out int val) && val >= 1 && val <= 12)
                {
                    view.Hours = e.NewValue.ToString().PadLeft(2, '0');
                    view.UpdateTimeStr();
                }
                else
                {
                    view.Hours = e.OldValue.ToString();
                    view.UpdateTimeStr();
                }
            }
        }

        public string Hours
        {
            get => (string) GetValue(HoursProperty);
            set => SetValue(HoursProperty, value);
        }


        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register(
            nameof(Minutes),
            typeof(string),
            typeof(TimeBox),
            new FrameworkPropertyMetadata("00", MinutesChanged)
            {
                BindsTwoWayByDefault = true
            }
        );

        private static void MinutesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue) return;
            if (d is TimeBox view)
            {
                // This uses the same scheme as HoursChanged with the range 0 to 59, so "5" becomes
                // "05" and "60" reverts to the old minutes.
                if (int.TryParse(e.NewValue.ToString(), out int val) && val >= 0 && val <= 59)
                {
                    view.Minutes = e.NewValue.ToString().PadLeft(2, '0');
                    view.UpdateTimeStr();
                }
                else
                {
                    view.Minutes = e.OldValue.ToString();
                    view.UpdateTimeStr();
                }
            }
        }

        public string Minutes
        {
            get => (string) GetValue(MinutesProperty);
            set => SetValue(MinutesProperty, value);
        }


        public static readonly DependencyProperty IsAmProperty = DependencyProperty.Register(
            nameof(IsAm),
            typeof(bool),
            typeof(TimeBox),
            new FrameworkPropertyMetadata(true, IsAmChanged)
            {
                BindsTwoWayByDefault = true
            });

        /// <summary>
        /// A bool needs no range check, so any change goes straight to rebuilding Time.
        /// </summary>
        private static void IsAmChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimeBox view)
            {
                view.UpdateTimeStr();
            }
        }

        public bool IsAm
        {
            get => (bool) GetValue(IsAmProperty);
            set => SetValue(IsAmProperty, value);
        }


        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            nameof(Time),
            typeof(DateTime?),
            typeof(TimeBox),
            new FrameworkPropertyMetadata(null, TimeChanged)
            {
                BindsTwoWayByDefault = true
            });

        private static void TimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == e.NewValue) return;
            if (d is TimeBox view)
            {
                if (e.NewValue is DateTime parseTime)
                {
                    // For example, 14:05 gives TimeStr "02 : 05 PM", Hours "02", Minutes "05" and
                    // IsAm false. A null Time leaves the parts and TimeStr as they were.
                    view.TimeStr = parseTime.ToString("hh") + " : " + parseTime.ToString("mm") + " " +
                                   (parseTime.Hour >= 12 ? "PM" : "AM");
                    view._skip = true;
                    view.Hours = parseTime.ToString("hh");
                    view.Minutes = parseTime.ToString("mm");
                    view.IsAm = parseTime.Hour < 12;
                    view._skip = false;
                }
            }
        }

        public DateTime? Time
        {
            get => (DateTime?) GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public string TimeStr { get; set; }

        /// <summary>
        /// Builds the same "hh : mm AM/PM" text that TimeChanged stores, so an unchanged time
        /// leaves Time alone. Otherwise the date part of the current Time is put in front and the
        /// whole string is parsed. When Time is null the date part is empty, and DateTime.Parse
        /// supplies today's date.
        /// </summary>
        private void UpdateTimeStr()
        {
            if (_skip) return;
            string str = Hours + " : " + Minutes + " " + (IsAm ? "AM" : "PM");
            if (str != TimeStr)
                Time = DateTime.Parse(Time?.ToString("d") + " " + str);
        }

        private void OnFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox text)
            {
                // The selection is queued on the dispatcher instead of made at once, so it runs
                // after the focus event finishes and the whole field ends up selected.
                Dispatcher.InvokeAsync(() =>
                {
                    text.SelectAll();
                });
            }
        }
    }
}
