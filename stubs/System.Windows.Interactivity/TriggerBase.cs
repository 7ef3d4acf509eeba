// Stand-in for System.Windows.Interactivity's TriggerBase (Blend SDK), which NuGet doesn't serve here. Like the
// original, a trigger is a Freezable attached to one object, with actions (its XAML content) that it attaches to
// the same object and invokes when it fires.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A trigger attached to an object of the type <see cref="AssociatedObjectTypeConstraint"/>, that invokes its
    /// <see cref="Actions"/>.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        /// <summary>The <see cref="Actions"/> dependency property.</summary>
        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        private readonly Type _associatedObjectTypeConstraint;
        private DependencyObject _associatedObject;

        /// <summary>
        /// Creates a trigger for objects of <paramref name="associatedObjectTypeConstraint"/>.
        /// </summary>
        internal TriggerBase(Type associatedObjectTypeConstraint)
        {
            _associatedObjectTypeConstraint = associatedObjectTypeConstraint;
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        /// <summary>The actions it invokes.</summary>
        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        /// <summary>The type of object it can be attached to.</summary>
        protected virtual Type AssociatedObjectTypeConstraint => _associatedObjectTypeConstraint;

        /// <summary>The object it is attached to, or null.</summary>
        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        /// <summary>
        /// Attaches the trigger and its actions to <paramref name="dependencyObject"/> and calls <see cref="OnAttached"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }

            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The trigger is already attached to another object.");
            }

            if (dependencyObject != null && !AssociatedObjectTypeConstraint.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} can't be attached to a {dependencyObject.GetType().Name}; it needs a {AssociatedObjectTypeConstraint.Name}.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        /// <summary>
        /// Calls <see cref="OnDetaching"/> and detaches the trigger and its actions from its object.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
            Actions.Detach();
        }

        /// <summary>
        /// Invokes each of its actions with <paramref name="parameter"/>.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        /// <summary>Called after the trigger is attached.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the trigger is detached.</summary>
        protected virtual void OnDetaching()
        {
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
