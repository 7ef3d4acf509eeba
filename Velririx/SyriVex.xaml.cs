using System;
using System.ComponentModel;
using System.Reactive;
using System.Windows;
using Shared;
using ViewModel;

namespace Velririx
{
    /// <summary>
    /// The client window: the navigation bar and the current screen of the user's content. It shows when the content
    /// is ready (unless the user's settings start the program minimized) and whenever something asks to navigate (the
    /// tray menu, the bridge, the Outlook link), and closes when the user context ends.
    /// </summary>
    public partial class SyriVex : Window
    {
        private readonly SyriVexVm _vm;
        private readonly IServiceInteractions _serviceInteractions;
        private IDisposable _appEventsObserver;
        private bool _closing;

        /// <summary>
        /// Creates the client window over the service interactions of the current user.
        /// </summary>
        /// <param name="serviceInteractions">The service interactions the client's view models use.</param>
        public SyriVex(IServiceInteractions serviceInteractions)
        {
            InitializeComponent();

            _serviceInteractions = serviceInteractions;
            _vm = new SyriVexVm(serviceInteractions, new DialogService());
            DataContext = _vm;

            // Events may arrive on any thread; each one is queued to the window's dispatcher
            // before it touches the window.
            _appEventsObserver = serviceInteractions.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
                Dispatcher.InvokeAsync(() => OnAppEvent(e));
            }));
        }

        private void OnAppEvent(AppEventData e)
        {
            // Events queued before CloseClient ran must not show a window that is closing.
            if (_closing)
            {
                return;
            }

            if (e is AppNavigateEventData)
            {
                ShowClient();
            }
            else if (e.Event == AppEvent.ApplicationReady)
            {
                // A missing provider, a missing setting or unparsable text leaves startMinimized
                // false, so the window shows.
                bool.TryParse(_serviceInteractions.SettingsProvider?.GetValue(SettingsKeys.UI.StartMinimized), out var startMinimized);
                if (!startMinimized)
                {
                    ShowClient();
                }
            }
            else if (e.Event == AppEvent.ApplicationUserContext || e.Event == AppEvent.Logout
                || e.Event == AppEvent.ReAuthorizing || e.Event == AppEvent.ApplicationClosing)
            {
                CloseClient();
            }
        }

        private void ShowClient()
        {
            // Show alone does not restore a minimized window or bring it forward, hence the two
            // steps after it.
            if (!IsVisible)
            {
                Show();
            }
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        /// <summary>
        /// Closing by the user only hides the window: the client lives as long as the user context.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Only CloseClient sets _closing; any other close, such as the title bar's button, is
            // cancelled and the window is hidden.
            if (!_closing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }

        private void CloseClient()
        {
            if (_closing)
            {
                return;
            }
            // Set before Close so that OnClosing lets this close go through instead of hiding the
            // window.
            _closing = true;
            // Stops new events first; the guard above makes this run once per window.
            _appEventsObserver?.Dispose();
            _appEventsObserver = null;
            _vm.Dispose();
            Close();
        }
    }
}
