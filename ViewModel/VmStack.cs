/*
 * Manages a navigation stack of view models, each wrapped in a StackItem that records whether it
 * is an editor. Push, Pop and Clear keep CurrentSalesflowContext in line with the top item,
 * looking inside a BedRockVm at its Current view model when it is the top. They also reset
 * ActionSalesflowContext or set it, and raise change notifications for the derived properties.
 * Assigning an ActionSalesflowContext in an editing mode publishes an event and asks the top
 * prompt holder to show the matching actions. Pop and Clear never remove the bottom item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Windows;
using Microsoft.Expression.Interactivity.Core;
using Shared;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using ViewModel.Salesflow;

namespace ViewModel
{
    public class VmStack : VmBase, IViewModelStack
    {
        /// <summary>
        /// Wrapper observed by the UI for one stack entry; IsEditor is fixed at push time from
        /// whether the view model implements IEditor.
        /// </summary>
        public class StackItem : VmBase
        {
            private bool _isEditor;
            private object _item;
            public object Item
            {
                get => _item;
                set
                {
                    _item = value;
                    OnPropertyChanged(nameof(Item));
                }
            }
            public bool IsEditor
            {
                get => _isEditor;
                set
                {
                    _isEditor = value;
                    OnPropertyChanged(nameof(IsEditor));
                }
            }
        }

        private readonly IServiceInteractions _serviceInteractions;
        private readonly ObservableCollection<StackItem> _viewModels;
        private SalesflowContext _actionSalesflowContext;
        private SalesflowContext _currentSalesflowContext;

        public VmStack(IServiceInteractions serviceInteractions)
        {
            _serviceInteractions = serviceInteractions;

            _viewModels = new ObservableCollection<StackItem>();

            // When a sync finishes, NavigationPaneVm is announced as changed so bindings read it
            // again from the top item.
            _serviceInteractions.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
            {
                if (e is AppSyncEventData syncUpdate && syncUpdate.Event == AppEvent.EventSyncStatus &&
                    syncUpdate.Update == AppSyncEventData.UpdateType.FinishSync)
                {
                    OnPropertyChanged(nameof(NavigationPaneVm));
                }
            }));
        }

        public ObservableCollection<StackItem> Items => _viewModels;

        public object SelectedVm => Top;
        /// <summary>
        /// True only with two or more items, because Pop refuses to remove the last one.
        /// </summary>
        public bool CanNavigateBack => _viewModels.Count > 1;
        /// <summary>
        /// Null when the stack is empty.
        /// </summary>
        public object Top => _viewModels.LastOrDefault()?.Item;
        public bool IsEditing => _viewModels.LastOrDefault()?.IsEditor ?? false;

        public SalesflowContext CurrentSalesflowContext
        {
            get => _currentSalesflowContext;
            set
            {
                _currentSalesflowContext = value;
                // Publishes SalesflowContextChangedEvent on every assignment, including null or
                // the same value; the PropertyChanged for this property comes from
                // NotifySalesflowContextChanged instead.
                _serviceInteractions.AppEvents.NotifyEvent(new SalesflowContextChangedEvent(CurrentSalesflowContext));
            }
        }

        public SalesflowContext ActionSalesflowContext
        {
            get => _actionSalesflowContext;
            set
            {
                _actionSalesflowContext = value;

                // A null context is stored but publishes no event and shows no prompt.
                if (_actionSalesflowContext == null)
                {
                    return;
                }

                // Only these modes trigger the event and prompt; a context with any other mode is
                // stored silently.
                var editingModes = new List<Mode>
                {
                    Mode.Edit,
                    Mode.Create,
                    Mode.Continue,
                    Mode.NavigateTo,
                };

                Mode mode = ActionSalesflowContext.SalesflowMode;
                if (!editingModes.Contains(mode))
                {
                    return;
                }

                _serviceInteractions.AppEvents.NotifyEvent(new ActionContextChangedEvent(ActionSalesflowContext));

                // A BedRockVm is looked through to its Current view model first; otherwise the top
                // item itself is checked as a prompt holder.
                switch (Top)
                {
                    case BedRockVm bedRock when bedRock.Current is ISalesflowPromptHolder iSalesflowPromptHolder:
                        PromptActions(iSalesflowPromptHolder);
                        break;
                    case ISalesflowPromptHolder promptHolder:
                        PromptActions(promptHolder);
                        break;
                }
            }
        }

        /// <summary>
        /// Null unless the top item implements INavigationActionsProvider.
        /// </summary>
        public NavigationPaneVm NavigationPaneVm => (Top as INavigationActionsProvider)?.NavigationPaneVm;

        private void PromptActions(ISalesflowPromptHolder promptHolder)
        {
            var actions = _serviceInteractions.SalesflowManager.GetActions(SalesflowType.Action, ActionSalesflowContext);

            // The context must hold at least one model object, since First throws on an empty
            // sequence.
            var modeObject = ActionSalesflowContext.ModelObjects.First();
            var modeContext = ActionSalesflowContext.SalesflowMode;

            promptHolder.Prompt(ActionSalesflowContext, actions, modeObject, modeContext);
        }
        public void Push(object vm)
        {
            // Calls from other threads are re-queued on the dispatcher and handled there, so the
            // collection is changed only on the UI thread.
            if (!(Application.Current.Dispatcher?.CheckAccess() ?? false))
            {
                Application.Current.Dispatcher?.InvokeAsync(() => Push(vm));
                return;
            }

            // A prompt showing on the current top is dismissed before another view covers it.
            switch (Top)
            {
                case BedRockVm bedRock when bedRock.Current is ISalesflowPromptHolder prg:
                    prg.Dismiss();
                    break;
                case ISalesflowPromptHolder prg:
                    prg.Dismiss();
                    break;
            }

            _viewModels.Add(new StackItem { IsEditor = vm is IEditor, Item = vm });

            if (vm is ISalesflowProvider prov)
            {
                CurrentSalesflowContext = prov.CurrentSalesflowContext;
            }
            else if (vm is BedRockVm brm && brm.Current is ISalesflowProvider prov2)
            {
                CurrentSalesflowContext = prov2.CurrentSalesflowContext;
            }
            else
            {
                CurrentSalesflowContext = null;
            }

            // Pushing always clears the action context; a null assignment publishes nothing and
            // shows no prompt.
            ActionSalesflowContext = null;

            NotifySalesflowContextChanged();

            OnPropertyChanged(nameof(IsEditing));
            OnPropertyChanged(nameof(Top));
            OnPropertyChanged(nameof(SelectedVm));
            OnPropertyChanged(nameof(CanNavigateBack));
            OnPropertyChanged(nameof(Items));
        }
        public object Pop(bool success = false)
        {
            // Zero or one item: nothing is removed and null is returned, so the bottom view always
            // remains.
            if (_viewModels.Count <= 1)
            {
                return null;
            }

            var item = _viewModels.Last();

            _viewModels.Remove(item);

            // Top now refers to the item revealed by the removal, so the current context is taken
            // from it.
            switch (Top)
            {
                case BedRockVm bedRock2 when bedRock2.Current is ISalesflowProvider ispRock:
                    CurrentSalesflowContext = ispRock.CurrentSalesflowContext;
                    break;
                case ISalesflowProvider spt:
                    CurrentSalesflowContext = spt.CurrentSalesflowContext;
                    break;
                default:
                    CurrentSalesflowContext = null;
                    break;
            }

            var context = (item.Item as ISalesflowProvider)?.CurrentSalesflowContext;
            // Only a successful pop of an Edit or Create view carries its context forward.
            // Example: Pop(true) on a Create editor sets ActionSalesflowContext, which publishes
            // the event and prompts actions on the revealed view; Pop() with the default false
            // clears it.
            switch (context?.SalesflowMode)
            {
                case Mode.Edit when success:
                case Mode.Create when success:
                    ActionSalesflowContext = context;
                    break;
                default:
                    ActionSalesflowContext = null;
                    break;
            }

            NotifySalesflowContextChanged();

            // The removed view stops receiving application events.
            if (item.Item is IDataObserver iob)
            {
                iob.Observe(false);
            }

            // An ObjectViewVm also has its links released once it leaves the stack.
            if (item.Item is ObjectViewVm ovm)
            {
                ovm.Unlink();
            }

            OnPropertyChanged(nameof(IsEditing));
            OnPropertyChanged(nameof(Top));
            OnPropertyChanged(nameof(SelectedVm));
            OnPropertyChanged(nameof(CanNavigateBack));
            OnPropertyChanged(nameof(Items));

            return item.Item;
        }
        public void Clear()
        {
            // With one or zero items nothing is removed, but listeners still receive the context
            // notifications.
            if (_viewModels.Count <= 1)
            {
                NotifySalesflowContextChanged();

                return;
            }

            // Every item that is not a BedRockVm is removed. ToArray takes a snapshot first so the
            // collection can be changed while looping.
            var itemsToRemove = _viewModels.Where(x => !(x.Item is BedRockVm)).ToArray();

            // Observers are switched off before any item is removed.
            foreach (var it in itemsToRemove)
            {
                if (it.Item is IDataObserver iob)
                {
                    iob.Observe(false);
                }
            }

            foreach (var remove in itemsToRemove)
            {
                _viewModels.Remove(remove);
            }

            // Prefers the provider inside a remaining BedRockVm, then the top item itself, else
            // null.
            CurrentSalesflowContext = (((Top as BedRockVm)?.Current as ISalesflowProvider) ?? (Top as ISalesflowProvider))?.CurrentSalesflowContext;
            ActionSalesflowContext = null;

            NotifySalesflowContextChanged();

            OnPropertyChanged(nameof(IsEditing));
            OnPropertyChanged(nameof(Top));
            OnPropertyChanged(nameof(SelectedVm));
            OnPropertyChanged(nameof(CanNavigateBack));
            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// The context setters raise no PropertyChanged themselves, so all three properties are
        /// announced here after each stack change.
        /// </summary>
        private void NotifySalesflowContextChanged()
        {
            OnPropertyChanged(nameof(NavigationPaneVm));
            OnPropertyChanged(nameof(CurrentSalesflowContext));
            OnPropertyChanged(nameof(ActionSalesflowContext));
        }
    }
}
