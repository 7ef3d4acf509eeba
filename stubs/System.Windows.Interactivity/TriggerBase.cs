// Stand-in for System.Windows.Interactivity's TriggerBase (Blend SDK), which NuGet doesn't serve here. Like the
// original, a trigger is a Freezable attached to one object, with actions (its XAML content) that it attaches to
// the same object and invokes when it fires.
using System.Windows;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A trigger attached to an object of the type <see cref="AssociatedObjectTypeConstraint"/>, that invokes its
    /// <see cref="Actions"/>.
    /// </summary>
    [ContentProperty("Actions")]
    public abstract class TriggerBase : AttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        /// <summary>The <see cref="Actions"/> dependency property.</summary>
        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        /// <summary>
        /// Creates a trigger for objects of <paramref name="associatedObjectTypeConstraint"/>.
        /// </summary>
        internal TriggerBase(Type associatedObjectTypeConstraint)
            : base(associatedObjectTypeConstraint)
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        /// <summary>The actions it invokes.</summary>
        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        /// <summary>Attaches its actions to its object.</summary>
        internal override void AttachParts(DependencyObject dependencyObject)
        {
            Actions.Attach(dependencyObject);
        }

        /// <summary>Detaches its actions.</summary>
        internal override void DetachParts()
        {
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
    }
}
