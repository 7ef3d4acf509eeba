/*
 * While the associated Popup is open, swallows mouse wheel input in the window that hosts its
 * placement target, and stops once the popup closes.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Input;

namespace Views.Behaviour
{
    public class PopupParentBehavior : Behavior<Popup>
    {
        private Window _w;
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Opened += AssociatedObjectOnOpened;
            AssociatedObject.Closed += AssociatedObjectOnClosed;
        }

        private void AssociatedObjectOnClosed(object sender, EventArgs e)
        {
            if (_w == null) return;

            _w.PreviewMouseWheel -= OnPreviewMouseWheel;
        }

        private void AssociatedObjectOnOpened(object sender, EventArgs e)
        {
            // Looked up again on each open; if no hosting window is found, nothing is hooked and
            // the close handler does nothing.
            _w = Window.GetWindow(AssociatedObject.PlacementTarget);
            if (_w == null) return;

            _w.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the tunnelling preview event handled at window level keeps the controls in
            // that window from reacting to the wheel.
            e.Handled = true;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Opened -= AssociatedObjectOnOpened;
            AssociatedObject.Closed -= AssociatedObjectOnClosed;
            base.OnDetaching();
        }
    }
}
