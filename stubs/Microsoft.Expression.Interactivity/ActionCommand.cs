// Stand-in for Microsoft.Expression.Interactivity.Core.ActionCommand of the Blend SDK (Microsoft.Expression.Interactions),
// which NuGet doesn't serve here. Like the original, it runs the action it was given and can always execute.
using System;
using System.Windows.Input;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// A command that invokes an action, with or without the command parameter.
    /// </summary>
    public sealed class ActionCommand : ICommand
    {
        private readonly Action _action;
        private readonly Action<object> _objectAction;

        /// <summary>
        /// Creates a command that runs <paramref name="action"/>.
        /// </summary>
        public ActionCommand(Action action)
        {
            _action = action;
        }

        /// <summary>
        /// Creates a command that runs <paramref name="objectAction"/> with the command parameter.
        /// </summary>
        public ActionCommand(Action<object> objectAction)
        {
            _objectAction = objectAction;
        }

        /// <summary>
        /// Never raised: the command can always execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs the action.
        /// </summary>
        public void Execute(object parameter)
        {
            if (_objectAction != null)
            {
                _objectAction(parameter);
            }
            else
            {
                _action?.Invoke();
            }
        }
    }
}
