/*
 * Holds the bindable state of one navigation entry: a name, a command, an icon and a brush. Every
 * setter except the one for Id skips unchanged values and otherwise raises a property-changed
 * notification under its own name; Id is a plain auto-property and raises none.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace ViewModel
{
    public class NavigationItemVm : VmBase
    {
       
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == _name) return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        
        public string Id { get; set; }

        private ICommand _cmdAction;
        public ICommand CmdAction
        {
            get { return _cmdAction; }
            set
            {
                if (Equals(value, _cmdAction)) return;
                _cmdAction = value;
                OnPropertyChanged("CmdAction");
            }
        }

        /// <summary>
        /// Typed as object so any icon value can be bound; the change check uses Equals on that
        /// object.
        /// </summary>
        private object _icon; 
        public object Icon
        {
            get { return _icon; }
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                OnPropertyChanged("Icon");
            }
        }

        private SolidColorBrush _color;
        public SolidColorBrush Color
        {
            get { return _color; }
            set
            {
                if (Equals(value, _color)) return;
                _color = value;
                OnPropertyChanged("Color");
            }
        }
    }
}
