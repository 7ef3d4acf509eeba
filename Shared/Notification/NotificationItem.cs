/*
 * Defines the data behind a sync error notification. NotificationItem carries the fields common to
 * notifications, including optional main and sub actions, each with an optional Conversation text
 * and command. SyncErrorItem adds the error details. Its two Init overloads fill every field from
 * either a CruxObject or a VelririxActivityItem and return the same instance, so a caller can
 * write new SyncErrorItem().Init(record).
 */
using System;
using System.Collections.Generic;
using Shared.Constants;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;

namespace Shared.Notification
{
    public class NotificationAction
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public string OriginalItemId { get; set; }
        public Conversation Conversation { get; set; }
    }

    public class Conversation
    {
        public string Text { get; set; }
        public string Command { get; set; }
    }

    public abstract class NotificationItem
    {
        public string Id { get; set; }
        public string NotificationType { get; set; }
        public string IconId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsRead { get; set; }
        public bool IsDismissed { get; set; }
        public NotificationAction MainAction { get; set; }
        public NotificationAction[] SubActions { get; set; }

        public static class NotificationTypes
        {
            public const string SyncError = "sync_error";
        }
    }

    public class SyncErrorItem : NotificationItem
    {
        public string ErrorItemType { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public IEnumerable<string> ErrorFields { get; set; }

        /// <summary>
        /// Resets every base field, including read and dismissed state and both actions, so calling
        /// Init again on a used item wipes earlier changes.
        /// </summary>
        public SyncErrorItem Init(CruxObject amo)
        {
            Id = amo.Id;
            IconId = string.Empty;
            NotificationType = SyncErrorItem.NotificationTypes.SyncError;
            Title = amo.Display;
            // The cast needs GetValue to return null or a boxed DateTime; any other type throws
            // InvalidCastException. When there is no last modified date, the local current time is
            // used.
            TimeStamp = (DateTime?)amo.GetValue(SharedConstants.FIELD_LAST_MODIFIED_DATE, "date") ?? DateTime.Now;
            Message = string.Empty;
            IsRead = false;
            IsDismissed = false;
            MainAction = null;
            SubActions = null;

            ErrorItemType = amo.GetAppMetadataType();
            ErrorCode = amo.SyncErrorCode;
            ErrorMessage = amo.SyncErrorMessage;
            ErrorFields = amo.SyncErrorFields;
            return this;
        }

        public SyncErrorItem Init(VelririxActivityItem activityItem)
        {
            // Same layout as the record overload, but the id, title and error details come from
            // the activity item's own accessors.
            Id = activityItem.GetIdentifier();
            IconId = string.Empty;
            NotificationType = SyncErrorItem.NotificationTypes.SyncError;
            Title = activityItem.GetSubject();
            TimeStamp = (DateTime?)activityItem.GetValue(SharedConstants.FIELD_LAST_MODIFIED_DATE, "date") ?? DateTime.Now;
            Message = string.Empty;
            IsRead = false;
            IsDismissed = false;
            MainAction = null;
            SubActions = null;

            ErrorItemType = activityItem.GetSalesforceType();
            ErrorCode = activityItem.GetSalesforceErrorCode();
            ErrorMessage = activityItem.GetSalesforceErrorMessage();
            ErrorFields = activityItem.GetSalesforceErrorFields();
            return this;
        }
    }
}
