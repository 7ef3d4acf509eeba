/*
 * Backs a pick-list pane for one field. SelectedText starts as the given text, and clicking a
 * PickListItem replaces it with that item's Value. Confirm closes and keeps the current selection,
 * while Cancel restores the starting text before closing. The owner learns the outcome through
 * NotifyClose: true on confirm, false on cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ViewModel.Models.MetaData;

namespace ViewModel
{
    public class CbPaneVm : VmBase
    {
        /// <summary>
        /// Starting text kept so Cancel can undo any clicks.
        /// </summary>
        private readonly string _originalText;

        private string _selectedText;
        public string SelectedText
        {
            get => _selectedText;

            set
            {
                // Notifies only on a real change, compared ordinally, so repeated clicks on the
                // same item raise nothing.
                if (!string.Equals(_selectedText, value))
                {
                    _selectedText = value;
                    OnPropertyChanged(nameof(SelectedText));
                }
            }
        }

        public string FieldName { get; }
        public IEnumerable<PickListItem> PickListItems { get; }

        private ICommand _cmdConfirm;
        public ICommand CmdConfirm
        {
            get { return _cmdConfirm; }
            set
            {
                if (Equals(value, _cmdConfirm)) return;
                _cmdConfirm = value;
                OnPropertyChanged("CmdConfirm");
            }
        }

        private ICommand _cmdCancel;
        public ICommand CmdCancel
        {
            get { return _cmdCancel; }
            set
            {
                if (Equals(value, _cmdCancel)) return;
                _cmdCancel = value;
                OnPropertyChanged("CmdCancel");
            }
        }

        private ICommand _cmdItemClicked;
        public ICommand CmdItemClicked
        {
            get { return _cmdItemClicked; }
            set
            {
                if (Equals(value, _cmdItemClicked)) return;
                _cmdItemClicked = value;
                OnPropertyChanged("CmdItemClicked");
            }
        }

        /// <summary>
        /// Set by the owner. When it is null, the close calls from confirm and cancel are skipped.
        /// </summary>
        public Action<bool> NotifyClose;

        /// <summary>
        /// Leaves every property unset and creates no commands.
        /// </summary>
        protected CbPaneVm(){}

        public CbPaneVm(string fieldName, IEnumerable<PickListItem> pickListItems, string text)
        {
            FieldName = fieldName;
            _originalText = text;
            SelectedText = text;
            PickListItems = pickListItems;

            CmdConfirm = new RelayCommand(OnConfirm);
            CmdCancel = new RelayCommand(OnCancel);
            CmdItemClicked = new RelayCommand(OnItemClicked);
        }

        private void OnItemClicked(object param)
        {
            // Parameters that are not a PickListItem are ignored.
            if (param is PickListItem item)
            {
                SelectedText = item.Value;
            }
        }

        private void OnConfirm(object param)
        {
            NotifyClose?.Invoke(true);
        }
        private void OnCancel(object param)
        {
            SelectedText = _originalText;
            NotifyClose?.Invoke(false);
        }
    }
}
