// Stand-in for System.Windows.Interactivity's Behavior and Behavior<T> (Blend SDK, System.Windows.Interactivity.dll),
// which NuGet doesn't serve here. Like the original, a behaviour is a Freezable that is attached to one object,
// calls OnAttached then, and OnDetaching when it is detached.
using System;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A behaviour attached to an object of the type <see cref="AssociatedType"/>.
    /// </summary>
    public abstract class Behavior : AttachedObject
    {
        /// <summary>
        /// Creates a behaviour for objects of <paramref name="associatedType"/>.
        /// </summary>
        internal Behavior(Type associatedType)
            : base(associatedType)
        {
        }

        /// <summary>The type of object it can be attached to.</summary>
        protected Type AssociatedType => AssociatedObjectTypeConstraint;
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
