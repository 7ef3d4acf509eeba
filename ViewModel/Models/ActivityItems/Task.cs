/*
 * Wraps a VelririxTask as a list-view activity item. It can also write a change back: setting
 * IsTaskComplete closes or reopens the task and pushes it to the activity item queue. Both the
 * repository, used to reload by identifier, and the queue come from the RepoFactory given at
 * construction. After a reload, the NotifyListViewItemChanged override also raises IsTaskComplete
 * and Title, so controls bound to them follow the new data.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;
using Shared.Constants;
using Shared.Data;
using Shared.Data.Repository;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.ActivityItem;
using static Shared.Models.CoreModel.Enums;
using Shared;
using System.Threading.Tasks;

namespace ViewModel.Models.ActivityItems
{
    public class Task : IActivityItem
    {
        private readonly ActivityItemQueue _activityItemQueue;
        private readonly ActivityItemRepository _activityItemRepository;
        private VelririxTask _baseTask;

        public override List<PrimaryDisplayField> ListViewFields { get; set; } = new List<PrimaryDisplayField>();

        public Task(VelririxTask baseTask, RepoFactory repoFactory)
        {
            this._baseTask = baseTask;
            this._activityItemRepository = repoFactory.GetActivityItemRepository();
            this._activityItemQueue = repoFactory.GetActivityItemQueue();
        }

        public Task(IServiceInteractions serviceInteractions, VelririxTask baseTask, List<string> listViewField)
            : this(baseTask, serviceInteractions.RepoFactory)
        {
            ListViewFields.AddRange(listViewField.Select(x => new PrimaryDisplayField(serviceInteractions, this, x)).ToList());
        }

        /// <summary>
        /// Prefers the subject field and falls back to the Title field when the subject is missing
        /// or not a string.
        /// </summary>
        public string Title => _baseTask.GetValue(SharedConstants.FIELD_SUBJECT) as string ?? _baseTask.GetValue("Title") as string;

        public override object GetValue(string name)
        {
            return _baseTask.GetValue(name);
        }
        public override object GetValue(string key, string dataType)
        {
            return _baseTask.GetValue(key, dataType);
        }

        public override string MetaDataTypeName => "Task";
        public override bool IsSalesForce => _baseTask.IsSalesforce();
        public override bool IsSalesforceEditable => _baseTask.IsSalesforceEditable();
        public override string Id => _baseTask?.GetIdentifier();

        public override ReferenceObject GetReferenceFieldValue(string key)
        {
            return _baseTask.GetReferenceFieldValue(key);
        }

        public string Name => _baseTask.GetValue("CreatedById") as string;

        /// <summary>
        /// Uses a direct cast rather than as, so a stored value that is not a DateTime throws
        /// instead of giving an empty string. The value is converted to UTC first, so a Local 00:30
        /// in UTC+2 prints as the previous day, while FallsUnderDate keeps the unconverted date.
        /// </summary>
        public string DueDate => ((DateTime?)_baseTask.GetValue("ActivityDate", "date"))?.ToUniversalTime().ToShortDateString() ?? "";

        public string Status => _baseTask.GetValue("Status") as string;

        public override void SetValue(string key, object value)
        {
            _baseTask.SetValue(key, value);
        }

        public override DateTime? FallsUnderDate => (_baseTask.GetValue("ActivityDate", "date") as DateTime?)?.Date;

        protected override async System.Threading.Tasks.Task RefreshBaseItemAsync()
        {
            var task = await _activityItemRepository.GetByIdentifier(_baseTask.GetIdentifier());
            // A missing record, or one of another type, leaves _baseTask null through the as cast.
            _baseTask = task as VelririxTask;
        }

        protected override async System.Threading.Tasks.Task ReplaceBaseItemAsync(string newId)
        {
            var task = await _activityItemRepository.GetByIdentifier(newId);
            _baseTask = task as VelririxTask;
        }

        protected override void NotifyListViewItemChanged()
        {
            base.NotifyListViewItemChanged();
            OnPropertyChanged(nameof(IsTaskComplete));
            OnPropertyChanged(nameof(Title));
        }

        public override DateTime? Timestamp => _baseTask.GetTimestamp();

        public override RecordSyncStatus GetRecordSyncStatus()
        {
            return _baseTask.GetRecordSyncStatus();
        }

        public override VelririxActivityItem GetVelririxActivityItem()
        {
            return _baseTask;
        }

        public bool IsTaskComplete
        {
            // A null IsClose() reads as not complete.
            get => _baseTask.IsClose() == null ? false : (bool)_baseTask.IsClose();
            set
            {
                // Tracking is switched on before SetClosed, so the closed change is made while
                // tracking is enabled; it is only started when not already on.
                if (!_baseTask.IsChangeTrackingEnabled())
                {
                    _baseTask.BeginChangeTracking();
                }

                _baseTask.SetClosed(value);

                // The change set holds just this task, marked as a user change, and it is handed
                // to the queue before the property change is raised.
                var changeSet = new ActivityItemChangeSet(SyncSource.UserChanged, new System.Collections.ArrayList() { this._baseTask });
                _activityItemQueue.Update(changeSet);
                OnPropertyChanged(nameof(IsTaskComplete));
            }
        }
    }
}
