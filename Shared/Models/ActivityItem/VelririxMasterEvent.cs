/*
 * Models a master event built from an original event and persisted with extra metadata.
 * GetMasterItemFromOriginal creates one master per original and links the two both ways. The
 * master keeps the original's source type and id as properties, which MetadataJson writes and
 * UpdateWithJson reads back. It also keeps three lists of linked log, follow-up task and note ids.
 * Those lists feed into the metadata and into GetRelatedIdentifiers.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using Shared.Utils;

namespace Shared.Models.ActivityItem
{
    public class VelririxMasterEvent : VelririxCommonEvent, IVelririxMasterActivityItem
    {
        /// <summary>
        /// Which properties are watched for changes
        /// </summary>
        protected override void BuildPropertiesToTrack()
        {
            base.BuildPropertiesToTrack();
            PropertiesToTrack.Add("original_id");
        }

        /// <summary>
        /// Which array properties are watched for changes
        /// </summary>
        protected override void BuildArrayPropertiesToTrack()
        {
            base.BuildArrayPropertiesToTrack();
            // All three id lists are tracked with string elements, matching the ids that the Add
            // methods accept.
            ArrayPropertiesToTrack["log_ids"] = typeof(string);
            ArrayPropertiesToTrack["follow_up_task_ids"] = typeof(string);
            ArrayPropertiesToTrack["note_ids"] = typeof(string);
        }

        public override string GetActivityItemType()
        {
            return "MasterEvent";
        }

        public override string GetSalesforceType()
        {
            return "MasterEvent";
        }
        public static VelririxMasterEvent GetMasterItemFromOriginal(VelririxOriginalEvent originalEvent, ISourcesProvider sourcesProvider)
        {
            // An original that already carries a master gets that same instance back, so repeated
            // calls do not create duplicates.
            if (originalEvent.GetMasterEvent() != null)
            {
                // Return existing master event
                if (originalEvent.GetMasterEvent() != null)
                {
                    return originalEvent.GetMasterEvent();
                }
            }

            // New Master Event from Original Event
            VelririxMasterEvent masterEvent = new VelririxMasterEvent();
            // The master's remote id reuses the original's identifier under the SyriVex source,
            // and the original's source type and id are kept as properties.
            masterEvent.SetRemoteId(originalEvent.GetIdentifier(), sourcesProvider.SyriVexSource.Id, sourcesProvider.SyriVexSource.SourceType);
            masterEvent.SetProperty("original_source_type", originalEvent.GetValue("source_type"));
            masterEvent.SetProperty("original_id", originalEvent.GetIdentifier());

            // Update master event with data from the original event
            masterEvent.UpdateFromOriginal(originalEvent);
            // Save masterEvent on the original event
            originalEvent.SetMasterEvent(masterEvent);

            return masterEvent;
        }

        protected override bool AccessorsUseSalesforceData()
        {
            // True only for an exact, case-sensitive match on "salesforce" in the
            // original_source_type property.
            return "salesforce".Equals(GetProperty("original_source_type").ToString());
        }

        protected override JObject MetadataJson()
        {
            JObject metadataJson = base.MetadataJson();

            // Both values are written even when null. The id lists below are written only when
            // they exist, so a missing list is left out rather than sent as null.
            metadataJson["original_source_type"] = (string)GetValue("original_source_type");
            metadataJson["original_id"] = (string)GetValue("original_id");

            if (GetLogIds() != null)
            {
                metadataJson["log_ids"] = JsonUtils.StringListToJArray(GetLogIds());
            }

            if (GetTaskIds() != null)
            {
                metadataJson["follow_up_task_ids"] = JsonUtils.StringListToJArray(GetTaskIds());
            }

            if (GetNoteIds() != null)
            {
                metadataJson["note_ids"] = JsonUtils.StringListToJArray(GetNoteIds());
            }

            return metadataJson;
        }

        protected override void UpdateWithJson()
        {
            base.UpdateWithJson();

            // Reads back the metadata written by MetadataJson; without a metadata object nothing
            // here changes.
            if (OriginalJson.ContainsKey("metadata"))
            {
                //extract type out of the meta data object
                JObject metadata = (JObject)OriginalJson["metadata"];

                // The source type is always overwritten, even with null. The original id is
                // replaced only by a non-null token, so an id already set survives a metadata
                // without one.
                SetProperty("original_source_type", (string)metadata["original_source_type"]);

                //Only set the original id when one is present
                JToken originalIdToken = metadata["original_id"];
                if (originalIdToken != null && originalIdToken.Type != JTokenType.Null)
                {
                    SetProperty("original_id", (string)originalIdToken);
                }

                var logIds = metadata["log_ids"];
                // A list is loaded only when the token is a JSON array; a value of any other type
                // is ignored and the current list is kept.
                if (logIds != null && logIds.Type == JTokenType.Array)
                {
                    SetLogIds(logIds.ToObject<ArrayList>());
                }

                var taskIds = metadata["follow_up_task_ids"];
                if (taskIds != null && taskIds.Type == JTokenType.Array)
                {
                    SetTaskIds(taskIds.ToObject<ArrayList>());
                }

                var noteIds = metadata["note_ids"];
                if (noteIds != null && noteIds.Type == JTokenType.Array)
                {
                    SetNoteIds(noteIds.ToObject<ArrayList>());
                }
            }
        }

        public ArrayList GetLogIds()
        {
            return (ArrayList)GetProperty("log_ids");
        }

        public void SetLogIds(ArrayList logIds)
        {
            SetProperty("log_ids", logIds);
        }

        public void AddLogId(string logId)
        {
            // Null or empty ids are ignored.
            if (String.IsNullOrEmpty(logId))
            {
                return;
            }

            // The current ids are copied into a new list, and the stored list is not modified in
            // place. If the id is already there, SetLogIds is not called at all. For example, with
            // ["a"], adding "a" changes nothing, while adding "b" stores a new list ["a","b"].
            ArrayList ids = new ArrayList();
            ArrayList existingIds = GetLogIds();
            if (existingIds != null)
            {
                ids.AddRange(existingIds);
            }

            if (!ids.Contains(logId))
            {
                ids.Add(logId);
                SetLogIds(ids);
            }
        }

        public ArrayList GetTaskIds()
        {
            return (ArrayList)GetProperty("follow_up_task_ids");
        }

        public void SetTaskIds(ArrayList taskIds)
        {
            SetProperty("follow_up_task_ids", taskIds);
        }

        public void AddTaskId(string taskId)
        {
            // Same rules as AddLogId: empty ids are skipped, a copy is built, and only a new id
            // triggers a store.
            if (String.IsNullOrEmpty(taskId))
            {
                return;
            }

            ArrayList ids = new ArrayList();
            ArrayList existingIds = GetTaskIds();
            if (existingIds != null)
            {
                ids.AddRange(existingIds);
            }

            if (!ids.Contains(taskId))
            {
                ids.Add(taskId);
                SetTaskIds(ids);
            }
        }

        public ArrayList GetNoteIds()
        {
            return (ArrayList)GetProperty("note_ids");
        }

        public void SetNoteIds(ArrayList noteIds)
        {
            SetProperty("note_ids", noteIds);
        }

        public void AddNoteId(string noteId)
        {
            // Same copy-and-store pattern as AddLogId, applied to note ids.
            if (String.IsNullOrEmpty(noteId))
            {
                return;
            }

            ArrayList ids = new ArrayList();
            ArrayList existingIds = GetNoteIds();
            if (existingIds != null)
            {
                ids.AddRange(existingIds);
            }

            if (!ids.Contains(noteId))
            {
                ids.Add(noteId);
                SetNoteIds(ids);
            }
        }

        public override bool IsMaster()
        {
            return true;
        }

        /// <summary>
        /// Returns the subject, falling back to the Velririx subject and then to a placeholder name
        /// </summary>
        public override string GetSubject()
        {
            // An empty string counts as missing, so the fallback also applies to a blank subject.
            if (!String.IsNullOrEmpty((string)GetFieldValue(Constants.SharedConstants.FIELD_SUBJECT)))
            {
                return (string)GetFieldValue(Constants.SharedConstants.FIELD_SUBJECT);
            }

            if (!String.IsNullOrEmpty((string)GetFieldValue("VelririxSubject")))
            {
                return (string)GetFieldValue("VelririxSubject");
            }

            return "<Unnamed Event>";
        }


        public string GetOriginalId()
        {
            return (string)GetValue("original_id");
        }

        public void SetOriginalId(string originalId)
        {
            // Goes through SetValue's routing. The value is stored as a property when the property
            // collection holds original_id, and otherwise as a plain field.
            SetValue("original_id", originalId);
        }

        public bool UpdateFromOriginal(IVelririxOriginalActivityItem originalActivityItem)
        {
            // Returns false without copying anything unless the item is a VelririxOriginalEvent
            // whose CopyDataInto reports success.
            if (originalActivityItem is VelririxOriginalEvent orignalEvent && orignalEvent.CopyDataInto(this))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the log, task and note ids to the related identifiers
        /// </summary>
        public override ArrayList GetRelatedIdentifiers()
        {
            ArrayList ids = new ArrayList();
            // The base identifiers come first, then log, task and note ids in that order. Nothing
            // is de-duplicated across the lists.
            ids.AddRange(base.GetRelatedIdentifiers());

            if (GetLogIds() != null)
            {
                ids.AddRange(GetLogIds());
            }

            if (GetTaskIds() != null)
            {
                ids.AddRange(GetTaskIds());
            }

            if (GetNoteIds() != null)
            {
                ids.AddRange(GetNoteIds());
            }

            return ids;
        }
    }
}
