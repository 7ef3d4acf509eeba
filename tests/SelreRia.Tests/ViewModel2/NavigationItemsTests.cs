using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using global::ViewModel;
using Shared;
using Shared.Data.Repository;
using Shared.Notification;
using Shared.Salesflow;
using Xunit;

namespace SelreRia.Tests.ViewModel2
{
    public class NavigationItemsTests
    {
        [Fact]
        public void PickingAnEntryHandsItToTheNavigationBar()
        {
            AppNavItemBase picked = null;
            var item = new AppNavItemVm(AppNavigateEventData.NavigationTarget.Calendar) { OnSelected = x => picked = x };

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
            var services = new Services { Unread = 2 };
            var item = new AppNotificationNavItem(services);

            Assert.Equal(AppNavigateEventData.NavigationTarget.Notifications, item.Target);
            Assert.True(item.ShowDot);

            services.Unread = 0;
            services.NotifyEvent(new NotificationModifiedEvent(new NotificationModifiedEvent.ModifiedItem[0]));
            Assert.False(item.ShowDot);

            services.Unread = 1;
            services.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.Cudl));
            Assert.False(item.ShowDot);
        }

        /// <summary>
        /// An event sink and a notification store with a set number of unread items.
        /// </summary>
        private sealed class Services : IServiceInteractions, IAppEvents, INotificationProvider
        {
            private readonly Subject<AppEventData> _events = new Subject<AppEventData>();

            public int Unread { get; set; }

            public IAppEvents AppEvents => this;
            public INotificationProvider NotificationProvider => this;

            public IDisposable Subscribe(IObserver<AppEventData> subscriber) => _events.Subscribe(subscriber);
            public void NotifyEvent(AppEventData e) => _events.OnNext(e);

            public Task Init() => Task.CompletedTask;
            public Task<NotificationItem[]> List() => Task.FromResult(new NotificationItem[0]);
            public Task<NotificationItem[]> ListTestData() => Task.FromResult(new NotificationItem[0]);
            public Task<bool> MarkRead(string itemId) => Task.FromResult(true);
            public Task<int> GetUnreadItemCount() => Task.FromResult(Unread);

            public IMetadataProvider MetadataProvider => null;
            public ISourcesProvider SourcesProvider => null;
            public IDeviceInfoProvider DeviceInfoProvider => null;
            public ISettingsProvider SettingsProvider => null;
            public RepoFactory RepoFactory => null;
            public AmoRuntime AmoRuntime => null;
            public CustomActionsStore CustomActionsStore => null;
            public SalesflowManager SalesflowManager => null;
            public IUserInfoProvider UserInfoProvider => null;
            public IAssistanceProvider AssistanceProvider => null;
            public IVelririxLogFactory LogFactory => null;
            public IReferenceProvider ReferenceProvider => null;
            public IRepoProvider RepoProvider => null;
            public IClientServiceProvider ClientServiceProvider => null;
            public IDbConfigProvider DbConfigProvider => null;
            public ICustomizationsProvider CustomizationsProvider => null;
            public IInstallerProvider InstallerProvider => null;
            public IDevDebugInfo DevDebugInfoProvider => null;
            public Dictionary<string, int> DivisionMap => new Dictionary<string, int>();
            public IVelririxLogger GetHttpLogger(string domain, string name) => throw new NotSupportedException();
            public void ReloadMetadata() => throw new NotSupportedException();
            public void LaunchDebugConsole() => throw new NotSupportedException();
            public void Logout() => throw new NotSupportedException();
        }
    }
}
