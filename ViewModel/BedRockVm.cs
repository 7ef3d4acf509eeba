using System;
using System.Reactive;
using System.Windows;
using Shared;
using ViewModel.Lists;
using ViewModel.Salesflow;

namespace ViewModel
{
    /// <summary>
    /// The root screen host at the bottom of the view model stack: it follows the navigation requests and shows the
    /// screen of the target (contacts, opportunities, notebook, calendar, a custom list, notifications, assistant, settings).
    /// </summary>
    public class BedRockVm : ServiceAwareVm, INavigationActionsProvider, IDisposable
    {
        private readonly IDialogService _dialogService;
        private readonly VmStack _vmStack;
        private IDisposable _navigationObserver;
        private object _current;
        private AppNavigateEventData.NavigationTarget _currentTarget = AppNavigateEventData.NavigationTarget.None;
        private string _currentObjectType;

        /// <summary>
        /// Initializes a new instance of the <see cref="BedRockVm"/> class.
        /// </summary>
        /// <param name="serviceInteractions">service interactions.</param>
        /// <param name="dialogService">dialog service handed to the screens that open dialogs.</param>
        /// <param name="vmStack">the client window's view model stack.</param>
        public BedRockVm(IServiceInteractions serviceInteractions, IDialogService dialogService, VmStack vmStack)
            : base(serviceInteractions)
        {
            _dialogService = dialogService;
            _vmStack = vmStack;
            // Navigation events can arrive on any thread, so Navigate is posted to the UI
            // dispatcher. The subscription is kept so Dispose can end it.
            _navigationObserver = ServiceInterface.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
                if (e is AppNavigateEventData navigate)
                {
                    Application.Current.Dispatcher.InvokeAsync(() => Navigate(navigate));
                }
            }));
        }

        /// <summary>
        /// Gets the root screen shown.
        /// </summary>
        public object Current
        {
            get => _current;
            private set
            {
                // Reference equality keeps a screen that overrides Equals from being released and
                // re-set. The old screen is released before it is dropped. NavigationPaneVm is
                // derived from Current, so it is raised too.
                if (ReferenceEquals(value, _current)) return;
                Release(_current);
                _current = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(NavigationPaneVm));
            }
        }

        /// <summary>
        /// Gets the navigation pane of the root screen shown.
        /// </summary>
        public NavigationPaneVm NavigationPaneVm => (Current as INavigationActionsProvider)?.NavigationPaneVm;

        /// <summary>
        /// Stops following the navigation requests and releases the screen shown.
        /// </summary>
        public void Dispose()
        {
            _navigationObserver?.Dispose();
            _navigationObserver = null;
            // Setting null releases the screen shown.
            Current = null;
        }

        private void Navigate(AppNavigateEventData navigate)
        {
            // After Dispose the observer is null, so navigations already queued on the dispatcher
            // do nothing. While the stack is editing, a request is dropped, not deferred.
            if (_navigationObserver == null || _vmStack.IsEditing) return;

            var target = navigate.NavigateTo;
            // The object type only tells screens apart for custom lists; for every other target it
            // is null. Two custom lists of different types count as different screens.
            var objectType = target == AppNavigateEventData.NavigationTarget.CustomList ? navigate.Data?.ToString() : null;
            // The same screen is kept with its state; only the screens stacked above it are
            // removed.
            if (_current != null && target == _currentTarget && objectType == _currentObjectType)
            {
                // the screen is shown already: only what stands above it goes
                _vmStack.Clear();
                return;
            }

            var screen = CreateScreen(target, objectType);
            // An unknown target, or a custom list without a type, leaves the current screen and
            // the stack as they are.
            if (screen == null) return;

            _currentTarget = target;
            _currentObjectType = objectType;
            // Current is set first so the old screen is released, then the stack is cleared and
            // takes its context from the new screen.
            Current = screen;
            _vmStack.Clear();

            _vmStack.CurrentSalesflowContext = (screen as ISalesflowProvider)?.CurrentSalesflowContext;
            _vmStack.ActionSalesflowContext = null;
        }

        private object CreateScreen(AppNavigateEventData.NavigationTarget target, string objectType)
        {
            switch (target)
            {
                case AppNavigateEventData.NavigationTarget.Contacts:
                {
                    var vm = new CxContactListVm(ServiceInterface, _vmStack, null);
                    // Init is not awaited, so the screen is returned while it is still loading.
                    _ = vm.Init();
                    return vm;
                }

                case AppNavigateEventData.NavigationTarget.Opportunities:
                {
                    var vm = new CxOpportunityListVm(ServiceInterface, _vmStack, null);
                    _ = vm.Init();
                    return vm;
                }

                case AppNavigateEventData.NavigationTarget.CustomList:
                {
                    if (string.IsNullOrEmpty(objectType)) return null;
                    var vm = new CxCustomListVm(objectType, ServiceInterface, _vmStack, null);
                    _ = vm.Init();
                    return vm;
                }

                case AppNavigateEventData.NavigationTarget.Notebook:
                    return new ActivityItemsVm(ServiceInterface, _dialogService, _vmStack, null, true, true);

                case AppNavigateEventData.NavigationTarget.Calendar:
                    return new CalendarVm(ServiceInterface, _dialogService, _vmStack, null);

                case AppNavigateEventData.NavigationTarget.Notifications:
                {
                    var vm = new NotificationListVm(ServiceInterface, _vmStack, null);
                    _ = vm.Init();
                    return vm;
                }

                case AppNavigateEventData.NavigationTarget.Assistant:
                    return new AssistantVm(ServiceInterface, _vmStack, null);

                case AppNavigateEventData.NavigationTarget.Settings:
                    return new SettingsVm(ServiceInterface, _vmStack);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Each step runs only if the screen implements that interface; null does nothing.
        /// Observation stops before Dispose.
        /// </summary>
        private static void Release(object screen)
        {
            (screen as IDataObserver)?.Observe(false);
            (screen as INotificationObserver)?.Observe(false);
            (screen as IDisposable)?.Dispose();
        }
    }
}
