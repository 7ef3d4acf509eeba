/*
 * Wraps a VelririxNote as a list-view activity item. Field reads and writes go to the note, and
 * its created date both feeds the CreatedDate text and decides FallsUnderDate. The base class's
 * RefreshAsync and ReplaceAsync call the reload methods here, which fetch the note by identifier
 * from the activity item repository. The base class then raises change notifications for the
 * display fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

using Shared;
using Shared.Models;
using Shared.Constants;
using Shared.Data.Repository;
using Shared.Models.CoreModel;
using Shared.Models.ActivityItem;
using static Shared.Models.CoreModel.Enums;
using System.Threading.Tasks;

namespace ViewModel.Models.ActivityItems
{
    public class Note : IActivityItem
    {
        private VelririxNote _baseNote;

        private readonly ActivityItemRepository _activityItemRepository;

        public override List<PrimaryDisplayField> ListViewFields { get; set; } = new List<PrimaryDisplayField>();

        public Note(VelririxNote baseNote, ActivityItemRepository activityItemRepository)
        {
            this._baseNote = baseNote;
            this._activityItemRepository = activityItemRepository;
        }

        /// <summary>
        /// Chains to the two-argument constructor first, so the repository and note are in place
        /// before each PrimaryDisplayField receives this instance.
        /// </summary>
        public Note(IServiceInteractions serviceInteractions, VelririxNote baseNote, List<string> listViewField)
            : this(baseNote, serviceInteractions.RepoFactory.GetActivityItemRepository())
        {
            ListViewFields.AddRange(listViewField.Select(x => new PrimaryDisplayField(serviceInteractions, this, x)).ToList());
        }

        public string Title => _baseNote.GetSubject();

        public override object GetValue(string name)
        {
            return _baseNote.GetValue(name);
        }

        /// <summary>
        /// The ?. lets Id return null once a reload has left _baseNote null; the other members do
        /// not guard this.
        /// </summary>
        public override string Id => _baseNote?.GetIdentifier();

        public override ReferenceObject GetReferenceFieldValue(string key)
        {
            return _baseNote.GetReferenceFieldValue(key);
        }
        public override string MetaDataTypeName => "Note";

        public override bool IsSalesForce => _baseNote.IsSalesforce();
        public override bool IsSalesforceEditable => _baseNote.IsSalesforceEditable();

        public string Name => _baseNote.GetValue("CreatedById") as string;
        /// <summary>
        /// Reads the shared created-date field with no data type argument and no UTC conversion,
        /// unlike Log and Task, which read ActivityDate. A missing or non-DateTime value yields an
        /// empty string.
        /// </summary>
        public string CreatedDate => (_baseNote.GetValue(SharedConstants.FIELD_CREATED_DATE) as DateTime?)?.ToShortDateString() ?? string.Empty;

        public override void SetValue(string key, object value)
        {
            _baseNote.SetValue(key, value);
        }

        /// <summary>
        /// Uses the same field as CreatedDate, so the grouping day matches the date shown.
        /// </summary>
        public override DateTime? FallsUnderDate => (_baseNote.GetValue(SharedConstants.FIELD_CREATED_DATE) as DateTime?)?.Date;

        protected override async System.Threading.Tasks.Task RefreshBaseItemAsync()
        {
            var note = await _activityItemRepository.GetByIdentifier(_baseNote.GetIdentifier());
            // A missing record, or one of another type, leaves _baseNote null through the as cast.
            _baseNote = note as VelririxNote;
        }

        protected override async System.Threading.Tasks.Task ReplaceBaseItemAsync(string newId)
        {
            var note = await _activityItemRepository.GetByIdentifier(newId);
            _baseNote = note as VelririxNote;
        }

        public override VelririxActivityItem GetVelririxActivityItem()
        {
            return _baseNote;
        }

        public override object GetValue(string key, string dataType)
        {
            return _baseNote.GetValue(key, dataType);
        }

        public override RecordSyncStatus GetRecordSyncStatus()
        {
            return _baseNote.GetRecordSyncStatus();
        }

        public override DateTime? Timestamp => _baseNote.GetTimestamp();
    }
}
