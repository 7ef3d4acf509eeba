// Stand-in for System.Windows.Interactivity's InvokeCommandAction (Blend SDK), which NuGet doesn't serve here.
// Like the original, when invoked it executes its Command with its CommandParameter, if the command can execute.
using System.Windows;
using System.Windows.Input;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that executes <see cref="Command"/> with <see cref="CommandParameter"/>.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        /// <summary>The <see cref="Command"/> dependency property.</summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), null);

        /// <summary>The <see cref="CommandParameter"/> dependency property.</summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), null);

        /// <summary>The command it executes.</summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>The parameter it executes the command with.</summary>
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// Executes the command with <see cref="CommandParameter"/> if it can execute; the trigger's
        /// <paramref name="parameter"/> is not used.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            var command = Command;
            var commandParameter = CommandParameter;
            if (command != null && command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }
    }
}
