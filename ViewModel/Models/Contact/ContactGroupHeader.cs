/*
 * Non-contact list row that marks the start of a letter group, identified by its group name.
 */
namespace ViewModel.Models.Contact
{
    public class ContactGroupHeader : VmBase, IListViewItem
    {
        public ContactGroupHeader(string groupName)
        {
            GroupName = groupName;
        }

        public bool IsSelected { get; set; }
        public string SearchBasedOn { get; }
        public string GroupName { get; }
    }
}
