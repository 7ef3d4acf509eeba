/*
 * Wraps a caller-supplied observable collection of contact roles and exposes that same instance
 * through a getter-only Roles property.
 */
using System.Collections.ObjectModel;

namespace ViewModel
{
    public class OpportunityRolesVm
    {
        private ObservableCollection<OpportunityDetailVm.ContactRoleVm> _roles;

        public ObservableCollection<OpportunityDetailVm.ContactRoleVm> Roles => _roles;

        public OpportunityRolesVm(ObservableCollection<OpportunityDetailVm.ContactRoleVm> roles)
        {
            _roles = roles;
        }
    }
}
