// Stand-in for System.Windows.Interactivity's TriggerAction and TriggerAction<T> (Blend SDK), which NuGet doesn't
// serve here. Like the original, an action is a Freezable attached to its trigger's object, that the trigger
// invokes when it fires, unless the action is disabled.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger invokes, attached to an object of the type <see cref="AssociatedObjectTypeConstraint"/>.
    /// </summary>
    public abstract class TriggerAction : AttachedObject
    {
        /// <summary>The <see cref="IsEnabled"/> dependency property.</summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            nameof(IsEnabled), typeof(bool), typeof(TriggerAction), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Creates an action for objects of <paramref name="associatedObjectTypeConstraint"/>.
        /// </summary>
        internal TriggerAction(Type associatedObjectTypeConstraint)
            : base(associatedObjectTypeConstraint)
        {
        }

        /// <summary>Whether the trigger invokes it; true unless set.</summary>
        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Invokes the action with <paramref name="parameter"/> if it is enabled; its trigger calls this.
        /// </summary>
        internal void CallInvoke(object parameter)
        {
            if (IsEnabled)
            {
                Invoke(parameter);
            }
        }

        /// <summary>
        /// Does what the action does; <paramref name="parameter"/> is what its trigger passes, for an event trigger
        /// the event's arguments.
        /// </summary>
        protected abstract void Invoke(object parameter);
    }

    /// <summary>
    /// An action attached to a <typeparamref name="T"/>.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        /// <summary>
        /// Creates an action for objects of <typeparamref name="T"/>.
        /// </summary>
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        /// <summary>The object it is attached to, or null.</summary>
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
