/*
 * List-view row for a user record: name and company text come from the wrapped user, NameInitial
 * builds a short monogram, and IsSelected raises a change notification only when its value
 * actually changes.
 */
using System;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;

namespace ViewModel.Models.User
{
    public class SalesforceUserModel : VmBase, IListViewItem
    {
        private readonly SalesforceUser _baseUser;
        private bool _isSelected;

        public SalesforceUserModel(SalesforceUser baseUser)
        {
            _baseUser = baseUser;
        }

        /// <summary>
        /// Search text and the shown name are both the display name.
        /// </summary>
        public string SearchBasedOn => ((AbstractModelObject)_baseUser).GetDisplayName();
        public string Name => ((AbstractModelObject)_baseUser).GetDisplayName();
        public string CompanyName => _baseUser.GetCompanyName();
        public string NameInitial
        {
            get
            {
                string firstName = _baseUser.GetFirstName();
                string lastName = _baseUser.GetLastName();

                // Takes the first letter of each name; when the first name is blank, up to two
                // letters of the last name are used instead. E.g. "Ann"/"Lee" gives "AL", ""/"Lee"
                // gives "Le", and two blank names give an empty string.
                string intialFN = string.IsNullOrWhiteSpace(firstName) ? string.Empty : firstName.Substring(0, 1);
                string initialLN = string.IsNullOrWhiteSpace(lastName)
                    ? string.Empty
                    : lastName.Substring(0, Math.Min(lastName.Length, intialFN.Length == 1 ? 1 : 2));
                
                return intialFN + initialLN;
            }                

        }

        public ReferenceObject AsReferenceObject() => ((AbstractModelObject)_baseUser).AsReferenceObject();

        public bool IsSelected 
        { 
            get => _isSelected;  
            set 
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }   
        }
    }
}
