using System.Windows;
using ViewModel.Edit;

namespace Views.Behaviour
{
    // Hands a form element's view to its CxFormElementVm when it loads, so CxFormElementVm.Focus can bring it into view
    public class FormElementBehaviour
    {
        public static readonly DependencyProperty IsElementViewProperty =
            DependencyProperty.RegisterAttached("IsElementView", typeof(bool), typeof(FormElementBehaviour),
                new PropertyMetadata(false, OnIsElementViewChanged));

        public static bool GetIsElementView(DependencyObject depObj)
        {
            return (bool) depObj.GetValue(IsElementViewProperty);
        }

        public static void SetIsElementView(DependencyObject depObj, bool value)
        {
            depObj.SetValue(IsElementViewProperty, value);
        }

        private static void OnIsElementViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a FrameworkElement set to true is handled. Setting false later does not remove
            // the Loaded handler.
            if (!(d is FrameworkElement element) || !(bool) e.NewValue) return;

            element.Loaded += (s, le) =>
            {
                // Runs on every Loaded, so a reloaded element is handed over again. A DataContext
                // of any other type is ignored.
                if (element.DataContext is CxFormElementVm vm) vm.Element = element;
            };
        }
    }
}
