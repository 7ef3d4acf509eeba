/*
 * Asynchronous notification source: initialise, list real or test items, mark one read, count
 * unread.
 */
using System.Threading.Tasks;

namespace Shared.Notification
{
    public interface INotificationProvider
    {

        Task Init();

        Task<NotificationItem[]> List();

        Task<NotificationItem[]> ListTestData();

        Task<bool> MarkRead(string itemId);

        Task<int> GetUnreadItemCount();
    }
}
