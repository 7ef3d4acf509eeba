/*
 * Row view models for detail screens. DetailItem holds a label, value and section, and raises
 * change notification only on real changes. Subclasses add a select command or an icon.
 * BoolDetailItem turns a nullable flag into text. ReferenceDetailItem shows a referenced object's
 * display text once Amo is set. Communication items pass their value to a callback when selected,
 * and ContactCommunicationVm groups them in a single row.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Shared.Constants;
using Shared.Models.Abstract;

namespace ViewModel.Detail
{
    /// <summary>
    /// Base row; each setter compares strings by value and notifies only when the text actually
    /// changes.
    /// </summary>
    public class DetailItem : VmBase
    {
        private string _label;
        private string _value;
        private string _section;

        public DetailItem(string label, string value, string section)
        {
            _label = label;
            _value = value;
            _section = section;
        }

        public string Label
        {
            get => _label;
            set
            {
                if (value == _label) return;
                _label = value;
                OnPropertyChanged();
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                if (value == _value) return;
                _value = value;
                OnPropertyChanged();
            }
        }

        public string Section
        {
            get => _section;
            set
            {
                if (value == _section) return;
                _section = value;
                OnPropertyChanged();
            }
        }
    }

    public class BoolDetailItem : DetailItem
    {
        public BoolDetailItem(string label, bool? value, string section) : base(label, GetLabel(value), section)
        {
        }

        private static string GetLabel(bool? b)
        {
            // true gives "On", false gives "Off", and null stays null rather than becoming either
            // label.
            return b == null ? null : (b == true ? "On" : "Off");
        }
    }


    public class ActionDetailItem<T> : DetailItem
    {
        private ICommand _onSelect;

        public ICommand OnSelect
        {
            get => _onSelect;
            set
            {
                // Compared with Equals, so assigning the same command instance raises no
                // notification.
                if (Equals(value, _onSelect)) return;
                _onSelect = value;
                OnPropertyChanged();
            }
        }

        public ActionDetailItem(string label, string value, string section) : base(label, value, section)
        {
        }
    }

    /// <summary>
    /// This detail item represents a reference field to another object eg Contact, Opportunity,
    /// </summary>
    public class ReferenceDetailItem : ActionDetailItem<CruxObject>
    {
        private CruxObject _amo;
        private object _icon;

        /// <summary>
        /// Setting Amo also replaces Value with the object's display text, or null when Amo is
        /// null.
        /// </summary>
        public CruxObject Amo
        {
            get => _amo;
            set
            {
                if (Equals(value, _amo)) return;
                _amo = value;
                OnPropertyChanged();
                Value = _amo?.Display;
            }
        }

        public AmoReference Reference { get; }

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

        public ReferenceDetailItem(string label, AmoReference reference, string section, Action<CruxObject> onSelect) :
            base(label, "...", section)
        {
            Reference = reference;
            // Amo is read when the command runs, not here, so selecting before Amo is set passes
            // null to onSelect.
            OnSelect = new RelayCommand(x => { onSelect(Amo); });
            SetIcon();
        }

        /// <summary>
        /// Chooses an icon from application resources by reference type. Contact and the user type
        /// share IconUserRef, and any other type leaves Icon null.
        /// </summary>
        private void SetIcon()
        {
            if (Reference == null) return;

            switch (Reference.Type)
            {
                case "Account":
                    Icon = Application.Current.Resources["IconAccountRef"];
                    break;
                case "Contact":
                    Icon = Application.Current.Resources["IconUserRef"];
                    break;
                case "Lead":
                    Icon = Application.Current.Resources["IconLeadRef"];
                    break;
                case "Opportunity":
                    Icon = Application.Current.Resources["IconMoney"];
                    break;
                default:
                    if (Reference.Type == SharedConstants.META_USER)
                    {
                        Icon = Application.Current.Resources["IconUserRef"];
                    }

                    break;
            }
        }
    }

    public class ContactCommunicationVm : DetailItem
    {
        private ContactCommunicationItem[] _items;

        /// <summary>
        /// Label and value are placeholder dashes; the row's content is in Items.
        /// </summary>
        public ContactCommunicationVm(string section) : base("-", "-", section)
        {
        }

        public ContactCommunicationItem[] Items
        {
            get => _items;
            set
            {
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged();
            }
        }
    }

    public class ContactCommunicationItem : ActionDetailItem<string>
    {
        private object _icon;

        public ContactCommunicationItem(string label, string value, string section, Action<string> onAction) : base(
            label, value, section)
        {
            // The callback gets the value captured at construction, so later changes to Value do
            // not change what is passed.
            OnSelect = new RelayCommand(x => { onAction(value); });
        }

        public object Icon
        {
            get => _icon;
            set
            {
                // The == on object compares references here.
                if (value == _icon) return;
                _icon = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The phone, email and address items differ from their base only in type and parameter name.
    /// </summary>
    public class ContactPhoneItem : ContactCommunicationItem
    {
        public ContactPhoneItem(string label, string value, string section, Action<string> onCall) : base(label, value,
            section, onCall)
        {
        }
    }

    public class ContactEmailItem : ContactCommunicationItem
    {
        public ContactEmailItem(string label, string value, string section, Action<string> onEmail) : base(label, value,
            section, onEmail)
        {
        }
    }

    public class ContactAddressItem : ContactCommunicationItem
    {
        public ContactAddressItem(string label, string value, string section, Action<string> onAddress) : base(label,
            value, section, onAddress)
        {
        }
    }
}
