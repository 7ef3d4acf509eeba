/*
 * Makes a ScrollViewer's vertical offset bindable in both directions through the VerticalOffset
 * attached property. Setting the property scrolls the viewer, and the first change also hooks
 * ScrollChanged so that user scrolling writes the current offset back into the property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Views.Behaviour
{
    public class ScrollViewerBehaviour
    {
        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(ScrollViewerBehaviour),
                new PropertyMetadata(double.NaN, OnVerticalOffsetPropertyChanged));

        private static readonly DependencyProperty VerticalScrollBarProperty =
            DependencyProperty.RegisterAttached("VerticalScrollBar", typeof(ScrollBar), typeof(ScrollViewerBehaviour));

        private static readonly DependencyProperty VerticalScrollBindingProperty =
            DependencyProperty.RegisterAttached("VerticalScrollBinding", typeof(bool?), typeof(ScrollViewerBehaviour));

        public static double GetVerticalOffset(DependencyObject depObj)
        {
            return (double) depObj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject depObj, double value)
        {
            depObj.SetValue(VerticalOffsetProperty, value);
        }

        private static void OnVerticalOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ScrollViewer scrollViewer)) return;

            BindVerticalOffset(scrollViewer);
            // double.Equals treats NaN as equal to NaN, unlike ==, so this check does catch the
            // no-offset value.
            if (((double) e.NewValue).Equals(double.NaN)) return;
            scrollViewer.ScrollToVerticalOffset((double) e.NewValue);
        }

        public static void BindVerticalOffset(ScrollViewer scrollViewer)
        {
            // The flag property starts out null, so the handler below is added only once per
            // viewer, however often the offset changes.
            if (scrollViewer.GetValue(VerticalScrollBindingProperty) != null) return;

            scrollViewer.SetValue(VerticalScrollBindingProperty, true);
            scrollViewer.ScrollChanged += (s, se) =>
            {
                // Changes smaller than 0.01 are not written back, which avoids churn from tiny
                // scroll adjustments.
                if (Math.Abs(se.VerticalChange) < .01) return;
                SetVerticalOffset(scrollViewer, se.VerticalOffset);
            };
        }
    }
}
