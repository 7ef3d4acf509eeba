// Stand-in for System.Windows.Interactivity's TriggerCollection (Blend SDK), which NuGet doesn't serve here.
// Like the original, it holds the triggers of Interaction.Triggers and attaches each to the collection's object.
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The triggers of one object: each is attached to it while it is in the collection.
    /// </summary>
    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        /// <summary>
        /// Creates an empty collection, attached to nothing.
        /// </summary>
        internal TriggerCollection()
        {
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }
}
