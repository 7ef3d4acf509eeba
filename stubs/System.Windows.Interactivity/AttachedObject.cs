// Stand-in for System.Windows.Interactivity's IAttachedObject and the attaching that its Behavior, TriggerBase and
// TriggerAction share (Blend SDK), which NuGet doesn't serve here. Like the original, such an object is a Freezable
// attached to one object at a time, that calls OnAttached then, and OnDetaching when it is detached.
using System.Windows;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Something that can be attached to one <see cref="DependencyObject"/> at a time.
    /// </summary>
    public interface IAttachedObject
    {
        /// <summary>The object it is attached to, or null.</summary>
        DependencyObject AssociatedObject { get; }

        /// <summary>Attaches it to <paramref name="dependencyObject"/>.</summary>
        void Attach(DependencyObject dependencyObject);

        /// <summary>Detaches it from its object.</summary>
        void Detach();
    }

    /// <summary>
    /// A Freezable attached to one object of the type <see cref="AssociatedObjectTypeConstraint"/> at a time.
    /// </summary>
    public abstract class AttachedObject : Animatable, IAttachedObject
    {
        private readonly Type _associatedObjectTypeConstraint;
        private DependencyObject _associatedObject;

        /// <summary>
        /// Creates one for objects of <paramref name="associatedObjectTypeConstraint"/>.
        /// </summary>
        internal AttachedObject(Type associatedObjectTypeConstraint)
        {
            _associatedObjectTypeConstraint = associatedObjectTypeConstraint;
        }

        /// <summary>The type of object it can be attached to.</summary>
        protected virtual Type AssociatedObjectTypeConstraint => _associatedObjectTypeConstraint;

        /// <summary>The object it is attached to, or null.</summary>
        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        /// <summary>
        /// Attaches it to <paramref name="dependencyObject"/> and calls <see cref="OnAttached"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }

            if (_associatedObject != null)
            {
                throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
            }

            if (dependencyObject != null && !AssociatedObjectTypeConstraint.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} can't be attached to a {dependencyObject.GetType().Name}; it needs a {AssociatedObjectTypeConstraint.Name}.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            AttachParts(dependencyObject);
            OnAttached();
        }

        /// <summary>
        /// Calls <see cref="OnDetaching"/> and detaches it from its object.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
            DetachParts();
        }

        /// <summary>Attaches what belongs to it (a trigger's actions) to the same object.</summary>
        internal virtual void AttachParts(DependencyObject dependencyObject)
        {
        }

        /// <summary>Detaches what belongs to it.</summary>
        internal virtual void DetachParts()
        {
        }

        /// <summary>Called after it is attached.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before it is detached.</summary>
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
