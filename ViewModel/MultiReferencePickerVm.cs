/*
 * Extends the single-choice reference picker so several references can be toggled on and off
 * before the result is handed back. Clicking a list item flips its IsSelected flag and adds or
 * removes the matching ReferenceObject in the inherited CurrentlySelected list. Newly created
 * items go straight in as selected. Confirm and cancel both call Unlink first, then invoke
 * NotifyCloseMultipleItems, with the selection or with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Shared;
using Shared.Models;
using Shared.Salesflow;
using ViewModel.Models.Interface;

namespace ViewModel
{
    internal class MultiReferencePickerVm: ReferencePickerVm
    {
        private ICommand _confirmCmd;
        public MultiReferencePickerVm(string division, IServiceInteractions serviceInteractions, IViewModelStack viewModelStack, 
            SalesflowContext previousContext, IEnumerable<string> referenceableTypes, 
            string fieldName, List<ReferenceObject> currentlySelected = null) : base(division, serviceInteractions, viewModelStack, previousContext, referenceableTypes, fieldName, currentlySelected)
        {
            CanSelectMultipleItems = true;
            ConfirmCmd = new RelayCommand(Confirm, null);
            // Cancel reports null, while Confirm reports the list even when it is empty.
            CmdCancel = new RelayCommand(o =>
            {
                Unlink();
                NotifyCloseMultipleItems?.Invoke(null);
            });
        }

        public ICommand ConfirmCmd
        {
            get => _confirmCmd;
            set
            {
                if (Equals(value, _confirmCmd)) return;
                _confirmCmd = value;
                OnPropertyChanged(nameof(ConfirmCmd));
            }
        }

        public Action<List<ReferenceObject>> NotifyCloseMultipleItems { get; set; }

        /// <summary>
        /// An unselected item becomes selected and its reference is appended; a selected item is
        /// deselected and its reference removed. When the item converts to null, only the flag
        /// flips and the list is left untouched.
        /// </summary>
        protected override void ItemSelected(Object item)
        {
            IListViewItem concreteItem = (IListViewItem)item;
            ReferenceObject selectedItem = ConvertToReferenceObject(concreteItem);
            if (!concreteItem.IsSelected)
            {
                concreteItem.IsSelected = true;
                
                if (selectedItem != null)
                {
                    CurrentlySelected.Add(selectedItem);
                }
            }
            else
            {
                concreteItem.IsSelected = false;
                if (selectedItem == null)
                {
                    return;
                }
                
                // The match is on type and identifier rather than object identity, so an entry is
                // found even if conversion yields a different instance; finding none means the
                // flag and the list have drifted apart, which throws.
                var toRemove = CurrentlySelected.FirstOrDefault(x => x.GetReferenceObjectType() == selectedItem.GetReferenceObjectType() && x.GetIdentifier() == selectedItem.GetIdentifier());
                if (toRemove == null)
                {
                    throw new InvalidOperationException("Couldn't find selected item in list");
                }
                
                CurrentlySelected.Remove(toRemove);
            }
        }

        private void Confirm(object param)
        {
            Unlink();
            NotifyCloseMultipleItems?.Invoke(CurrentlySelected);
        }

        protected override void NewItemCreated(IFieldValueProvider newItem)
        {
            // The new item is converted with an empty selection list, then flagged as selected and
            // added both to the visible items and to CurrentlySelected, so flag and list stay in
            // step.
            IListViewItem listViewItem = ModelHandler.ConvertToListViewItemModel(newItem, new List<ReferenceObject>());
            listViewItem.IsSelected = true;
            AllListViewItems.Add(listViewItem);
            ReferenceObject referenceObject = ReferencePickerVm.ConvertNewItemToReferenceObject(newItem);
            CurrentlySelected.Add(referenceObject);
        }
    }
}
