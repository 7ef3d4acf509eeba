/*
 * Shows a chosen element, set through the ShowOnTrim attached property on a TextBlock, only while
 * that TextBlock's text is wider than the space it was given, and collapses the element otherwise.
 * The check runs when the property is set and again on every later size change of the TextBlock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Views.Behaviour
{
    class ShowOnTrimBehaviour
    {
        public static readonly DependencyProperty ShowOnTrimProperty =
            DependencyProperty.RegisterAttached("ShowOnTrim", typeof(FrameworkElement), typeof(ShowOnTrimBehaviour),
                new PropertyMetadata(OnShowOnTrimChanged));

        public static FrameworkElement GetShowOnTrim(DependencyObject obj)
        {
            return (FrameworkElement) obj.GetValue(ShowOnTrimProperty);
        }

        public static void SetShowOnTrim(DependencyObject obj, FrameworkElement value)
        {
            obj.SetValue(ShowOnTrimProperty, value);
        }

        private static void OnShowOnTrimChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBlock textBlock)) return;

            // Clearing the property to a non-element value such as null removes the size handler.
            if (e.NewValue is FrameworkElement)
            {
                ShowHide(textBlock);
                textBlock.SizeChanged += TextBlock_SizeChanged;
            }
            else
            {
                textBlock.SizeChanged -= TextBlock_SizeChanged;
            }
        }

        private static void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is TextBlock textBlock)
            {
                ShowHide(textBlock);
            }
        }

        private static void ShowHide(TextBlock textBlock)
        {
            // Measuring with unbounded space makes DesiredSize the full untrimmed text width; if
            // the text needs 120 but was laid out at 80, it is trimmed and the element is shown.
            textBlock.Measure(new Size(double.PositiveInfinity,
                double.PositiveInfinity));
            if (textBlock.ActualWidth < textBlock.DesiredSize.Width)
            {
                GetShowOnTrim(textBlock).Visibility = Visibility.Visible;
            }
            else
            {
                GetShowOnTrim(textBlock).Visibility = Visibility.Collapsed;
            }
        }
    }
}
