/*
 * Lists sync handling kinds; Ignored is 0, so an unassigned value reads as Ignored.
 */
namespace Shared.Data
{
    public enum SyncRemoteType
    {
        Ignored = 0,
        MarkNeedsSync = 1,
        ReceiveFullData = 2,
        ReceivePartialData = 3,
        SendData = 4,
        SendPartialData = 5
    }
}
