/*
 * Shows a user as a list row. The title is "First Last", the initials come from
 * CxContactListItemVm.GetInitials, and each refresh sets the left subtitle to CompanyName.
 */
using System;
using Shared;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models.Concrete;
using Shared.Models.Abstract;
using System.Threading.Tasks;
using Shared.Models;

namespace ViewModel.Lists.ListItems
{
    public class CxUserListItemVm : CxListItemVm<CxUser>
    {
        public string Initials { get; }

        public CxUserListItemVm(CxUser amo, Func<string, MetadataObject> metadataProvider, Func<AmoReference, Task<CruxObject>> loader,
            Action<AmoReference> onSelected, bool isAutoSelect = false) : base(amo, metadataProvider, loader, onSelected,
            isAutoSelect)
        {
            // Missing names resolve to null. They concatenate as empty and the result is trimmed,
            // so a user with only a last name gets just that name as the title.
            string firstName = ResolveValue(Amo, SharedConstants.FIELD_USER_FIRST_NAME, "string");
            string lastName  = ResolveValue(Amo, SharedConstants.FIELD_USER_LAST_NAME, "string");
            Title.Left       = (firstName + " " + lastName).Trim();
            Initials         = CxContactListItemVm.GetInitials(firstName, lastName);
        }

        protected override async Task Refresh()
        {
            SubTitle.Left = ResolveValue(Amo, "CompanyName", "string");
        }
    }
}
