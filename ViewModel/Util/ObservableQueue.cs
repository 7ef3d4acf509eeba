/*
 * A bounded, ordered list that raises its own collection-change events for UI binding around a
 * private ObservableCollection. Adding an item that is already present moves it to the requested
 * end instead of duplicating it. Adding a new item to a full queue first evicts from the opposite
 * end, so a Remove event comes before the Add event. Every other mutation raises exactly one
 * event, and Clear raises a Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace ViewModel.Util
{
    public class ObservableQueue<T> : INotifyCollectionChanged, IEnumerable<T>
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        
        readonly ObservableCollection<T> _collection = new ObservableCollection<T>();

        private readonly int _size;

        public ObservableQueue(int size)
        {
            _size = size;
        }

        public void AddToTop(T item)
        {
            // Uses the element type's default equality, so an equal item already present is moved
            // instead of added again.
            if (Contains(item))
            {
                MoveTo(item, 0);
                return;
            }

            // For example, with size 3 holding [a, b, c], AddToTop(d) removes c at index 2 and
            // then inserts d, leaving [d, a, b].
            if (_collection.Count == _size)
            {
                RemoveAt(_collection.Count - 1);
            }
            
            _collection.Insert(0, item); 
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Add, item, 0));
        }
        
        public void AddToBottom(T item)
        {
            if (Contains(item))
            {
                MoveTo(item, _collection.Count - 1);
                return;
            }
            
            if (_collection.Count == _size)
            {
                RemoveAt(0);
            }

            _collection.Add(item); 
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Add, item, _collection.Count - 1));
        }

        public bool Contains(T item)
        {
            return _collection.Contains(item);
        }

        private void MoveTo(T item, int newIndex)
        {
            var oldIndex = _collection.IndexOf(item);
            _collection.Move(oldIndex, newIndex); 
            // The Move event carries both the new and the old index, so bound views can relocate
            // the item.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }
        
        private void RemoveAt(int removeAt)
        {
            
            // The item is read before removal so that the Remove event can report it.
            var item = _collection[removeAt];
            _collection.RemoveAt(removeAt); 
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Remove, item, removeAt));
        }

        public void Clear()
        {
            _collection.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
