/*
 * Wraps a VelririxLog as a list-view activity item. It forwards field access to the log and
 * exposes display values such as the title, the CreatedById field and the ActivityDate. Refresh
 * and replacement reload the wrapped log by identifier from the activity item repository, and the
 * base class then notifies bound views. It does not override NotifyListViewItemChanged, so after a
 * reload only the display fields and IsSalesForce are raised.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

using Shared;
using Shared.Models;
using Shared.Data.Repository;
using Shared.Models.CoreModel;
using Shared.Models.ActivityItem;
using static Shared.Models.CoreModel.Enums;
using System.Threading.Tasks;

namespace ViewModel.Models.ActivityItems
{
    public class Log : IActivityItem
    {
        private readonly ActivityItemRepository _activityItemRepository;
        private VelririxLog _baseLog;

        public override List<PrimaryDisplayField> ListViewFields { get; set; } = new List<PrimaryDisplayField>();

        public Log(VelririxLog baseLog, ActivityItemRepository activityItemRepository)
        {
            this._activityItemRepository = activityItemRepository;
            this._baseLog = baseLog;
        }
        /// <summary>
        /// Chains to the two-argument constructor, then builds one PrimaryDisplayField for each
        /// name in listViewField, each bound to this log.
        /// </summary>
        public Log(IServiceInteractions serviceInteractions, VelririxLog baseLog, List<string> listViewField)
            : this(baseLog, serviceInteractions.RepoFactory.GetActivityItemRepository())
        {
            _activityItemRepository = serviceInteractions.RepoFactory.GetActivityItemRepository();
            this._baseLog = baseLog;

            ListViewFields.AddRange(listViewField.Select(x => new PrimaryDisplayField(serviceInteractions, this, x)).ToList());
        }

        public string Title => _baseLog.GetSubject();

        public override object GetValue(string name)
        {
            return _baseLog.GetValue(name);
        }

        /// <summary>
        /// Uses ?., so Id stays readable after a reload has left _baseLog null.
        /// </summary>
        public override string Id => _baseLog?.GetIdentifier();

        public override ReferenceObject GetReferenceFieldValue(string key)
        {
            return _baseLog.GetReferenceFieldValue(key);
        }
        public override string MetaDataTypeName => "Log";

        public override bool IsSalesForce => _baseLog.IsSalesforce();
        public override bool IsSalesforceEditable => _baseLog.IsSalesforceEditable();

        public string Name => _baseLog.GetValue("CreatedById") as string;
        /// <summary>
        /// The ActivityDate is converted to UTC before formatting, so for a Local or Unspecified
        /// value the date can shift: 00:30 local in a UTC+2 zone prints as the previous day. A
        /// missing or non-DateTime value gives an empty string.
        /// </summary>
        public string CreatedDate => (_baseLog.GetValue("ActivityDate", "date") as DateTime?)?.ToUniversalTime().ToShortDateString() ?? string.Empty;

        public override DateTime? Timestamp => _baseLog.GetTimestamp();

        public override void SetValue(string key, object value)
        {
            _baseLog.SetValue(key, value);
        }

        /// <summary>
        /// Unlike CreatedDate, no UTC conversion is applied here, so the grouping day and the shown
        /// date can differ.
        /// </summary>
        public override DateTime? FallsUnderDate => (_baseLog.GetValue("ActivityDate", "date") as DateTime?)?.Date;

        protected override async System.Threading.Tasks.Task RefreshBaseItemAsync()
        {
            var log = await _activityItemRepository.GetByIdentifier(_baseLog.GetIdentifier());
            // A missing record, or one of another type, leaves _baseLog null through the as cast.
            _baseLog = log as VelririxLog;
        }

        protected override async System.Threading.Tasks.Task ReplaceBaseItemAsync(string newId)
        {
            var log = await _activityItemRepository.GetByIdentifier(newId);
            _baseLog = log as VelririxLog;
        }

        public override VelririxActivityItem GetVelririxActivityItem()
        {
            return _baseLog;
        }

        public override object GetValue(string key, string dataType)
        {
            return _baseLog.GetValue(key, dataType);
        }

        public override RecordSyncStatus GetRecordSyncStatus()
        {
            return _baseLog.GetRecordSyncStatus();
        }
    }
}
