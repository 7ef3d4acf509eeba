/*
 * Base for fields made of a variable list of child elements. Children report changes into
 * InternalSink, and each report causes the whole list, built by AggregateValues, to be sent on
 * ValueSink under the group's Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace ViewModel.Edit
{
    public abstract class CxGroupElementVm<T> : CxFormElementVm
    {
        private ObservableCollection<T> _items;
        private CxGroupItemType _newItem;

        private ICommand _cmdAdd;

        protected CxGroupElementVm(CxFormElementInfo info) : base(info)
        {
            InternalSink = new Subject<KeyValuePair<string, object>>();
            // The child's own key and value are ignored; every child change re-sends the full
            // aggregate.
            InternalSink.Subscribe(x =>
            {
                if (ValueSink != null && !ValueSink.IsDisposed)
                    ValueSink.OnNext(new KeyValuePair<string, object>(Id, AggregateValues()));
            });
        }

        public Subject<KeyValuePair<string, object>> InternalSink { get; set; }

        public ObservableCollection<T> Items
        {
            get => _items;
            set
            {
                if (Equals(value, _items))
                    return;
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Acts as a trigger for a selector: a non-null type adds an item, then the property resets
        /// to null and notifies, so the selection clears.
        /// </summary>
        public CxGroupItemType NewItem
        {
            get => _newItem;
            set
            {
                if (value != null)
                    AddItem(value);
                _newItem = null;
                OnPropertyChanged(nameof(NewItem));
            }
        }

        protected abstract void AddItem(CxGroupItemType value);

        /// <summary>
        /// Null unless a subclass overrides it.
        /// </summary>
        public virtual CxGroupItemType[] KnownTypes { get; }

        protected abstract object AggregateValues();
        
        public ICommand CmdAdd
        {
            get => _cmdAdd;
            set
            {
                if (Equals(value, _cmdAdd))
                    return;
                _cmdAdd = value;
                OnPropertyChanged(nameof(CmdAdd));
            }
        }
    }
}
