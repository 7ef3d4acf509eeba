/*
 * Wraps a VelririxOriginalEvent as a list-view activity item. Field reads and writes go straight
 * to the event, and the class derives display values such as start and end time, duration text and
 * a source colour. The base class's RefreshAsync and ReplaceAsync call the reload methods here,
 * which fetch the event from the activity item repository. They then call the
 * NotifyListViewItemChanged override, so bound views re-read StartTimeString, Subject and
 * Location. Most members dereference the wrapped event directly, so they expect it to be non-null.
 */
using System.Linq;
using System.Windows.Media;
using Shared;
using Shared.Data.Repository;
using Shared.Models;
using System;
using Shared.Models.ActivityItem;
using static Shared.Models.CoreModel.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ViewModel.Models.ActivityItems
{
    public class Event : IActivityItem
    {
        /// <summary>
        /// Orange-red brush that SourceClr returns for events whose IsCRM() is true; it is created
        /// once per instance and handed out on every read.
        /// </summary>
        private readonly SolidColorBrush _crmEventCrl = new SolidColorBrush(Color.FromRgb(0xE9, 0x62, 0x30));

        private readonly ActivityItemRepository _activityItemRepository;

        private VelririxOriginalEvent _baseEvent;

        public override List<PrimaryDisplayField> ListViewFields { get; set; } = new List<PrimaryDisplayField>();

        public Event(VelririxOriginalEvent velririxEvent, ActivityItemRepository activityItemRepository)
        {
            this._activityItemRepository = activityItemRepository;
            this._baseEvent = velririxEvent;
        }

        /// <summary>
        /// Used when the event appears in a list: one PrimaryDisplayField is built for each name in
        /// listViewField, in order, and each is bound to this instance. It chains to the other
        /// constructor first, so the repository and wrapped event are set before the fields are
        /// created.
        /// </summary>
        public Event(IServiceInteractions serviceInteractions, VelririxOriginalEvent velririxEvent, List<string> listViewField)
            : this(velririxEvent, serviceInteractions.RepoFactory.GetActivityItemRepository())
        {
            ListViewFields.AddRange(listViewField.Select(x => new PrimaryDisplayField(serviceInteractions, this, x)).ToList());
        }

        public override object GetValue(string name)
        {
            return _baseEvent.GetValue(name);
        }

        public override void SetValue(string key, object value)
        {
            _baseEvent.SetValue(key, value);
        }

        /// <summary>
        /// Calendar day of the start with the time cut off; null when StartAt() returns null.
        /// </summary>
        public override DateTime? FallsUnderDate => _baseEvent.StartAt()?.Date;

        protected override async System.Threading.Tasks.Task RefreshBaseItemAsync()
        {
            var evt = await _activityItemRepository.GetByIdentifier(_baseEvent.GetIdentifier());
            // The as cast leaves _baseEvent null if the repository returns nothing or a non-event
            // item; Id copes through ?. but most other members dereference it directly.
            _baseEvent = evt as VelririxOriginalEvent;
        }

        protected override async System.Threading.Tasks.Task ReplaceBaseItemAsync(string newId)
        {
            var evt = await _activityItemRepository.GetByIdentifier(newId);
            _baseEvent = evt as VelririxOriginalEvent;
        }

        /// <summary>
        /// The base call first refreshes the display fields and IsSalesForce, then the event-only
        /// bound properties are raised.
        /// </summary>
        protected override void NotifyListViewItemChanged()
        {
            base.NotifyListViewItemChanged();
            OnPropertyChanged(nameof(StartTimeString));
            OnPropertyChanged(nameof(Subject));
            OnPropertyChanged(nameof(Location));
        }

        public override string Id => _baseEvent?.GetIdentifier();

        public override ReferenceObject GetReferenceFieldValue(string key)
        {
            return _baseEvent.GetReferenceFieldValue(key);
        }

        public override string MetaDataTypeName => "Event";
        public override bool IsSalesForce => _baseEvent.IsSalesforce();
        public override bool IsSalesforceEditable => _baseEvent.IsSalesforceEditable();

        public bool IsSyncsWithCrm => _baseEvent.SyncsWithSalesforce();

        public string Subject => _baseEvent.GetSubject();
        public string Location => _baseEvent.SalesforceLocation();

        public string Name => _baseEvent.GetEventOriginalAccountName();
        public override DateTime? Timestamp => _baseEvent.GetTimestamp();

        public SolidColorBrush SourceClr => _baseEvent.IsCRM() ? _crmEventCrl : Brushes.Transparent;
        /// <summary>
        /// A missing start becomes DateTime.MinValue rather than null, so StartTimeString then
        /// shows midnight, for example 12:00 AM in an English culture.
        /// </summary>
        public DateTime StartDateTime => (_baseEvent.StartAt() == null) ? DateTime.MinValue : (DateTime)_baseEvent.StartAt();
        public string StartTimeString => (StartDateTime.ToString("hh:mm tt"));
        /// <summary>
        /// A missing end falls back to one day after StartDateTime, so a start of 09:00 gives an
        /// end of 09:00 the next day.
        /// </summary>
        public DateTime EndDateTime => (_baseEvent.EndAt() == null) ? StartDateTime.AddDays(1) : (DateTime)_baseEvent.EndAt();

        public bool IsAllDayEvent => _baseEvent.IsAllDay();

        public string EventDuration
        {
            get
            {
                // Reads the raw IsAllDayEvent field, not IsAllDay(). Only the exact string "true"
                // counts, so a non-string value or "True" goes to the duration branch.
                var isAllDayEvent = _baseEvent.GetValue("IsAllDayEvent") as string;
                if ("true".Equals(isAllDayEvent))
                {
                    return "All Day";
                }
                else
                {
                    // The format depends on the span's day component: with zero whole days only
                    // hours and minutes are shown, otherwise days are added in front.
                    var duration = StartDateTime - EndDateTime;
                    if (duration.Days == 0)
                    {
                        return duration.ToString(@"hh\h\ mm\m");
                    }
                    return duration.ToString(@"dd\d\ hh\h\ mm\m");
                }
            }
        }

        public override VelririxActivityItem GetVelririxActivityItem()
        {
            return _baseEvent;
        }

        public override object GetValue(string key, string dataType)
        {
            return _baseEvent.GetValue(key, dataType);
        }

        public override RecordSyncStatus GetRecordSyncStatus()
        {
            return _baseEvent.GetRecordSyncStatus();
        }
    }
}
