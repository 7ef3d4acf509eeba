/*
 * An empty view model type deriving from VmBase, with no members.
 */
namespace ViewModel
{
    public class RelatedItem : VmBase
    {
        public RelatedItem()
        {
        }
    }
}
