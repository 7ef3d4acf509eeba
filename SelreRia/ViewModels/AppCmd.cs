using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SelreRia.ViewModels
{
    /// <summary>
    /// A command running an action or an asynchronous function; an asynchronous one can't run again until it has finished.
    /// </summary>
    public class AppCmd : ICommand
    {
        private readonly Action _action;
        private readonly Func<Task> _asyncAction;
        /// <summary>
        /// Only an asynchronous command changes this. For a synchronous one CanExecute is always
        /// true.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Creates a command running an action.
        /// </summary>
        /// <param name="action">What the command does.</param>
        public AppCmd(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Creates a command running an asynchronous function.
        /// </summary>
        /// <param name="asyncAction">What the command does.</param>
        public AppCmd(Func<Task> asyncAction)
        {
            _asyncAction = asyncAction ?? throw new ArgumentNullException(nameof(asyncAction));
        }

        /// <summary>
        /// Raised when the command starts or finishes running.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return !_isRunning;
        }

        /// <inheritdoc />
        public async void Execute(object parameter)
        {
            // A synchronous action runs on every call, without the running guard and without
            // raising CanExecuteChanged.
            if (_action != null)
            {
                _action();
                return;
            }
            // The command can still be called directly while it runs, even when the binding has
            // already disabled it. This turns the second call away.
            if (_isRunning)
            {
                return;
            }
            SetRunning(true);
            try
            {
                // When the function throws, the finally still resets the state. Then, with no task
                // to carry it, the exception is raised on the captured context.
                await _asyncAction();
            }
            finally
            {
                SetRunning(false);
            }
        }

        private void SetRunning(bool isRunning)
        {
            _isRunning = isRunning;
            // Raised on the thread that calls SetRunning. After the await that is the context that
            // started Execute.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
