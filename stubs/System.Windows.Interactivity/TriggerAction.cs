// Stand-in for System.Windows.Interactivity's TriggerAction and TriggerAction<T> (Blend SDK), which NuGet doesn't
// serve here. Like the original, an action is a Freezable attached to its trigger's object, that the trigger
// invokes when it fires, unless the action is disabled.
using System.Windows;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action that a trigger invokes, attached to an object of the type <see cref="AssociatedObjectTypeConstraint"/>.
    /// </summary>
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        /// <summary>The <see cref="IsEnabled"/> dependency property.</summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            nameof(IsEnabled), typeof(bool), typeof(TriggerAction), new FrameworkPropertyMetadata(true));

        private readonly Type _associatedObjectTypeConstraint;
        private DependencyObject _associatedObject;

        /// <summary>
        /// Creates an action for objects of <paramref name="associatedObjectTypeConstraint"/>.
        /// </summary>
        internal TriggerAction(Type associatedObjectTypeConstraint)
        {
            _associatedObjectTypeConstraint = associatedObjectTypeConstraint;
        }

        /// <summary>Whether the trigger invokes it; true unless set.</summary>
        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        /// <summary>The type of object it can be attached to.</summary>
        protected virtual Type AssociatedObjectTypeConstraint => _associatedObjectTypeConstraint;

        /// <summary>The object it is attached to, or null.</summary>
        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        /// <summary>
        /// Attaches the action to <paramref name="dependencyObject"/> and calls <see cref="OnAttached"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }

            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The action is already attached to another object.");
            }

            if (dependencyObject != null && !AssociatedObjectTypeConstraint.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} can't be attached to a {dependencyObject.GetType().Name}; it needs a {AssociatedObjectTypeConstraint.Name}.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        /// <summary>
        /// Calls <see cref="OnDetaching"/> and detaches the action from its object.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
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

        /// <summary>Called after the action is attached.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the action is detached.</summary>
        protected virtual void OnDetaching()
        {
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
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
