/*
 * The counterpart of the master interface: an original item returns its master.
 */
namespace Shared.Models.ActivityItem
{
    public interface IVelririxOriginalActivityItem
    {
        IVelririxMasterActivityItem GetMasterItem();
    }
}
