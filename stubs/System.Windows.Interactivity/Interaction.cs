// Stand-in for System.Windows.Interactivity's Interaction.Behaviors and Interaction.Triggers attached collections
// (Blend SDK), which NuGet doesn't serve here. Like the original, a behaviour or trigger added to an object's
// collection is attached to that object, and one removed from it is detached.
using System.Collections.Specialized;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The behaviours and triggers of an object, as XAML writes them: <c>&lt;i:Interaction.Behaviors&gt;</c>,
    /// <c>&lt;i:Interaction.Triggers&gt;</c>.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The behaviours of <paramref name="obj"/>; the collection is made on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) is BehaviorCollection behaviors)
            {
                return behaviors;
            }

            behaviors = new BehaviorCollection(obj);
            obj.SetValue(BehaviorsProperty, behaviors);
            return behaviors;
        }

        /// <summary>
        /// The triggers of <paramref name="obj"/>; the collection is made, and attached to it, on first use.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj.GetValue(TriggersProperty) is TriggerCollection triggers)
            {
                return triggers;
            }

            triggers = new TriggerCollection();
            obj.SetValue(TriggersProperty, triggers);
            triggers.Attach(obj);
            return triggers;
        }
    }

    /// <summary>
    /// The behaviours of one object: each is attached to it while it is in the collection.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Behavior behavior in e.OldItems)
                {
                    behavior.Detach();
                }
            }

            if (e.NewItems != null)
            {
                foreach (Behavior behavior in e.NewItems)
                {
                    behavior.Attach(_owner);
                }
            }
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection(_owner);
        }
    }
}
