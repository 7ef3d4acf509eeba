using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ViewModel;

namespace Views.UserControls
{
    /// <summary>
    /// Interaction logic for CalendarPeriodTabs.xaml
    /// </summary>
    public partial class CalendarPeriodTabs : UserControl
    {
        private CalendarVm _vm;

        public CalendarPeriodTabs()
        {
            InitializeComponent();
            this.Loaded += CalendarPeriodTabs_Loaded;
            this.SizeChanged += CalendarPeriodTabs_SizeChanged;
        }

        /// <summary>
        /// The highlight offset is derived from highlight.ActualWidth, so a resize has to move it
        /// again.
        /// </summary>
        private void CalendarPeriodTabs_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnimateHighlight();

            if (_vm is not null)
            {
                SetSelectedForeground(_vm.SelectedTabIndex);
            }
        }

        private void CalendarPeriodTabs_Loaded(object sender, RoutedEventArgs e)
        {
            // A DataContext of a different type throws InvalidCastException here. A null
            // DataContext leaves _vm null, and the foreground updates below are then skipped.
            _vm = (CalendarVm)((FrameworkElement)sender).DataContext;

            AnimateHighlight();

            if (_vm is not null)
            {
                SetSelectedForeground(_vm.SelectedTabIndex);
            }
        }

        private void AnimateHighlight()
        {
            // the try/catch statement below is required, because the Loaded event assumes that the datacontext
            // will be set be for the containing kayout/bindings are evaluated, if it is not the animation will break
            // and the control will be hidden
            try
            {
                // The highlight slides one tab width per index. For example, a width of 80 and tab
                // index 2 give an X of 160.
                DoubleAnimation xAnim = new DoubleAnimation
                {
                    From = hXform.X,
                    To = highlight.ActualWidth * _vm?.SelectedTabIndex,
                    Duration = new Duration(TimeSpan.FromSeconds(0.2))
                };
                hXform.BeginAnimation(TranslateTransform.XProperty, xAnim);
            }
            catch { } // swallowing any errors here is okay as it will be swallowed in the failing bail out
        }

        private void TabButtonClicked(object sender, RoutedEventArgs e)
        {
            // This has to run before SelectedTabIndex changes, or the previously selected tab
            // keeps the selected brush.
            SetNormalForeground(_vm.SelectedTabIndex);
            // CommandParameter must be a string holding an integer. Anything else throws in the
            // cast or in int.Parse.
            _vm.SelectedTabIndex = int.Parse((string)((Button)sender).CommandParameter);
            SetSelectedForeground(_vm.SelectedTabIndex);
            AnimateHighlight();
        }

        private void SetNormalForeground(int index)
        {
            // Each tab has two text blocks named by index, for example Tb21 and Tb22 for index 2.
            // A name that isn't found is skipped.
            if (this.FindName($"Tb{index}1") is TextBlock tb1)
            {
                tb1.Foreground = FindResource("NormalBrush") as Brush;
            }
            if (this.FindName($"Tb{index}2") is TextBlock tb2)
            {
                tb2.Foreground = FindResource("NormalBrush") as Brush;
            }
        }

        private void SetSelectedForeground(int index)
        {
            if (this.FindName($"Tb{index}1") is TextBlock tb1)
            {
                tb1.Foreground = FindResource("SelectedBrush") as Brush;
            }
            if (this.FindName($"Tb{index}2") is TextBlock tb2)
            {
                tb2.Foreground = FindResource("SelectedBrush") as Brush;
            }
        }
    }
}
