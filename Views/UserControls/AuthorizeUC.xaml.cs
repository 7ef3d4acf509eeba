/*
 * Offers two ways to open a login window, one in sandbox mode and one not, and reuses a login
 * window that is already open instead of creating a second one. Both button handlers call
 * OpenSalesforceLoginWindow with a flag, and the hyperlink handler passes its target to
 * Process.Start. The State property only stores a value for other code to read.
 */
using Support;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace Views.UserControls
{
    /// <summary>
    /// Interaction logic for AuthorizeUC.xaml
    /// </summary>
    public partial class AuthorizeUC : UserControl
    {
        /// <summary>
        /// Taken once from the logging singleton in the constructor and used to report more than
        /// one matching login window.
        /// </summary>
        private readonly Support.Logging.LogMethodType _log;
        private AuthorizeDialogState _state;

        public AuthorizeUC()
        {
            InitializeComponent();
            _log = Support.Logging.Logging.Instance.Log;
        }

        public AuthorizeDialogState State
        {
            get => _state;
            set => _state = value;
        }

        private void ConnectWithSandbox_Click(object sender, RoutedEventArgs e)
        {
            OpenSalesforceLoginWindow(true);
        }

        private void ConnectWithSalesforceButton_Click(object sender, RoutedEventArgs e)
        {
            OpenSalesforceLoginWindow(false);
        }

        private void OpenSalesforceLoginWindow(bool isSandbox)
        {
            // Top-level windows are matched by the text "SalesforceLogin", and the type pattern
            // also rejects a null result. If the first handle has no HwndSource or its root visual
            // is another type, the null-conditional chain shows nothing, but the method still
            // returns without opening a new window.
            if (NativeMethods.FindWindowsWithText("SalesforceLogin") is List<nint> windowHandles && windowHandles.Count != 0)
            {
                // It is already open, just show it
                if (windowHandles.Count > 1)
                {
                    _log(DebugMessageType.Warning, "More than one window identified as SaleforceLogin. This should not happen!");
                }

                (System.Windows.Interop.HwndSource.FromHwnd(windowHandles[0])?.RootVisual as Views.Windows.SalesforceLogin)?.Show();

                return;
            }

            // Do a little flash effect when clicking Login with Salesforce button
            DoubleAnimation buttonAnimation = new DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = new Duration(System.TimeSpan.FromMilliseconds(100)),
                AutoReverse = true
            };
            // The opacity goes from 1 to 0 in 100 ms and then back, so the flash takes 200 ms in
            // total; the next line sets the base value that the property keeps when the animation
            // is not applied.
            ConnectButton.BeginAnimation(UIElement.OpacityProperty, buttonAnimation);
            ConnectButton.Opacity = 1.0;

            // Open a new SalesforceLoginWindow
            Views.Windows.SalesforceLogin window2 = new Windows.SalesforceLogin(isSandbox);
            // Each new window gets the sandbox flag from the button that was clicked.
            window2.Show();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's absolute URI is passed to Process.Start, and the event is not marked as
            // handled.
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
