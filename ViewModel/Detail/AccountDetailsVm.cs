/*
 * Builds the detail header for an account: InitHeaders fills a plain AbstractContactHeader with
 * the localized "StrAccount" title, name, initials, favorite flag and photo URL.
 */
using Shared;
using Shared.Salesflow;
using ViewModel.Models.Contact;

namespace ViewModel.Detail
{
    public class AccountDetailsVm : AbstractContactDetailsVm
    {
        public AccountDetailsVm(IContactModel iContact, IViewModelStack viewModelStack, SalesflowContext previousContext, IServiceInteractions serviceInteractions)
            : base(iContact, viewModelStack, previousContext, serviceInteractions)
        {
        }

        protected override void InitHeaders()
        {
            // A model that is not an Account leaves Header as it was. A missing resource key makes
            // Title null through the null-conditional ToString.
            if (iContact is not Account account)
            {
                return;
            }
            Header = new AbstractContactHeader()
            {
                Title = System.Windows.Application.Current.Resources["StrAccount"]?.ToString(),
                NameInitials = account.NameInitials,
                Name = account.Name,
                IsFavorite = account.IsFavorite,
                PhotoUrl = account.PhotoUrl
            };
        }
    }
}
