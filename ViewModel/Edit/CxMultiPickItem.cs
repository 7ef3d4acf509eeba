/*
 * Wraps a picklist entry with a selection flag that notifies bindings and then calls the owner's
 * OnSelect callback. This is how the multi-select field rebuilds its value whenever an item is
 * ticked or unticked.
 */
using Shared.Metadata;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ViewModel.Properties;

namespace ViewModel.Edit
{
    public class CxMultiPickItem : PicklistItem, INotifyPropertyChanged
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // Runs only on an actual change and after the notice. When no callback is set,
                // only the notice is raised.
                OnSelect?.Invoke(this);
            }
        }

        public Action<CxMultiPickItem> OnSelect { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
