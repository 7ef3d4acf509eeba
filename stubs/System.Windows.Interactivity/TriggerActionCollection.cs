// Stand-in for System.Windows.Interactivity's TriggerActionCollection (Blend SDK), which NuGet doesn't serve here.
// Like the original, it holds a trigger's actions and attaches each to the trigger's object.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The actions of one trigger: each is attached to the trigger's object while it is in the collection.
    /// </summary>
    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        /// <summary>
        /// Creates an empty collection, attached to nothing.
        /// </summary>
        internal TriggerActionCollection()
        {
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
