using System;
using System.Windows.Input;

namespace ViewModel
{
    /// <summary>
    /// A command that relays its work to the delegates it was created with.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Creates a command.
        /// </summary>
        /// <param name="execute">What the command does with its parameter.</param>
        /// <param name="canExecute">Whether the command can run with a parameter; null means always.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised when WPF asks the commands to check again whether they can run.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Without a predicate CanExecute is always true, so there is nothing to re-check and
            // no handler is registered.
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always run, whatever the parameter.
            return _canExecute == null || _canExecute(parameter);
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
