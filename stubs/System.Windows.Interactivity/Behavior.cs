// Stand-in for System.Windows.Interactivity's Behavior and Behavior<T> (Blend SDK, System.Windows.Interactivity.dll),
// which NuGet doesn't serve here. Like the original, a behaviour is a Freezable that is attached to one object,
// calls OnAttached then, and OnDetaching when it is detached.
using System;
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
    /// A behaviour attached to an object of the type <see cref="AssociatedType"/>.
    /// </summary>
    public abstract class Behavior : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        /// <summary>
        /// Creates a behaviour for objects of <paramref name="associatedType"/>.
        /// </summary>
        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        /// <summary>The type of object it can be attached to.</summary>
        protected Type AssociatedType => _associatedType;

        /// <summary>The object it is attached to, or null.</summary>
        protected DependencyObject AssociatedObject => _associatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _associatedObject;

        /// <summary>
        /// Attaches the behaviour to <paramref name="dependencyObject"/> and calls <see cref="OnAttached"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }

            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The behaviour is already attached to another object.");
            }

            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} can't be attached to a {dependencyObject.GetType().Name}; it needs a {_associatedType.Name}.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        /// <summary>
        /// Calls <see cref="OnDetaching"/> and detaches the behaviour from its object.
        /// </summary>
        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        /// <summary>Called after the behaviour is attached.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the behaviour is detached.</summary>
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
    /// A behaviour attached to a <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// Creates a behaviour for objects of <typeparamref name="T"/>.
        /// </summary>
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>The object it is attached to, or null.</summary>
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
