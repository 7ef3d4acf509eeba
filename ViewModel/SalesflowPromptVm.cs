/*
 * Drives a prompt that offers up to three action buttons for a salesflow context. Setting
 * ShowOptions to true starts a 15-second timer that hides the prompt on the UI thread unless the
 * flag is set again first. SetActions rebuilds the buttons, dividing a fixed total width between
 * them. Clicking a button hides the prompt and calls the constructor's callback with the chosen
 * action and the current ActionContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Shared.Utils;
using Shared.Salesflow;
using Shared.Salesflow.Action;

namespace ViewModel
{
    public class SalesflowPromptVm : VmBase
    {
        /// <summary>
        /// Upper limit on buttons; SetActions drops any actions beyond this count.
        /// </summary>
        private const int MaxActionsCount = 3;
        /// <summary>
        /// Total width shared evenly between the buttons.
        /// </summary>
        private const int MaxWidth = 370;
        private ObservableCollection<ActionItem> _actionItems;
        private ICommand _cmdClose;
        private Action<IVelririxAction, SalesflowContext> _commandSelected;
        private bool _showOptions;
        private string _title;
        /// <summary>
        /// Source for the pending auto-dismiss timer; null when no timer is pending.
        /// </summary>
        private CancellationTokenSource _autoDismiss;

        /// <summary>
        /// The token is checked only after the full delay, so a cancelled timer still waits its 15
        /// seconds but then changes nothing.
        /// </summary>
        private void CreateAutoDismiss(CancellationToken token)
        {
            Task.Run(async () =>
            {
                await Task.Delay(15000); // 15s

                if (token.IsCancellationRequested)
                {
                    return;
                }

                // ShowOptions raises PropertyChanged for UI bindings, so the change is made on the
                // application dispatcher rather than the worker thread.
                Application.Current.Dispatcher.Invoke(() => ShowOptions = false);
            });
        }

        private void CancelAutoDismiss()
        {
            if (_autoDismiss != null)
            {
                _autoDismiss.Cancel();
                // Cleared so the next showing creates a new source instead of reusing a cancelled
                // one.
                _autoDismiss = null;
            }
        }

        public SalesflowPromptVm(Action<IVelririxAction, SalesflowContext> onCommandSelectedClicked)
        {
            _commandSelected = onCommandSelectedClicked;
            CmdClose = new RelayCommand(e =>
            {
                ShowOptions = false;
            });
            // The setter cancels nothing here and, with false, starts no timer; it only raises the
            // initial change notification.
            ShowOptions = false;
            ActionItems = new ObservableCollection<ActionItem>();
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public ObservableCollection<ActionItem> ActionItems
        {
            get => _actionItems;
            set
            {
                if (Equals(value, _actionItems))
                {
                    return;
                }

                _actionItems = value;
                OnPropertyChanged(nameof(ActionItems));
            }
        }

        public ICommand CmdClose
        {
            get => _cmdClose;
            set
            {
                _cmdClose = value;
                OnPropertyChanged(nameof(CmdClose));
            }
        }

        private Action<IVelririxAction, SalesflowContext> CmdSelected
        {
            get => _commandSelected;
            set
            {
                _commandSelected = value;
                OnPropertyChanged(nameof(CmdSelected));
            }
        }

        public bool ShowOptions
        {
            get => _showOptions;
            set
            {
                _showOptions = value;

                // Every assignment cancels the pending timer, so setting true again restarts the
                // 15-second window and setting false stops it.
                CancelAutoDismiss();

                if (_showOptions)
                {
                    _autoDismiss = new CancellationTokenSource();
                    CreateAutoDismiss(_autoDismiss.Token);
                }

                OnPropertyChanged(nameof(ShowOptions));
            }
        }

        public SalesflowContext ActionContext { get; set; }

        private void OnActionSelected(IVelririxAction action)
        {
            // The prompt is hidden before the callback runs; ActionContext is passed as it is,
            // which may be null if never set.
            ShowOptions = false;
            CmdSelected.Invoke(action, ActionContext);
        }

        public void SetActions(IEnumerable<SalesflowAction> salesflowActions)
        {
            // Old buttons are removed before new ones are added, so calling SetActions replaces
            // rather than appends.
            ActionItems.Clear();

            var actions = salesflowActions.Take(MaxActionsCount).ToList();

            // Integer division: three actions get 370 / 3 = 123 each, two get 185, one gets 370.
            // With no actions the list is empty, so the lambda never runs and no division by zero
            // happens.
            var items = actions.Select(action => new ActionItem(action, MaxWidth / actions.Count, OnActionSelected));
            ActionItems.AddRange(items);
        }

        /// <summary>
        /// One prompt button: its label, its minimum width and a command bound to a single action.
        /// </summary>
        public class ActionItem : VmBase
        {
            private ICommand _cmdSelect;
            private int _minWidth;
            private string _label;

            public ActionItem(IVelririxAction action, int maxWidth, Action<IVelririxAction> actionCommand)
            {
                Label = action.Label;
                MinimumWidth = maxWidth;
                // The captured action, not the command parameter, is what gets forwarded, so each
                // button always reports its own action.
                CmdSelect = new RelayCommand(e =>
                {
                    actionCommand.Invoke(action);
                });
            }

            public string Label
            {
                get => _label;
                set
                {
                    _label = value;
                    OnPropertyChanged(nameof(Label));
                }
            }

            public int MinimumWidth
            {
                get => _minWidth;
                set
                {
                    if (value == _minWidth)
                    {
                        return;
                    }

                    _minWidth = value;
                    OnPropertyChanged(nameof(MinimumWidth));
                }
            }

            public ICommand CmdSelect
            {
                get => _cmdSelect;
                set
                {
                    if (Equals(value, _cmdSelect))
                    {
                        return;
                    }

                    _cmdSelect = value;
                    OnPropertyChanged(nameof(CmdSelect));
                }
            }
        }
    }
}
