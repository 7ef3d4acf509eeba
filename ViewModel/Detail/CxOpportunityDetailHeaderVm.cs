/*
 * Holds the text shown in an opportunity's detail header: name, account, amount, closing info and
 * owner. Each property raises a change notification only when its value actually changes, so
 * bindings refresh just once for each real update. CxOpportunityDetailVm.CreateHeader fills Name,
 * Amount and ClosingInfo when it builds the header. It sets AccountName and OwnerName later on the
 * UI dispatcher, after their references are resolved, and the notifications push those late values
 * to the view.
 */
using Shared;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Salesflow;
using ViewModel.Edit;
using ViewModel.Lists.ListItems;
using Application = System.Windows.Application;
using Newtonsoft.Json.Linq;

namespace ViewModel.Detail
{
    public class CxOpportunityDetailHeaderVm : VmBase
    {
        private string _name;

        private string _accountName;

        private string _closingInfo;

        private string _amount;

        private string _ownerName;
        public string Name
        {
            get => _name;

            set
            {
                // Assigning the same string again returns early, so no PropertyChanged event is
                // raised.
                if (value == _name)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Starts out null. It is filled asynchronously once the account reference resolves.
        /// </summary>
        public string AccountName
        {
            get => _accountName;

            set
            {
                if (value == _accountName)
                {
                    return;
                }

                _accountName = value;
                OnPropertyChanged(nameof(AccountName));
            }
        }

        public string Amount
        {
            get => _amount;

            set
            {
                if (value == _amount)
                {
                    return;
                }

                _amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }
        public string ClosingInfo
        {
            get => _closingInfo;

            set
            {
                if (value == _closingInfo)
                {
                    return;
                }

                _closingInfo = value;
                OnPropertyChanged(nameof(ClosingInfo));
            }
        }

        /// <summary>
        /// Starts out null. It is filled after the owner reference resolves, with the localized
        /// owner suffix already appended.
        /// </summary>
        public string OwnerName
        {
            get => _ownerName;

            set
            {
                if (value == _ownerName)
                {
                    return;
                }

                _ownerName = value;
                OnPropertyChanged(nameof(OwnerName));
            }
        }
    }
}
