/*
 * Tests the navigation bar entries. Running an entry's select command hands the entry to its
 * OnSelected callback. Each entry kind carries its own navigation target, and a custom list entry
 * also keeps the object type it was built with. The notification entry reads its unread count from
 * the provider exposed by the service double. It recomputes its dot only when certain events are
 * raised, so changing the store alone does nothing until an event arrives.
 */
using System.Threading.Tasks;
using global::ViewModel;
using SelreRia.Tests.Shared;
using Shared;
using Shared.Notification;
using Xunit;

namespace SelreRia.Tests.ViewModel
{
    public class NavigationItemsTests
    {
        [Fact]
        public void PickingAnEntryHandsItToTheNavigationBar()
        {
            AppNavItemBase picked = null;
            var item = new AppNavItemVm(AppNavigateEventData.NavigationTarget.Calendar) { OnSelected = x => picked = x };

            // The command takes no parameter here; the assertion below shows it passes the entry
            // itself to OnSelected.
            item.CmdSelect.Execute(null);

            Assert.Same(item, picked);
            Assert.Equal(AppNavigateEventData.NavigationTarget.Calendar, item.Target);
        }

        [Fact]
        public void CustomListEntryLeadsToTheCustomListOfItsType()
        {
            var item = new AppCustomListNavItem("Project__c");

            Assert.Equal("Project__c", item.ObjectType);
            Assert.Equal(AppNavigateEventData.NavigationTarget.CustomList, item.Target);
        }

        [Fact]
        public void NotificationDotFollowsTheUnreadItems()
        {
            var store = new NotificationStore { Unread = 2 };
            var services = new ServiceInteractionsDouble { NotificationProvider = store };
            var item = new AppNotificationNavItem(services);

            Assert.Equal(AppNavigateEventData.NavigationTarget.Notifications, item.Target);
            Assert.True(item.ShowDot);

            // Setting the count to zero has no effect by itself; the dot turns off only after this
            // event, even though the event lists no modified items.
            store.Unread = 0;
            services.NotifyEvent(new NotificationModifiedEvent(new NotificationModifiedEvent.ModifiedItem[0]));
            Assert.False(item.ShowDot);

            // The count goes back above zero, but the test expects the dot to stay off after a
            // sync event of type Cudl, so this event does not trigger a recount.
            store.Unread = 1;
            services.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.Cudl));
            Assert.False(item.ShowDot);
        }

        /// <summary>
        /// A notification store with a set number of unread items.
        /// </summary>
        private sealed class NotificationStore : INotificationProvider
        {
            /// <summary>
            /// GetUnreadItemCount returns this value, so the tests change it between events to
            /// steer the dot.
            /// </summary>
            public int Unread { get; set; }

            /// <summary>
            /// Every other member completes at once with an empty or successful result, leaving the
            /// unread count as the only input that matters.
            /// </summary>
            public Task Init() => Task.CompletedTask;
            public Task<NotificationItem[]> List() => Task.FromResult(new NotificationItem[0]);
            public Task<NotificationItem[]> ListTestData() => Task.FromResult(new NotificationItem[0]);
            public Task<bool> MarkRead(string itemId) => Task.FromResult(true);
            public Task<int> GetUnreadItemCount() => Task.FromResult(Unread);
        }
    }
}
