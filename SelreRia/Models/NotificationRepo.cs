/*
 * Keeps the stored sync-error notifications in step with the repositories and serves them to the
 * UI. Init gathers the current failures through ListSyncErrors and merges them with the stored
 * SyncError rows under the named AssistantDbContext lock. It then saves once and raises one
 * NotificationModifiedEvent listing the creates, edits and deletes. The constructor subscribes
 * OnAppEvent, and each CUDL sync update calls Refresh, which runs Init on a worker thread, one run
 * at a time. A logout, user-context change, reauthorization or close drops that subscription. List
 * rebuilds items through Map, MarkRead flips one row's read flag under the same lock, and times
 * are stored through ToUnixMs.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared;
using Shared.Constants;
using Shared.Notification;
using SelreRia.Db.Contexts;
using SelreRia.Db.Entities;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    /// <summary>
    /// The user's notifications, kept in the ZNOTIFICATION table of the assistant database (Messages.db): the records
    /// that failed to sync (activities, contacts, opportunities, custom objects), with whether the user has read them.
    /// Times are Unix milliseconds (UTC); ZCREATIONDAY is the Unix day of the creation. The table follows the syncs:
    /// after each CUDL read it is brought up to date again, until the user context it belongs to ends.
    /// </summary>
    public class NotificationRepo : INotificationProvider
    {
        /// <summary>
        /// Supplies the repositories that ListSyncErrors reads and the AppEvents stream used both
        /// for subscribing and for raising change events.
        /// </summary>
        private readonly IServiceInteractions _serviceInteractions;
        /// <summary>
        /// Called for every operation, and each context is disposed by its own using block, so no
        /// context is shared between calls.
        /// </summary>
        private readonly Func<AssistantDbContext> _dbContextGenerator;
        private readonly Logger _logger;
        /// <summary>
        /// The app-event subscription; it is null when AppEvents was null at construction or after
        /// the user context has ended.
        /// </summary>
        private IDisposable _appEventsObserver;
        /// <summary>
        /// 0 while idle and 1 while a Refresh run is in progress; it is only read and written
        /// through Interlocked.
        /// </summary>
        private int _refreshing;

        /// <summary>
        /// Creates the notification store.
        /// </summary>
        /// <param name="serviceInteractions">Where the records with sync errors are read.</param>
        /// <param name="dbContextGenerator">Opens the assistant database.</param>
        public NotificationRepo(IServiceInteractions serviceInteractions, Func<AssistantDbContext> dbContextGenerator)
        {
            _serviceInteractions = serviceInteractions;
            _dbContextGenerator = dbContextGenerator;
            _logger = Logger.Create(this);
            // When AppEvents is null, nothing is subscribed and CUDL updates never trigger a
            // refresh.
            _appEventsObserver = serviceInteractions.AppEvents?.Subscribe(Observer.Create<AppEventData>(OnAppEvent));
        }

        /// <summary>
        /// Brings the table up to date with the records that fail to sync now: new failures come in unread, known ones
        /// get their latest error and keep their read state, and the ones that synced since go.
        /// </summary>
        public async Task Init()
        {
            // The repositories are read before the lock is taken, so the lock is held only for the
            // database work.
            var errors = await ListSyncErrors();
            // One timestamp is used for every row written in this pass.
            var now = ToUnixMs(DateTime.UtcNow);

            // MarkRead takes the same lock name, so a background Init and a user's MarkRead can't
            // interleave their read-modify-save.
            using (await AssistantDbContext.Lock(nameof(NotificationRepo)))
            using (var ctx = _dbContextGenerator())
            {
                // Only SyncError rows are loaded, so rows of any other type are neither updated
                // nor deleted here.
                var stored = await ctx.NotificationItems
                    .Where(x => x.ZTYPE == NotificationItem.NotificationTypes.SyncError)
                    .ToDictionaryAsync(x => x.ZID);

                var modified = new List<NotificationModifiedEvent.ModifiedItem>();
                // Only the first entry for each Id is kept; activities are listed first, so an
                // activity failure wins over a contact failure with the same Id.
                foreach (var error in errors.GroupBy(x => x.Id).Select(g => g.First()))
                {
                    var modification = NotificationModifiedEvent.ModificationType.Edit;
                    // Every matched Id is removed from stored, so once the loop ends, stored holds
                    // only the rows whose record no longer fails, and those rows are deleted
                    // below.
                    if (!stored.TryGetValue(error.Id, out var entity))
                    {
                        modification = NotificationModifiedEvent.ModificationType.Create;
                        // ZCREATEAT and ZCREATIONDAY are set only here, so a known failure keeps
                        // its first-seen time; the integer division floors that time to a whole
                        // UTC day.
                        entity = new ZNOTIFICATION
                        {
                            ZID = error.Id,
                            ZTYPE = error.NotificationType,
                            ZCREATEAT = now,
                            ZCREATIONDAY = now / SharedConstants.MILLISECONDS_IN_DAY,
                        };
                        ctx.NotificationItems.Add(entity);
                    }
                    else
                    {
                        stored.Remove(error.Id);
                    }

                    // These columns are overwritten on every pass, while ZISREAD and ZISDISMISSED
                    // are left alone, so a user's read or dismiss survives later syncs.
                    entity.ZICONID = error.IconId;
                    // A null title is stored as an empty string; the message is stored as it
                    // comes.
                    entity.ZTITLE = error.Title ?? string.Empty;
                    entity.ZMESSAGE = error.Message;
                    entity.ZTIMESTAMP = ToUnixMs(error.TimeStamp);
                    entity.ZLASTMODIFIEDDATE = now;
                    // Actions and error fields are stored as JSON text with null kept as null; Map
                    // reads them back as the same types.
                    entity.ZMAINACTION = error.MainAction == null ? null : JsonConvert.SerializeObject(error.MainAction);
                    entity.ZSUBACTIONS = error.SubActions == null ? null : JsonConvert.SerializeObject(error.SubActions);
                    entity.ZSYNCERRORITEMTYPE = error.ErrorItemType;
                    entity.ZSYNCERRORCODE = error.ErrorCode;
                    entity.ZSYNCERRORMESSAGE = error.ErrorMessage;
                    entity.ZSYNCERRORFIELDS = error.ErrorFields == null ? null : JsonConvert.SerializeObject(error.ErrorFields);
                    // The event item carries the stored read state; a new row starts with the
                    // default false, so it comes in unread.
                    error.IsRead = entity.ZISREAD;
                    // Every error that is still present is reported as an Edit, even when none of
                    // its columns changed.
                    modified.Add(new NotificationModifiedEvent.ModifiedItem { Id = error.Id, Type = error.NotificationType, Modification = modification, NotificationItem = error });
                }

                // Delete entries carry no NotificationItem, only the Id and type.
                modified.AddRange(stored.Values.Select(x => new NotificationModifiedEvent.ModifiedItem { Id = x.ZID, Type = x.ZTYPE, Modification = NotificationModifiedEvent.ModificationType.Delete }));
                ctx.NotificationItems.RemoveRange(stored.Values);
                // Adds, updates and deletes are committed in a single save.
                await ctx.SaveChangesAsync();

                // When there are no current errors and no stored rows, no event is raised.
                if (modified.Count > 0)
                {
                    _serviceInteractions.AppEvents.NotifyEvent(new NotificationModifiedEvent(modified.ToArray()));
                }
            }
        }

        /// <summary>
        /// The notifications the user hasn't dismissed, newest first.
        /// </summary>
        public async Task<NotificationItem[]> List()
        {
            using (var ctx = _dbContextGenerator())
            {
                // The rows are read without change tracking because nothing here is saved.
                // Ordering by the error's timestamp puts the newest failure first.
                var entities = await ctx.NotificationItems.AsNoTracking()
                    .Where(x => !x.ZISDISMISSED)
                    .OrderByDescending(x => x.ZTIMESTAMP)
                    .ToListAsync();
                // Map returns null for non-SyncError rows, and those are dropped here.
                return entities.Select(Map).Where(x => x != null).ToArray();
            }
        }

        /// <summary>
        /// Two made-up sync errors (an event and a contact), for looking at the notification list without failures.
        /// </summary>
        public Task<NotificationItem[]> ListTestData()
        {
            // These items are local-time and never stored; the contact is an hour older, so it
            // sorts second.
            var now = DateTime.Now;
            return Task.FromResult(new NotificationItem[]
            {
                new SyncErrorItem
                {
                    Id = "test-event", NotificationType = NotificationItem.NotificationTypes.SyncError, IconId = string.Empty,
                    Title = "Test event", Message = string.Empty, TimeStamp = now, ErrorItemType = "Event",
                    ErrorCode = "REQUIRED_FIELD_MISSING", ErrorMessage = "Required fields are missing: [Subject]", ErrorFields = new[] { "Subject" },
                },
                new SyncErrorItem
                {
                    Id = "test-contact", NotificationType = NotificationItem.NotificationTypes.SyncError, IconId = string.Empty,
                    Title = "Test contact", Message = string.Empty, TimeStamp = now.AddHours(-1), ErrorItemType = "Contact",
                    ErrorCode = "INVALID_EMAIL_ADDRESS", ErrorMessage = "Email: invalid email address", ErrorFields = new[] { "Email" },
                },
            });
        }

        /// <summary>
        /// Marks a notification read.
        /// </summary>
        /// <param name="itemId">The notification's id (the record's).</param>
        /// <returns>Whether the notification was there.</returns>
        public async Task<bool> MarkRead(string itemId)
        {
            using (await AssistantDbContext.Lock(nameof(NotificationRepo)))
            using (var ctx = _dbContextGenerator())
            {
                // The row is looked up by ZID alone, whatever its type or dismissed state.
                var entity = await ctx.NotificationItems.FirstOrDefaultAsync(x => x.ZID == itemId);
                if (entity == null)
                {
                    return false;
                }

                // An already-read row is neither saved nor announced, but the call still returns
                // true.
                if (!entity.ZISREAD)
                {
                    entity.ZISREAD = true;
                    entity.ZLASTMODIFIEDDATE = ToUnixMs(DateTime.UtcNow);
                    await ctx.SaveChangesAsync();
                    _serviceInteractions.AppEvents.NotifyEvent(new NotificationModifiedEvent(new[]
                    {
                        new NotificationModifiedEvent.ModifiedItem { Id = entity.ZID, Type = entity.ZTYPE, Modification = NotificationModifiedEvent.ModificationType.Read },
                    }));
                }

                return true;
            }
        }

        /// <summary>
        /// How many notifications the user hasn't read (or dismissed).
        /// </summary>
        public async Task<int> GetUnreadItemCount()
        {
            using (var ctx = _dbContextGenerator())
            {
                // The count runs in the database without loading any rows.
                return await ctx.NotificationItems.CountAsync(x => !x.ZISREAD && !x.ZISDISMISSED);
            }
        }

        private void OnAppEvent(AppEventData e)
        {
            switch (e.Event)
            {
                // Only CUDL sync updates refresh the table; other SyncUpdate kinds fall through
                // and do nothing.
                case AppEvent.SyncUpdate when e is AppSyncEventData sync && sync.Update == AppSyncEventData.UpdateType.Cudl:
                    Refresh();
                    break;
                case AppEvent.ApplicationUserContext:
                case AppEvent.Logout:
                case AppEvent.ReAuthorizing:
                case AppEvent.ApplicationClosing:
                    // The user context these service interactions belong to ends.
                    _appEventsObserver?.Dispose();
                    // Clearing the field makes a repeated ending event harmless, because the
                    // null-conditional call above skips the dispose.
                    _appEventsObserver = null;
                    break;
            }
        }

        private void Refresh()
        {
            // When a run is already in progress, this request is dropped rather than queued, and
            // its changes are picked up by the next CUDL update.
            if (Interlocked.Exchange(ref _refreshing, 1) == 1)
            {
                return;
            }

            // This is fire-and-forget off the event thread, so failures are logged here and never
            // reach the caller.
            Task.Run(async () =>
            {
                try
                {
                    await Init();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to bring the notifications up to date", ex, nameof(Refresh));
                }
                finally
                {
                    // The flag is reset in the finally block, so a failed run doesn't block later
                    // refreshes.
                    Interlocked.Exchange(ref _refreshing, 0);
                }
            });
        }

        private async Task<List<SyncErrorItem>> ListSyncErrors()
        {
            var errors = new List<SyncErrorItem>();
            // Activity failures are always read, and they come first in the list, which decides
            // which entry wins the de-duplication in Init.
            errors.AddRange(await _serviceInteractions.RepoFactory.GetActivityItemRepository().ListSyncErrorItems());

            var amoRuntime = _serviceInteractions.AmoRuntime;
            // Contacts, opportunities and custom objects are read only when AmoRuntime exists.
            if (amoRuntime != null)
            {
                // Without user info, the division is passed as null.
                var division = _serviceInteractions.UserInfoProvider?.UserInfo?.Division;
                errors.AddRange(await amoRuntime.ContactRepo.ListSyncErrorItems(division));
                errors.AddRange(await amoRuntime.OpportunityRepo.ListSyncErrorItems(division));
                errors.AddRange(await amoRuntime.CustomObjectRepo.ListSyncErrorItems(division));
            }

            return errors;
        }

        private static NotificationItem Map(ZNOTIFICATION entity)
        {
            // Rows of any other type give null, which List filters out.
            if (entity.ZTYPE != NotificationItem.NotificationTypes.SyncError)
            {
                return null;
            }

            return new SyncErrorItem
            {
                Id = entity.ZID,
                NotificationType = entity.ZTYPE,
                IconId = entity.ZICONID,
                Title = entity.ZTITLE,
                Message = entity.ZMESSAGE,
                TimeStamp = DateTimeOffset.FromUnixTimeMilliseconds(entity.ZTIMESTAMP).LocalDateTime,
                IsRead = entity.ZISREAD,
                IsDismissed = entity.ZISDISMISSED,
                MainAction = entity.ZMAINACTION == null ? null : JsonConvert.DeserializeObject<NotificationAction>(entity.ZMAINACTION),
                SubActions = entity.ZSUBACTIONS == null ? null : JsonConvert.DeserializeObject<NotificationAction[]>(entity.ZSUBACTIONS),
                ErrorItemType = entity.ZSYNCERRORITEMTYPE,
                ErrorCode = entity.ZSYNCERRORCODE,
                ErrorMessage = entity.ZSYNCERRORMESSAGE,
                ErrorFields = entity.ZSYNCERRORFIELDS == null ? null : JsonConvert.DeserializeObject<string[]>(entity.ZSYNCERRORFIELDS),
            };
        }

        private static long ToUnixMs(DateTime time)
        {
            // An Unspecified time is read as local and Utc or Local times are converted by their
            // Kind, so DateTime.UtcNow maps straight through and UTC 1970-01-01 00:00 gives 0.
            return new DateTimeOffset(time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Local) : time).ToUnixTimeMilliseconds();
        }
    }
}
