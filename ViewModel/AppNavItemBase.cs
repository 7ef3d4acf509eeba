using System;
using System.Windows.Input;

namespace ViewModel
{
    /// <summary>
    /// An entry of the navigation bar: its name, icon and selection state.
    /// </summary>
    public abstract class AppNavItemBase : VmBase
    {
        private string _name;
        private object _icon;
        private bool _selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppNavItemBase"/> class.
        /// </summary>
        protected AppNavItemBase()
        {
            // The command passes the entry itself, so one handler can serve every entry. Nothing
            // happens while OnSelected is unset.
            CmdSelect = new RelayCommand(_ => OnSelected?.Invoke(this));
        }

        /// <summary>
        /// Gets or sets the label shown under the icon.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // Setting an equal value raises no change notification. The same holds for Icon
                // and Selected.
                if (value == _name) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the icon (a resource or an image).
        /// </summary>
        public object Icon
        {
            get => _icon;
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entry is the selected one.
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                // AppNavVm keeps at most one entry with Selected set.
                if (value == _selected) return;
                _selected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets what runs when the user picks the entry.
        /// </summary>
        public Action<AppNavItemBase> OnSelected { get; set; }

        /// <summary>
        /// Gets the command the navigation bar binds to pick the entry.
        /// </summary>
        public ICommand CmdSelect { get; }
    }
}
