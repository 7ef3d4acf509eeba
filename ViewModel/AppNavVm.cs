/*
 * Builds the app's side navigation and keeps its selection in step with navigation events. The
 * item list is fixed tabs (contacts, opportunities, notebook, calendar), then one tab per custom
 * object config whose tab is enabled, then notifications and assistant; settings is a separate
 * item. Clicking an item sets SelectedItem, which moves the Selected flag, and publishes a
 * navigate event on ServiceInterface.AppEvents. Navigate events received from AppEvents go through
 * OnExternalNavigate, which updates the selection or, for the Outlook sync target, pushes an event
 * screen onto the shared view-model stack. The back command closes a detail view or pops the top
 * of that stack.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Shared;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using ViewModel.Create;
using OutlookData = Shared.Models.Outlook;
using VelririxModel = Shared.Models;
using LocalModel = ViewModel.Models;
using System.Windows;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Shared.DbConfig;
using Shared.Salesflow;
using Shared.Salesflow.Context;
using ViewModel.Salesflow.Action;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.Outlook;
using Shared.Salesflow.Action;
using ViewModel.Models;
using ViewModel.Models.ActivityItems;
using ViewModel.Edit;
using System.Collections.Generic;

namespace ViewModel
{
    public class AppNavVm : ServiceAwareVm
    {
        /// <summary>
        /// Shared stack of open view models. The back command and the Outlook flow push and pop on
        /// it, and its IsEditing flag stops external navigation from changing the selection.
        /// </summary>
        private IViewModelStack _vmStack;

        private ObservableCollection<AppNavItemBase> _items;
        private AppNavItemBase _selectedItem;
        private ICommand _cmdSettings;
        private AppNavItemVm _settingsItem;
        private ICommand _cmdBack;


        /// <summary>
        /// Order matters: Items must be fully built before OnNavigate(Items[0]) picks the first
        /// tab. The AppEvents subscription, commands and SettingsItem are set up only after that
        /// first selection.
        /// </summary>
        public AppNavVm(IServiceInteractions serviceInterface, IViewModelStack vmStack) 
            : base(serviceInterface)
        {
            this.VmStack = vmStack;

            Items = new ObservableCollection<AppNavItemBase>()
            {
                new AppNavItemVm(AppNavigateEventData.NavigationTarget.Contacts)
                {
                    Name = GetLocalizedText("StrContacts"),
                    Icon = Application.Current.Resources["IconContacts"],
                    OnSelected = OnNavigate
                },
                new AppNavItemVm(AppNavigateEventData.NavigationTarget.Opportunity)
                {
                    Name = GetLocalizedText("Oppty_Opportunities"),
                    Icon = Application.Current.Resources["IconMoney"],
                    OnSelected = OnNavigate
                },
                new AppNavItemVm(AppNavigateEventData.NavigationTarget.Notebook)
                {
                    Name = GetLocalizedText("StrNotebook"),
                    Icon = Application.Current.Resources["IconNote"],
                    OnSelected = OnNavigate
                },
                new AppNavItemVm(AppNavigateEventData.NavigationTarget.Calendar)
                {
                    Name = GetLocalizedText("StrCalendar"),
                    Icon = Application.Current.Resources["IconEvent"],
                    OnSelected = OnNavigate
                },
            };


            // The provider may return null, and the ?. chain carries that null to the check below.
            // Only configs with IsTabEnabled become tabs, in the order returned, between calendar
            // and notifications.
            CustomObjectConfig[] customObjectConfigs = ServiceInterface.DbConfigProvider.GetAllCustomObjectConfig()
                ?.Where(x => x.IsTabEnabled)
                ?.ToArray();
            if (customObjectConfigs != null && customObjectConfigs.Any()) {
                foreach(var config in customObjectConfigs) {
                    Items.Add(new AppCustomListNavItem(config.Type) {
                        Name = config.TabLabel ?? config.PluralLabel,
                        Icon = LoadIcon(ServiceInterface.DbConfigProvider.GetCustomListIcon(config.IconName)),
                        OnSelected = OnNavigate,
                    });
                }
            }


            Items.Add(new AppNotificationNavItem(serviceInterface)
            {
                Name = GetLocalizedText("Notifications"),
                Icon = Application.Current.Resources["IconNotifications"],
                DotIcon = Application.Current.Resources["IconNotificationRedDot"],
                OnSelected = OnNavigate
            });

            Items.Add(new AppNavItemVm(AppNavigateEventData.NavigationTarget.Assistant)
            {
                Name = GetLocalizedText("Assistant"),
                Icon = Application.Current.Resources["IconBot"],
                OnSelected = OnNavigate
            });

            // Selects Contacts at startup and publishes its navigate event, so a view is shown
            // before any click.
            OnNavigate(Items[0]);

            // Only Navigate events are handled here; the cast expects them to carry
            // AppNavigateEventData.
            ServiceInterface.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
                if (e.Event == AppEvent.Navigate)
                {
                    var navArgs = e as AppNavigateEventData;
                    OnExternalNavigate(navArgs);
                }
            }));

            // Settings goes through the event bus rather than setting SelectedItem directly;
            // OnExternalNavigate then selects SettingsItem when the event comes in.
            CmdSettings = new RelayCommand((e) =>
            {
                ServiceInterface.AppEvents.NotifyEvent(new AppNavigateEventData(AppNavigateEventData.NavigationTarget.Settings, null));
            });

            // A DetailVm on top gets ExternalClose so it handles its own closing; any other top
            // view model is popped directly.
            CmdBack = new RelayCommand((e) =>
            {
                if (this.VmStack.Top is DetailVm detailVm)
                {
                    detailVm.ExternalClose();
                }
                else
                {
                    this.VmStack.Pop(false);
                }
            });

            // SettingsItem is not part of Items, so it is bound on its own. OnExternalNavigate
            // selects it for the Settings target.
            SettingsItem = new AppNavItemVm(AppNavigateEventData.NavigationTarget.Settings)
            {
                Name = GetLocalizedText("Settings"),
                OnSelected = OnNavigate
            };
        }


        public ObservableCollection<AppNavItemBase> Items
        {
            get => _items;
            set
            {
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged();
            }
        }

        public AppNavItemBase SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Assigning the item that is already selected only re-asserts Selected = true and
                // raises no change notification.
                if (ReferenceEquals(_selectedItem, value) && _selectedItem != null)
                {
                    _selectedItem.Selected = true;
                    return;
                }

                // The old item is cleared before the new one is marked, so at most one item set
                // through here is Selected at a time. Assigning null just clears the selection.
                if (_selectedItem != null)
                {
                    _selectedItem.Selected = false;
                }

                _selectedItem = value;

                if (_selectedItem != null)
                {
                    _selectedItem.Selected = true;
                }

                OnPropertyChanged();
            }
        }

        public ICommand CmdSettings
        {
            get => _cmdSettings;
            set
            {
                if (Equals(value, _cmdSettings)) return;
                _cmdSettings = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdBack
        {
            get => _cmdBack;
            set
            {
                _cmdBack = value;
                OnPropertyChanged();
            }
        }

        public AppNavItemVm SettingsItem
        {
            get => _settingsItem;
            set
            {
                _settingsItem = value;
                OnPropertyChanged();
            }
        }

        public IViewModelStack VmStack
        {
            get => _vmStack;
            set
            {
                _vmStack = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Custom list items are checked first because their event carries ObjectType as data. Any
        /// other item must be an AppNavItemVm to publish an event; other AppNavItemBase types are
        /// ignored.
        /// </summary>
        private void OnNavigate(AppNavItemBase item)
        {
            if (item is AppCustomListNavItem cli)
            {
                SelectedItem = cli;
                ServiceInterface.AppEvents.NotifyEvent(new AppNavigateEventData(cli.Target, cli.ObjectType));
                return;
            }

            var itemVm = item as AppNavItemVm;
            if (itemVm == null) return;
            SelectedItem = itemVm;
            ServiceInterface.AppEvents.NotifyEvent(new AppNavigateEventData(itemVm.Target, null));
        }


        /// <summary>
        /// The Outlook sync target is handled before the editing check, so it can interrupt an open
        /// editor after confirmation. All other targets only change the selection here and publish
        /// no new event.
        /// </summary>
        private void OnExternalNavigate(AppNavigateEventData navigateData)
        {
            var navigateTo = navigateData.NavigateTo;

            if (navigateTo == AppNavigateEventData.NavigationTarget.OutlookSyncToCrmView)
            {
                var outlookData = (OutlookData.OutlookToCrmActionItem)navigateData.Data;
                // While editing, a discard dialog is pushed instead. Its callback always pops the
                // dialog first. On confirm it pops at least once more and keeps popping while the
                // top is an IEditor, then opens the Outlook view. On cancel the editor stays as it
                // was.
                if (_vmStack.IsEditing)
                {
                    DiscardConfirmVm vm = new DiscardConfirmVm((confirmDiscard) =>
                    {
                        _vmStack.Pop(false);
                        if (confirmDiscard)
                        {
                            do
                            {
                                _vmStack.Pop(false);
                            } while (_vmStack.Top is IEditor);
                            NavigateToOutlookSyncToCrmView(outlookData);
                        }
                    })
                    {
                        Title = Application.Current.Resources["StrUnsavedChanges"]?.ToString(),
                        Message = Application.Current.Resources["StrSureDiscardChanges"]?.ToString(),
                        DangerLabel = Application.Current.Resources["StrDiscardChanges"]?.ToString(),
                        CancelLabel = Application.Current.Resources["StrKeepEditing"]?.ToString()
                    };
                    _vmStack.Push(vm);
                    return;
                }
                else
                {
                    NavigateToOutlookSyncToCrmView(outlookData);
                    return;
                }
            }

            // Other targets are ignored while editing, and None is never selected.
            if (_vmStack.IsEditing || navigateTo == AppNavigateEventData.NavigationTarget.None) return;

            if (navigateTo == AppNavigateEventData.NavigationTarget.Settings)
            {
                SelectedItem = SettingsItem;
                return;
            }

            if (navigateTo == AppNavigateEventData.NavigationTarget.CustomListView)
            {
                // For CustomListView, Data holds the object type as text. If no tab has that
                // ObjectType, control falls through to the Target match below.
                string objType = navigateData.Data?.ToString();
                var cli = Items.Select(x => x as AppCustomListNavItem).Where(x => x != null).FirstOrDefault(x => x.ObjectType == objType);
                if (cli != null)
                {
                    SelectedItem = cli;
                    return;
                }
            }

            // Picks the first AppNavItemVm with a matching Target. With no match, the current
            // selection is left unchanged.
            var item = Items.Select(x => x as AppNavItemVm).Where(x => x != null).FirstOrDefault(x => x.Target == navigateTo);
            if (item == null) return;
            SelectedItem = item;
        }
    
        private void NavigateToOutlookSyncToCrmView(OutlookData.OutlookToCrmActionItem data)
        {
            SyncOutlookOrDetailVm(data);
        }

        /// <summary>
        /// Converts the Outlook event into a local Event model and wraps it in a view-mode
        /// SalesflowContext with no previous context. The OutlookActionExecutor then runs a create,
        /// sync or view action for it, depending on EventActionToPerform.
        /// </summary>
        private void SyncOutlookOrDetailVm(OutlookToCrmActionItem actionItem)
        {
            VelririxModelHandler modelHandler = new VelririxModelHandler(ServiceInterface);
            // The cast requires ConvertToLocalModel to return a ViewModel Event for an Outlook
            // event.
            var eventModel = (ViewModel.Models.ActivityItems.Event)modelHandler.ConvertToLocalModel(actionItem.Event);
            SalesflowContext context = new SalesflowContext(
                previousContext: null,
                Mode.View,
                new ModelObject(eventModel),
                null
            );
            OutlookActionExecutor executor = new OutlookActionExecutor(ServiceInterface, _vmStack, null);

            // Field names already filled from Outlook become IgnoreFields. When there are none,
            // IgnoreFields is left at its default.
            if (actionItem.InitializedFields.Any())
            {
                executor.IgnoreFields = new HashSet<string>(actionItem.InitializedFields);
            }

            switch (actionItem.EventActionToPerform)
            {
                // Create uses the pinned menu action whose Id equals SfActionId when one is found.
                // Otherwise it builds a default create action.
                case OutlookEventActions.Create:
                    {
                        executor.CreateObject = eventModel;
                        executor.VmCreator = (eModel, sFlowContext
                                ) => new EventCreateVm(eModel as ViewModel.Models.ActivityItems.Event, _vmStack, null, ServiceInterface,
                                        true);

                        var companyName = ServiceInterface.CustomizationsProvider.GetCompanyName();
                        // The company name is upper-cased into the localized format. For a format
                        // "{0} event" and the name "Acme", the label is "ACME event"; a null name
                        // is formatted as an empty string.
                        string label = string.Format(GetLocalizedText("Act_NewCrmEvent"), companyName?.ToUpperInvariant());

                        SalesflowAction action = null;

                        if (!string.IsNullOrEmpty(actionItem.SfActionId))
                        {
                            action = ServiceInterface.CustomActionsStore.PinMenuActions
                                .FirstOrDefault(a => a.Id == actionItem.SfActionId);
                        }

                        if (action == null)
                        {
                            executor.Execute(
                                new VelririxAction.Builder()
                                    .SetObject(eventModel)
                                    .SetLabel(label)
                                    .SetActionType("create")
                                    .SetModelType("Event")
                                    .Build(), context, null);
                        }
                        else
                        {
                            executor.Execute(action, context, null);
                        }

                        break;
                    }

                case OutlookEventActions.SyncToCrm:
                    {
                        LocalModel.ActivityItems.Event initialModel = null;
                        // Fetches the CRM copy by the event's Id on the thread pool and blocks the
                        // caller with Wait() until it returns. A failure there surfaces as an
                        // AggregateException from Wait.
                        Task.Run(async () =>
                        {
                            var crmVersion = await ServiceInterface.RepoFactory.GetActivityItemRepository().GetByIdentifier(eventModel.Id);
                            // Only a VelririxCommonEvent result is converted. Anything else leaves
                            // initialModel null, and the method returns without opening a screen.
                            if (crmVersion is VelririxCommonEvent)
                            {
                                initialModel = (LocalModel.ActivityItems.Event)modelHandler.ConvertToLocalModel(crmVersion);
                            }
                        }).Wait();

                        if (initialModel == null) return;

                        // The sync view receives both the Outlook-derived model being edited and
                        // the converted CRM version as its initial model.
                        executor.ApplyDvDvfInEdit = true;
                        executor.VmCreator = (eModel, sFlowContext) => new EventOutlookToCrmSyncView(eModel as LocalModel.ActivityItems.Event, initialModel, _vmStack, null, ServiceInterface);

                        executor.Execute(
                            new VelririxAction.Builder()
                                .SetObject(eventModel)
                                .SetLabel(GetLocalizedText("StrSyncToCrm"))
                                .SetActionType("edit")   // opens for edition, each field will apply dvdf
                                .SetModelType("Event")
                                .Build(), context, null);
                        break;
                    }

                // View, and any action value not listed above, open the event with a "view"
                // action.
                case OutlookEventActions.View:
                default:
                    {
                        executor.Execute(
                            new VelririxAction.Builder()
                                .SetObject(eventModel)
                                .SetLabel(GetLocalizedText("Act_Event"))
                                .SetActionType("view")
                                .SetModelType("Event")
                                .Build(), context, null);
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads a string resource from the application's resources by key. It is used for every
        /// label in this class except the discard-dialog texts.
        /// </summary>
        private string GetLocalizedText(string key)
        {
            return Application.Current.Resources[key].ToString();
        }

        /// <summary>
        /// Static, so it can be used without an instance. Any exception while building the image
        /// falls back to the placeholder pack URI, for example a null or malformed URL rejected by
        /// the Uri constructor, or a failure in EndInit. OnLoad caches the whole image in memory
        /// when it loads.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage LoadIcon(string url)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = new Uri(url);
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception)
            {
                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = new Uri("pack://application:,,,/SelreRia;component/Assets/PregenIcons/placeholder@2x.png");
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }
    }
}
