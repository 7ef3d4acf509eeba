/*
 * Turns the delete control of a contact role editor into a two-step confirmation. CmdDelete raises
 * ShowConfirmation. CmdCancelDelete lowers it. CmdConfirmDelete lowers it and then calls the
 * delete callback given at construction. ShowConfirmation is the only state the three commands
 * share. Its setter raises a property change only when the value differs, so a bound view shows or
 * hides the prompt without redundant updates.
 */
using System;
using System.Windows.Input;
using Shared.Metadata;

namespace ViewModel.Edit
{
    public class CxContactRoleDeleteElementVm : CxFormElementVm
    {
        private bool _showConfirmation;
        private ICommand _cmdConfirmDelete;
        private ICommand _cmdCancelDelete;
        private ICommand _cmdDelete;

        /// <summary>
        /// Creates the delete button of a contact role editor: it asks for confirmation, then runs <paramref name="onDelete"/>.
        /// </summary>
        public CxContactRoleDeleteElementVm(Action onDelete)
            : base(new CxFormElementInfo
            {
                Id = "DeleteContactRole",
                Field = new FieldInfo { Name = "DeleteContactRole", DataType = "delete", Nillable = true },
                Layout = new LayoutElement()
            })
        {
            // Clicking delete only shows the prompt; nothing is removed until the confirm command
            // runs.
            CmdDelete = new RelayCommand(x => ShowConfirmation = true);
            CmdCancelDelete = new RelayCommand(x => ShowConfirmation = false);
            CmdConfirmDelete = new RelayCommand(x =>
            {
                // The prompt is hidden before the callback runs, so it is already closed if the
                // callback removes this element; with a null callback, confirming just closes the
                // prompt.
                ShowConfirmation = false;
                onDelete?.Invoke();
            });
        }

        /// <summary>
        /// The seed is ignored: this element holds no value to load.
        /// </summary>
        public override void Load(object seed)
        {
        }

        public bool ShowConfirmation
        {
            get
            {
                return _showConfirmation;
            }
            set
            {
                // Setting the current value again returns early and raises no change.
                if (value.Equals(_showConfirmation))
                {
                    return;
                }
                _showConfirmation = value;
                OnPropertyChanged(nameof(ShowConfirmation));
            }
        }

        public ICommand CmdConfirmDelete
        {
            get
            {
                return _cmdConfirmDelete;
            }
            set
            {
                if (Equals(value, _cmdConfirmDelete))
                {
                    return;
                }
                _cmdConfirmDelete = value;
                OnPropertyChanged(nameof(CmdConfirmDelete));
            }
        }

        public ICommand CmdCancelDelete
        {
            get
            {
                return _cmdCancelDelete;
            }
            set
            {
                if (Equals(value, _cmdCancelDelete))
                {
                    return;
                }
                _cmdCancelDelete = value;
                OnPropertyChanged(nameof(CmdCancelDelete));
            }
        }

        public ICommand CmdDelete
        {
            get
            {
                return _cmdDelete;
            }
            set
            {
                if (Equals(value, _cmdDelete))
                {
                    return;
                }
                _cmdDelete = value;
                OnPropertyChanged(nameof(CmdDelete));
            }
        }
    }
}
