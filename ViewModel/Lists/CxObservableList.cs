/*
 * A list of T that bound views can observe, wrapping a private List<T>. Every notification is a
 * Reset with no item details, so a view reloads the whole list each time. Add, Insert, Remove,
 * RemoveAt and the Clear overloads notify on each call. AddRange, SortedInsert and RemoveAll
 * notify only when asked, which lets callers batch changes and raise one Reset through Notify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ViewModel.Properties;

namespace ViewModel.Lists
{
    public class CxObservableList<T> : INotifyCollectionChanged, IList
    {
        private readonly List<T> _items;

        public CxObservableList()
        {
            _items = new List<T>();
        }

        /// <summary>
        /// The items are copied into a new list, so later changes to the source sequence are not
        /// seen here.
        /// </summary>
        public CxObservableList([NotNull] IEnumerable<T> collection)
        {
            _items = new List<T>(collection);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)_items).GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public int Count => _items.Count;

        public object SyncRoot => ((ICollection)_items).SyncRoot;

        public bool IsSynchronized => ((ICollection)_items).IsSynchronized;

        /// <summary>
        /// Through the non-generic IList, the wrapped List&lt;T&gt; rejects a value that is not a T
        /// by throwing an exception.
        /// </summary>
        public int Add(object value)
        {
            var result = ((IList)_items).Add(value);
            OnCollectionChanged();
            return result;
        }

        public void AddRange(T[] x, bool notify = false)
        {
            // A null or empty array returns at once, with no Reset even when notify is true.
            if (x == null || !x.Any())
            {
                return;
            }
            _items.AddRange(x);
            if (notify)
            {
                OnCollectionChanged();
            }
        }

        public bool Contains(object value)
        {
            return ((IList)_items).Contains(value);
        }

        public bool Contains(Func<T, bool> finder)
        {
            return _items.Any(finder);
        }

        public void Clear()
        {
            _items.Clear();
            OnCollectionChanged();
        }

        /// <summary>
        /// Replaces all contents. A null or empty array leaves the list empty, and one Reset is
        /// raised either way.
        /// </summary>
        public void Clear(T[] items)
        {
            _items.Clear();
            if (items != null && items.Any())
            {
                _items.AddRange(items);
            }
            OnCollectionChanged();
        }

        public void Clear(List<T> items)
        {
            _items.Clear();
            if (items != null && items.Any())
            {
                _items.AddRange(items);
            }
            OnCollectionChanged();
        }

        public int IndexOf(object value)
        {
            return ((IList)_items).IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            ((IList)_items).Insert(index, value);
            OnCollectionChanged();
        }

        /// <summary>
        /// The list must already be sorted by comparer. For example, keys [A, C] and a new B give a
        /// BinarySearch result of -2, whose complement 1 is the insertion point, giving [A, B, C].
        /// If an equal item is already present, the new one is placed before it.
        /// </summary>
        public void SortedInsert(T item, IComparer<T> comparer, bool notify = false)
        {
            var index = _items.BinarySearch(item, comparer);

            if (index < 0)
            {
                index = ~index;
                _items.Insert(index, item);
            }
            else
            {
                var i = index;
                if (i < _items.Count)
                {
                    _items.Insert(i, item);
                }
                else
                {
                    _items.Add(item);
                }
            }
            if (notify)
            {
                OnCollectionChanged();
            }
        }

        public void Remove(object value)
        {
            ((IList)_items).Remove(value);
            OnCollectionChanged();
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
            OnCollectionChanged();
        }

        /// <summary>
        /// Removes only the first match and raises one Reset; nothing is raised when no item
        /// matches.
        /// </summary>
        public void Remove(Func<T, bool> finder)
        {
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                if (finder(item))
                {
                    _items.RemoveAt(i);
                    OnCollectionChanged();
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike Remove(finder), this removes every matching item.
        /// </summary>
        public void RemoveAll(Predicate<T> finder, bool notify = false)
        {
            _items.RemoveAll(finder);
            if (notify)
            {
                OnCollectionChanged();
            }
        }

        public void ForEach(Action<T> action)
        {
            _items.ForEach(action);
        }

        public T[] Filter(Func<T, bool> finder)
        {
            return _items.Where(finder).ToArray();
        }

        /// <summary>
        /// Returns the stored item that the comparer finds equal, or default(T) when there is none;
        /// the list must be sorted by that comparer.
        /// </summary>
        public T BinarySearch(T item, IComparer<T> comparer)
        {
            var result = _items.BinarySearch(item, comparer);

            return result >= 0 ? _items[result] : default(T);
        }

        public object this[int index]
        {
            get
            {
                return ((IList)_items)[index];
            }
            // Setting an item by index raises no notification.
            set
            {
                ((IList)_items)[index] = value;
            }
        }

        public bool IsReadOnly => ((IList)_items).IsReadOnly;

        public bool IsFixedSize => ((IList)_items).IsFixedSize;

        /// <summary>
        /// Raises a Reset on demand, after batched changes or when an item's own state has changed.
        /// </summary>
        public void Notify()
        {
            OnCollectionChanged();
        }
    }
}
