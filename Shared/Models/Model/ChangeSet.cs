/*
 * Carries the context of one save or sync pass: the activity items it touched, an email folder
 * name, a save-process id, the sync source and whether a refresh is needed, with enums naming the
 * merge policies, sync sources and remote sync modes.
 */
using Shared.Models.ActivityItem;
using System.Collections.Generic;

namespace Shared.Models.Model
{
    public class ChangeSet
    {
        private readonly List<VelririxActivityItem> _activityItems = new List<VelririxActivityItem>();
        private string _emailFolderName;
        private string _syncSaveProcessId;
        /// <summary>
        /// Defaults to None until a caller records where the changes came from.
        /// </summary>
        private SyncSource _syncSource = SyncSource.None;
        /// <summary>
        /// Defaults to true, so a refresh is expected unless a caller clears it.
        /// </summary>
        private bool _isRefreshRequired = true;

        public enum MergePolicy
        {
            Unknown, OverwriteAll,
            OverwriteChanges
        }

        public enum SyncSource
        {
            None, LocalEvent, CudlOut, CudlIn, Interactions, Contacts, UserEdit, ContactsDbUserEdit, VelririxClient, CallLog, EmailOutbox,
            EmailOutboxNotCompleted, ExchangeUpdatesInSync, ExchangeUpdatesOutSync, ExchangeMovesOutSync, ExchangeInboundDelete, ExchangeReset
        }

        public enum SyncRemoteType
        {
            Ignored, MarkNeedsSync, ReceiveFullData, ReceivePartialData, ReceivePartialUnrejectableData, SendData, SendPartialData
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes the caller makes to it show up in this
        /// change set.
        /// </summary>
        public List<VelririxActivityItem> GetActivityItems()
        {
            return _activityItems;
        }

        /// <summary>
        /// Appends in order and keeps duplicates; a null list makes List.AddRange throw
        /// ArgumentNullException.
        /// </summary>
        public void AddActivityItems(List<VelririxActivityItem> value)
        {
            _activityItems.AddRange(value);
        }

        public void AddActivityItem(VelririxActivityItem value)
        {
            _activityItems.Add(value);
        }

        public string GetEmailFolderName()
        {
            return _emailFolderName;
        }

        public void SetEmailFolderName(string value)
        {
            _emailFolderName = value;
        }

        public bool IsRefreshRequired()
        {
            return _isRefreshRequired;
        }

        public void SetRefreshRequired(bool value)
        {
            _isRefreshRequired = value;
        }

        public string GetSyncSaveProcessId()
        {
            return _syncSaveProcessId;
        }

        public void SetSyncSaveProcessId(string value)
        {
            _syncSaveProcessId = value;
        }

        public SyncSource GetSyncSource()
        {
            return _syncSource;
        }

        public void SetSyncSource(SyncSource value)
        {
            _syncSource = value;
        }
    }
}
