/*
 * A row for a contact's role on an opportunity. The constructor builds the subtitle from the role
 * name plus a localized primary marker. It also builds a Contact reference from the role's
 * ContactId. Refresh loads that contact through the loader to fill the display name and initials.
 * Select passes the contact reference out; edit passes the row itself.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Shared;
using Shared.Models.Abstract;
using Shared.Models.Concrete;

namespace ViewModel.Lists.ListItems
{
    public class CxContactRoleVm: CxListItemVm
    {
        private string _initials;

        protected override async Task Refresh()
        {
            // If the loader returns anything that is not a CxContact, the title and initials stay
            // unset.
            if (await Loader(ContactReference) is CxContact contact)
            {
                var first = contact.GetValue("FirstName", "string")?.ToString();
                var last = contact.GetValue("LastName", "string")?.ToString();

                Title.Left = contact.Display;

                Initials = CxContactListItemVm.GetInitials(first, last);
            }
        }

        public CxContactRoleVm(CxOpportunityRole role, Func<string, Shared.Metadata.MetadataObject> metadataProvider, Func<AmoReference, Task<CruxObject>> loader, Action<AmoReference> onSelected, Action<CxContactRoleVm> onEdit) : base(role.Id, metadataProvider, loader)
        {
            Role = role;
            var primary = role.IsPrimary ? Application.Current.Resources["Oppty_Primary"]?.ToString() : null;
            // For a non-primary role, the marker is null and the text ends in a space, which
            // TrimEnd removes. For example, "Buyer" rather than "Buyer ".
            SubTitle.Left = $"{role.Role} {primary}".TrimEnd();

            ContactReference = new AmoReference()
            {
                Identifier = Role.ContactId,
                Type = "Contact",
            };

            CmdSelect = new RelayCommand(x =>
            {
                onSelected?.Invoke(ContactReference);
            });

            // onEdit receives this row, so the caller can reach the role through Role.
            CmdEdit = new RelayCommand(x => onEdit(this));
        }

        public AmoReference ContactReference { get; set; }

        public CxOpportunityRole Role { get; }

        private ICommand _cmdEdit;
        public ICommand CmdEdit
        {
            get => _cmdEdit;
            set
            {
                if (Equals(value, _cmdEdit)) return;
                _cmdEdit = value;
                OnPropertyChanged();
            }
        }


        public string Initials
        {
            get => _initials;
            set
            {
                if (value == _initials) return;
                _initials = value;
                OnPropertyChanged();
            }
        }
    }
}
