// Stand-in for System.Windows.Interactivity's AttachableCollection<T> (Blend SDK, System.Windows.Interactivity.dll),
// which NuGet doesn't serve here. Like the original, it is attached to one object and attaches its items to that
// object: those it holds then, and those added later; removed items, and all of them on Detach, are detached.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// A collection of attachable items that shares the object it is attached to with its items.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> _snapshot = new List<T>();
        private DependencyObject _associatedObject;

        /// <summary>
        /// Creates an empty collection, attached to nothing.
        /// </summary>
        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>The object it is attached to, or null.</summary>
        public DependencyObject AssociatedObject => _associatedObject;

        /// <summary>
        /// Attaches the collection and its items to <paramref name="dependencyObject"/>.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == _associatedObject)
            {
                return;
            }

            if (_associatedObject != null)
            {
                throw new InvalidOperationException("The collection is already attached to another object.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();
            foreach (var item in _snapshot)
            {
                item.Attach(dependencyObject);
            }
        }

        /// <summary>
        /// Detaches the items and the collection from its object.
        /// </summary>
        public void Detach()
        {
            foreach (var item in _snapshot)
            {
                item.Detach();
            }

            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var removed = e.Action == NotifyCollectionChangedAction.Reset ? new List<T>(_snapshot) : new List<T>();
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    removed.Add(item);
                }
            }

            foreach (var item in removed)
            {
                _snapshot.Remove(item);
                if (_associatedObject != null)
                {
                    item.Detach();
                }
            }

            var added = e.Action == NotifyCollectionChangedAction.Reset ? new List<T>(this) : new List<T>();
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    added.Add(item);
                }
            }

            foreach (var item in added)
            {
                _snapshot.Add(item);
                if (_associatedObject != null)
                {
                    item.Attach(_associatedObject);
                }
            }
        }
    }
}
