/*
 * Closes the drop-down toggles of the date and date-time field controls whenever the fields'
 * scroll viewer moves vertically. The items control supplies the search root and two signals: its
 * Loaded event enables the behaviour, and each finished container generation clears the cached
 * list of date controls. The scroll viewer's ScrollChanged handler rebuilds that cache on demand
 * by walking the visual tree, then unchecks the toggle of every cached control. FieldsItemsControl
 * should be set before FieldsScrollViewer, because the scroll handler captures whichever items
 * control is current when the viewer is assigned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Views.Field;

namespace Views.Behaviour
{
    internal class CloseDateControlsOnScrollBehaviour : System.Windows.Interactivity.Behavior<UIElement>
    {
        /// <summary>
        /// Stays false until the items control has raised Loaded; any scrolling before then is
        /// ignored.
        /// </summary>
        private bool _itemsControlLoaded;

        public static readonly DependencyProperty FieldsItemsControlProperty = DependencyProperty.Register(
            nameof(FieldsItemsControl),
            typeof(ItemsControl), typeof(CloseDateControlsOnScrollBehaviour),
            new PropertyMetadata(null, OnFieldsItemsControlChanged));

        public static readonly DependencyProperty FieldsScrollViewerProperty = DependencyProperty.Register(
            nameof(FieldsScrollViewer),
            typeof(ScrollViewer), typeof(CloseDateControlsOnScrollBehaviour),
            new PropertyMetadata(null, OnFieldsScrollViewerPropertyChanged));

        public ItemsControl FieldsItemsControl
        {
            get => (ItemsControl) GetValue(FieldsItemsControlProperty);
            set => SetValue(FieldsItemsControlProperty, value);
        }

        public ScrollViewer FieldsScrollViewer
        {
            get => (ScrollViewer) GetValue(FieldsScrollViewerProperty);
            set => SetValue(FieldsScrollViewerProperty, value);
        }

        private static void OnFieldsItemsControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = (CloseDateControlsOnScrollBehaviour) d;
            var itemsControl = (ItemsControl) e.NewValue;

            itemsControl.Loaded += (s, args) => { me._itemsControlLoaded = true; };
            itemsControl.ItemContainerGenerator.StatusChanged += (s, statusArgs) =>
            {
                if (itemsControl.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    // Setting the cache to null makes the next qualifying scroll search the visual
                    // tree again, so newly generated field containers are picked up.
                    me._dateRelatedControls = null;
                }
            };
        }

        private static void OnFieldsScrollViewerPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var me = (CloseDateControlsOnScrollBehaviour) d;
            var scrollViewer = (ScrollViewer) e.NewValue;
            var itemsControl = me.FieldsItemsControl;

            scrollViewer.ScrollChanged += (s, scrollArgs) =>
            {
                // Because && binds tighter than ||, this returns when the control is not loaded or
                // the change lies strictly between -1 and 1; a change of 0.5 is ignored, while 3
                // or -1 closes the toggles.
                if (!me._itemsControlLoaded || scrollArgs.VerticalChange < 1 && scrollArgs.VerticalChange > -1)
                {
                    return;
                }

                if (me._dateRelatedControls == null)
                {
                    me._dateRelatedControls = new List<UserControl>();

                    // DateTimeUC instances are listed before DateUC instances, each group in
                    // depth-first order.
                    me._dateRelatedControls.AddRange(FindVisualChildren<DateTimeUC>(itemsControl));
                    me._dateRelatedControls.AddRange(FindVisualChildren<DateUC>(itemsControl));
                }

                foreach (var dateRelatedControl in me._dateRelatedControls)
                {
                    switch (dateRelatedControl)
                    {
                        case DateUC dateUC:
                            dateUC.BtnToggle.IsChecked = false;
                            break;
                        case DateTimeUC dateTimeUC:
                            dateTimeUC.BtnToggle.IsChecked = false;
                            break;
                    }
                }
            };
        }

        /// <summary>
        /// Depth-first, pre-order walk: each match is yielded before its own descendants, and the
        /// search continues inside matches too. A null root yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) yield break;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                if (child is T variable)
                {
                    yield return variable;
                }

                foreach (var childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Cached date controls; null means the list is rebuilt on the next qualifying scroll.
        /// </summary>
        private List<UserControl> _dateRelatedControls = new List<UserControl>();
    }
}
