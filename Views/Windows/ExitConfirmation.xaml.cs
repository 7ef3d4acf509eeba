/*
 * A topmost, screen-centred confirmation window. Cancel and the close button only dismiss this
 * dialog, Exit closes the application's main window, and a left-button drag on the top panel moves
 * the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views.Windows
{
    public partial class ExitConfirmation
    {
        public ExitConfirmation()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Visibility = Visibility.Visible;
            WindowState = WindowState.Normal;
            Topmost = true;
        }

        private void Cancel_OnClick(object sender, System.EventArgs e)
        {
            Close();
        }

        private void CloseButton_OnClick(object sender, System.EventArgs e)
        {
            // Same behaviour as Cancel: only this dialog closes.
            Cancel_OnClick(sender, e);
        }

        private void Exit_OnClick(object sender, System.EventArgs e)
        {
            // Closes the main window rather than this dialog; if there is no main window, nothing
            // happens.
            Application.Current.MainWindow?.Close();
        }

        private void TopPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left) { DragMove(); }
        }
    }
}
