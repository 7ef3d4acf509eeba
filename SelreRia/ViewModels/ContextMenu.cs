/*
 * Builds the items of a context menu from the state the state manager reports when the menu is
 * created. ContextMenuVm picks an item set for each state in CreateMenuItems, using three private
 * factories. One makes a status item that opens the main window, one a navigation item that
 * publishes a navigation event, and one an exit item that asks for confirmation and then shuts the
 * app down. Labels are read from application resources by key.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Shared;
using SelreRia.Views;

namespace SelreRia.ViewModels
{
    /// <summary>
    /// Adds no members of its own; it only marks a divider between groups, so its inherited Item,
    /// Icon and CmdAction stay null.
    /// </summary>
    public class ContextMenuSeparator : ContextMenuItem
    {
    }

    /// <summary>
    /// One menu entry: a display label, an image path and the command run when the entry is chosen.
    /// Each setter returns early on an unchanged value, so bindings only see real changes.
    /// </summary>
    public class ContextMenuItem : VmBase
    {
        private string _item;
        private string _icon;
        private ICommand _cmdAction;

        public string Item { get => _item; set { if (value == _item) return; _item = value; OnPropertyChanged(nameof(Item)); } }
        public string Icon { get => _icon; set { if (value == _icon) return; _icon = value; OnPropertyChanged(nameof(Icon)); } }
        public ICommand CmdAction { get => _cmdAction; set { if (Equals(value, _cmdAction)) return; _cmdAction = value; OnPropertyChanged(nameof(CmdAction)); } }
    }

    public class ContextMenuVm : VmBase
    {
        private ContextMenuItem[] _menuItems;

        /// <summary>
        /// The menu is built once, from the state current at this moment. To reflect a later state,
        /// a caller must call CreateMenuItems again and assign the result to MenuItems.
        /// </summary>
        public ContextMenuVm()
        {
            MenuItems = CreateMenuItems();
        }

        /// <summary>
        /// Arrays compare by reference, so assigning a freshly built array always raises the
        /// notification, even when its contents match.
        /// </summary>
        public ContextMenuItem[] MenuItems { get => _menuItems; set { if (Equals(value, _menuItems)) return; _menuItems = value; OnPropertyChanged(nameof(MenuItems)); } }

        public ContextMenuItem[] CreateMenuItems()
        {

            // NoUser and any unlisted state get only Exit. LoggedIn and both onboarding states get
            // a status entry, a separator and Exit. ContentReady gets six navigation entries,
            // Logout and Exit.
            switch (ServiceContext.Instance.StateManager.CurrentState)
            {
                case Models.StateManager.State.NoUser:
                    return new[]
                    {
                        CreateExitItem()
                    };
                case Models.StateManager.State.LoggedIn:
                    return new[]
                    {
                        CreateItem("/Images/sync_icon.png", GetText("SvcTxtLoading")),
                        new ContextMenuSeparator(),
                        CreateExitItem()
                    };
                case Models.StateManager.State.OnBoarded:
                case Models.StateManager.State.OnBoarding:
                    return new[]
                    {
                        CreateItem("/Images/sync_icon.png", GetText("SvcTxtSyncing")),
                        new ContextMenuSeparator(),
                        CreateExitItem()
                    };
                case Models.StateManager.State.ContentReady:
                    return new[]
                    {
                        CreateNavigationItem("/Images/assistant.png", GetText("SvcTxtAssistant"), AppNavigateEventData.NavigationTarget.Assistant),
                        CreateNavigationItem("/Images/contacts.png", GetText("SvcTxtContacts"), AppNavigateEventData.NavigationTarget.Contacts),
                        CreateNavigationItem("/Images/event.png", GetText("SvcTxtCalendar"), AppNavigateEventData.NavigationTarget.Calendar),
                        CreateNavigationItem("/Images/note.png", GetText("SvcTxtNotebook"), AppNavigateEventData.NavigationTarget.NotebookList),
                        CreateNavigationItem("/Images/opp.png", GetText("SvcTxtOpportunities"), AppNavigateEventData.NavigationTarget.OppList),
                        CreateNavigationItem("/Images/settings.png", GetText("SvcTxtSettings"), AppNavigateEventData.NavigationTarget.Settings),
                        new ContextMenuSeparator(),
                        new ContextMenuItem
                        {
                            Icon = "/Images/logout.png",
                            Item = GetText("SvcTxtLogout"),
                            CmdAction = new AppCmd(() =>
                            {
                                var svc = ServiceContext.Instance;
                                // The dialog opens through the dispatcher. Logout runs only when
                                // ShowDialog returns true; a false or null result does nothing.
                                svc.Dispatcher.InvokeAsync(() =>
                                {
                                    var confirmLogout = new ConfirmWindow(GetText("SvcTxtConfirmLogout"), GetText("SvcTxtLogout"));
                                    var result = confirmLogout.ShowDialog();
                                    if (result == true)
                                    {
                                        svc.Logout(true);
                                    }
                                });
                            })
                        },
                        new ContextMenuSeparator(),
                        CreateExitItem()
                    };
                default:
                    return new[]
                    {
                        CreateExitItem()
                    };
            }
        }

        /// <summary>
        /// Status entry for the loading and syncing states; whatever its label says, choosing it
        /// only brings up the main window.
        /// </summary>
        private ContextMenuItem CreateItem(string icon, string label)
        {
            return new ContextMenuItem
            {
                Icon = icon,
                Item = label,
                CmdAction = new AppCmd(() =>
                {
                    ServiceContext.Instance.ShowMainWindow();
                })
            };
        }

        private ContextMenuItem CreateExitItem()
        {
            return new ContextMenuItem
            {
                Icon = "/Images/exit.png",
                Item = GetText("SvcTxtExit"),
                CmdAction = new AppCmd(() =>
                {
                    ServiceContext.Instance.Dispatcher.InvokeAsync(() =>
                    {
                        var confirmExit = new ConfirmWindow(GetText("SvcTxtConfirmExit"), GetText("SvcTxtExit"));
                        var result = confirmExit.ShowDialog();
                        if (result == true)
                        {
                            // After confirmation, listeners hear OnExit first, then the service
                            // context shuts down. Next, a background task is started that calls
                            // Environment.Exit(0) after 2000 ms, and only then is WPF shutdown
                            // requested. The timed exit ends the process even if normal shutdown
                            // has not finished by then.
                            ServiceContext.Instance.EventBus.NotifyEvent(new AppEventData { Event = AppEvent.OnExit });
                            ServiceContext.Instance.Shutdown();
                            System.Threading.Tasks.Task.Run(async () =>
                            {
                                await System.Threading.Tasks.Task.Delay(2000);
                                Environment.Exit(0);
                            });
                            Application.Current.Shutdown();
                        }
                    });
                })
            };
        }

        /// <summary>
        /// The entry does not switch views itself: it publishes the target on the event bus from
        /// the dispatcher, and whatever listens for it performs the navigation.
        /// </summary>
        private ContextMenuItem CreateNavigationItem(string icon, string label, AppNavigateEventData.NavigationTarget target)
        {
            return new ContextMenuItem
            {
                Icon = icon,
                Item = label,
                CmdAction = new AppCmd(() =>
                    {
                        ServiceContext.Instance.Dispatcher.InvokeAsync(() =>
                        {
                            // now main app will receive the active space
                            ServiceContext.Instance.EventBus.NotifyEvent(new AppNavigateEventData(target));

                        });
                    })
            };
        }

        private string GetText(string key)
        {
            return Application.Current.Resources[key].ToString();
        }

    }
}
