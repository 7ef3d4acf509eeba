using System;
using System.Reactive;
using Shared;
using Shared.Notification;

namespace ViewModel
{
    /// <summary>
    /// The notifications entry of the navigation bar; its dot shows while the notification provider has unread items.
    /// </summary>
    public class AppNotificationNavItem : AppNavItemVm
    {
        private readonly IServiceInteractions _serviceInteractions;
        private object _dotIcon;
        private bool _showDot;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppNotificationNavItem"/> class.
        /// </summary>
        /// <param name="serviceInteractions">service interactions.</param>
        public AppNotificationNavItem(IServiceInteractions serviceInteractions)
            : base(AppNavigateEventData.NavigationTarget.Notifications)
        {
            _serviceInteractions = serviceInteractions;
            // Both a notification change and application start re-read the count, so a provider
            // missing at construction is picked up later.
            serviceInteractions.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
                if (e is NotificationModifiedEvent || e.Event == AppEvent.ApplicationReady)
                {
                    RefreshDot();
                }
            }));
            // The first read can do nothing if no provider exists yet; the dot then stays hidden
            // until one of the events above arrives.
            RefreshDot();
        }

        /// <summary>
        /// Gets or sets the icon of the unread dot.
        /// </summary>
        public object DotIcon
        {
            get => _dotIcon;
            set
            {
                if (Equals(value, _dotIcon)) return;
                _dotIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether there are unread notifications.
        /// </summary>
        public bool ShowDot
        {
            get => _showDot;
            private set
            {
                if (value == _showDot) return;
                _showDot = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is async void, so every failure must be caught here or it would reach the
        /// dispatcher. The provider is read again on each call.
        /// </summary>
        private async void RefreshDot()
        {
            var provider = _serviceInteractions.NotificationProvider;
            if (provider == null) return;
            try
            {
                // Only a count above zero shows the dot.
                ShowDot = await provider.GetUnreadItemCount() > 0;
            }
            catch (Exception)
            {
                // the dot keeps its last state when the store can't be read
            }
        }
    }
}
