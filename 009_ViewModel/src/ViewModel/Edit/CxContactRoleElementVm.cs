using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.Concrete;
using ViewModel.Detail;

namespace ViewModel.Edit
{
    public class CxContactRoleElementVm : CxFormElementVm
    {
        private CxReferenceElementVm _contact;
        private CxPickElementVm _role;
        private CxBoolElementVm _isPrimary;
        private CxFormElementVm[] _items;
        private bool _showTitle;

        public override void Load(object seed)
        {
            switch (seed)
            {
                case CxOpportunity opp:

                    Opportunity = opp;
                    RoleData = Opportunity.ContactRoles[0];

                    Contact.Load(new AmoReference{ Identifier = RoleData.ContactId, Type = "Contact" });
                    IsPrimary.Load(RoleData.IsPrimary);
                    Role.Load(RoleData.Role);

                    Contact.ValueSink = InternalSink;
                    Role.ValueSink = InternalSink;
                    IsPrimary.ValueSink = InternalSink;

                    break;

                case CxOpportunityRole role:

                    RoleData = role;

                    if (!string.IsNullOrEmpty(RoleData.ContactId))
                        Contact.Load(new AmoReference{ Identifier = RoleData.ContactId, Type = "Contact" });

                    IsPrimary.Load(RoleData.IsPrimary);
                    Role.Load(RoleData.Role);

                    Contact.ValueSink = InternalSink;
                    Role.ValueSink = InternalSink;
                    IsPrimary.ValueSink = InternalSink;

                    break;

                default:

                    break;
            }
        }

        private void OnInternalValueChanged(KeyValuePair<string, object> x)
        {
            switch (x.Key)
            {
                case "ContactId":

                    RoleData.ContactId = (x.Value as AmoReference)?.Identifier;

                    if (string.IsNullOrEmpty(PrimaryContact))
                        break;

                    RoleData.IsPrimary = RoleData.ContactId == PrimaryContact;
                    IsPrimary.Load(RoleData.IsPrimary);

                    break;

                case "Role":

                    RoleData.Role = x.Value?.ToString();

                    break;

                case "IsPrimary":

                    RoleData.IsPrimary = (x.Value as bool?) ?? false;
                    Role.Required = RoleData.IsPrimary;
                    Role.Label = RoleData.IsPrimary ? $"{Role.Info.Layout.Label} ({RequiredText})" : Role.Info.Layout.Label;

                    break;

                default:

                    return;
            }
        }

        public override void Validate()
        {
            foreach (var item in Items)
                item.Validate();

            IsValid = Items.All(x => x.IsValid);
            ErrorMessage = null;
        }

        public CxOpportunityRole RoleData { get; private set; }

        public Subject<KeyValuePair<string, object>> InternalSink { get; }

        public CxOpportunity Opportunity { get; set; }
        
        public bool ShowTitle
        {
            get
            {
                return _showTitle;
            }
            set
            {
                if (value.Equals(_showTitle))
                {
                    return;
                }
                _showTitle = value;
                OnPropertyChanged(nameof(ShowTitle));
            }
        }

        public string PrimaryContact { get; }

        public CxReferenceElementVm Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                if (Equals(value, _contact))
                {
                    return;
                }
                _contact = value;
                OnPropertyChanged(nameof(Contact));
            }
        }

        public CxPickElementVm Role
        {
            get
            {
                return _role;
            }
            set
            {
                if (Equals(value, _role))
                {
                    return;
                }
                _role = value;
                OnPropertyChanged(nameof(Role));
            }
        }

        public CxBoolElementVm IsPrimary
        {
            get
            {
                return _isPrimary;
            }
            set
            {
                if (Equals(value, _isPrimary))
                {
                    return;
                }
                _isPrimary = value;
                OnPropertyChanged(nameof(IsPrimary));
            }
        }

        public CxFormElementVm[] Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (Equals(value, _items))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }
    }
}
