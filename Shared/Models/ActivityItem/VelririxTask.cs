/*
 * Represents a task activity that moves who and what references, priority, closed flag, activity
 * and due dates and status between its JSON data and its fields, dropping remind_at on read and
 * description and remind_at on write. For Salesforce tasks, SetClosed chooses a status picklist
 * value from the record type's layout metadata. IsActivity decides ownership from sync status, the
 * closed flag, the last modifier and the owner. Contact and opportunity ids come from the who and
 * what references, filtered by their object type.
 */
using Newtonsoft.Json.Linq;
using Shared.Utils;
using System;
using System.Collections;
using Shared.Constants;
using Shared.Models.Concrete;
using System.Linq;
using System.Collections.Generic;
using Shared.Metadata;
using static Shared.Models.CoreModel.Enums;

namespace Shared.Models.ActivityItem
{
    public class VelririxTask : VelririxCustomFieldsActivityItem
    {

        protected override void BuildPropertiesToTrack()
        {
            base.BuildPropertiesToTrack();
            // These three are dropped from the base class's tracked set.
            this.PropertiesToTrack.Remove("activityDescription");
            this.PropertiesToTrack.Remove(SharedConstants.DATA_SUBJECT);
            this.PropertiesToTrack.Remove("remind_at");
        }

        protected override void UpdateFromDataJson(JObject dataJson)
        {
            // remind_at is removed from the incoming object before the base parses it, so the base
            // never reads it; the caller's JObject is changed too.
            dataJson.Remove("remind_at");

            base.UpdateFromDataJson(dataJson);

            // A missing key leaves the reference as it is, an explicit JSON null clears it, and
            // any other token must be an object or the cast throws.
            JToken whoIdToken = dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX];
            if (whoIdToken != null)
                this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, whoIdToken.Type == JTokenType.Null ? null : ReferenceObject.FromJson((JObject)whoIdToken));

            JToken whatIdToken = dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX];
            if (whatIdToken != null)
                this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX, whatIdToken.Type == JTokenType.Null ? null : ReferenceObject.FromJson((JObject)whatIdToken));

            JToken priorityToken = dataJson["priority"];
            // Priority changes only when a non-null value is present; otherwise the previous value
            // stays.
            if (priorityToken != null && priorityToken.Type != JTokenType.Null)
                this.SetFieldValue("priority", (int)priorityToken);

            JToken isClosedToken;
            // Only a real JSON boolean is accepted; a string such as "true" or a null leaves the
            // closed flag unchanged.
            if (dataJson.TryGetValue(SharedConstants.FIELD_IS_CLOSED, out isClosedToken) && isClosedToken.Type == JTokenType.Boolean)
                this.SetFieldValue(SharedConstants.FIELD_IS_CLOSED, isClosedToken.ToObject<bool>());

            // The JSON holds the activity date in seconds, scaled here to milliseconds; for
            // example 1700000000 becomes 1700000000000. A missing key makes the nullable product
            // null rather than zero.
            this.SetFieldValue(SharedConstants.FIELD_ACTIVITY_DATE, DateUtils.UnixTimeMillisecondsToDateTime((long?)dataJson[SharedConstants.FIELD_ACTIVITY_DATE] * 1000));
            // The due date is already in milliseconds in the JSON, so it is passed unscaled.
            this.SetFieldValue(SharedConstants.DATA_DUE_DATE, DateUtils.UnixTimeMillisecondsToDateTime((long?)dataJson[SharedConstants.DATA_DUE_DATE]));
            // Unlike priority, status is overwritten on every read, with null when the key is
            // absent.
            this.SetFieldValue(SharedConstants.DATA_STATUS, (string)dataJson[SharedConstants.DATA_STATUS]);
        }

        public override string GetActivityItemType()
        {
            return "Task";
        }

        public override string GetSalesforceType()
        {
            return "Task";
        }

        protected override JObject DataJson()
        {
            JObject dataJson = base.DataJson();
            // description and remind_at from the base output are dropped so they are not sent with
            // the task data.
            dataJson.Remove("description");
            dataJson.Remove("remind_at");

            // Who and what references are always written, as an explicit null when unset, so a
            // reader clears a stale reference instead of keeping it.
            if (ReferenceFieldCollection.ContainsKey(SharedConstants.FIELD_DATA_WHOID_VELRIRIX) && ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] != null)
                dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] = ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHOID_VELRIRIX].ToJson();
            else dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] = JValue.CreateNull();

            if (ReferenceFieldCollection.ContainsKey(SharedConstants.FIELD_DATA_WHATID_VELRIRIX) && ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] != null)
                dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] = ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHATID_VELRIRIX].ToJson();
            else dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] = JValue.CreateNull();

            // Priority falls back to 0 when unset.
            if (GetFieldValue("priority") != null)
                dataJson["priority"] = (int)GetFieldValue("priority");
            else dataJson["priority"] = 0;

            // Converted to UTC, then from milliseconds to seconds, matching the seconds scale that
            // UpdateFromDataJson multiplies back by 1000.
            if (GetFieldValue(SharedConstants.FIELD_ACTIVITY_DATE) != null)
                dataJson[SharedConstants.FIELD_ACTIVITY_DATE] = DateUtils.DateTimeToUnixTimeMilliseconds(((DateTime)GetFieldValue(SharedConstants.FIELD_ACTIVITY_DATE, "date")).ToUniversalTime()) / 1000;

            // The due-date key is filled from the activity date field, in milliseconds and without
            // the UTC step, and only when an activity date is set.
            if (GetFieldValue(SharedConstants.FIELD_ACTIVITY_DATE) != null)
                dataJson[SharedConstants.DATA_DUE_DATE] = DateUtils.DateTimeToUnixTimeMilliseconds((DateTime?)GetFieldValue(SharedConstants.FIELD_ACTIVITY_DATE, "date"));

            // Closed defaults to false when unset, and status below defaults to an explicit null.
            if (GetFieldValue(SharedConstants.FIELD_IS_CLOSED) != null)
                dataJson[SharedConstants.FIELD_IS_CLOSED] = (bool?)GetFieldValue(SharedConstants.FIELD_IS_CLOSED);
            else
                dataJson[SharedConstants.FIELD_IS_CLOSED] = false;

            if (GetFieldValue(SharedConstants.DATA_STATUS) != null)
                dataJson[SharedConstants.DATA_STATUS] = (string)GetFieldValue(SharedConstants.DATA_STATUS);
            else dataJson[SharedConstants.DATA_STATUS] = JValue.CreateNull();
            return dataJson;
        }

        public bool? IsClose()
        {
            // Salesforce tasks report an unset flag as null; other tasks turn null into false.
            if (this.IsSalesforce())
            {
                var closingStatus = (bool?)GetFieldValue(SharedConstants.FIELD_IS_CLOSED);
                return closingStatus;
            }
            return ((bool?)GetFieldValue(SharedConstants.FIELD_IS_CLOSED)).GetValueOrDefault();
        }

        public void SetClosed(bool? closed)
        {
            if (IsSalesforce())
            {
                // The item's RecordTypeId is looked up first. FirstOrDefault on a missing id
                // yields a pair with a null key, which falls through to the record type flagged as
                // default. First throws when there is no default record type, no status layout
                // element or no default-closed picklist item, and the catch rethrows unchanged.
                try
                {
                    string recordId = GetValue("RecordTypeId", "string")?.ToString();
                    KeyValuePair<string, RecordType> recordType = new KeyValuePair<string, RecordType>(null, null);
                    if (!String.IsNullOrWhiteSpace(recordId))
                        recordType = MetadataProvider.GetObjectMetadata(SalesforceObjectTypes.Task).RecordTypes.FirstOrDefault(x => x.Key == recordId);
                    if (recordType.Key == null)
                        recordType = MetadataProvider.GetObjectMetadata(SalesforceObjectTypes.Task).RecordTypes.First(x => x.Value.IsDefault);
                    KeyValuePair<string, LayoutElement> statusElement = recordType.Value.Layout.First(x => x.Key == SalesforceFieldConstants.Task.StatusKey);
                    // Null counts as not closed. The status then moves to the layout's default
                    // value, or to the picklist item flagged default when that is blank, and that
                    // lookup can leave the status null.
                    if (closed.HasValue && closed.Value)
                    {
                        PicklistItem closedItem = statusElement.Value.PicklistValues.First(x => x.IsDefaultClosed);
                        SetValue(SalesforceFieldConstants.Task.StatusKey, closedItem.Value);
                        SetValue(SharedConstants.FIELD_IS_CLOSED, true);
                    }
                    else
                    {
                        string statusPicklistKey = statusElement.Value.DefaultValue?.ToString();
                        if (String.IsNullOrWhiteSpace(statusPicklistKey))
                            statusPicklistKey = statusElement.Value.PicklistValues.FirstOrDefault(x => x.IsDefault)?.Value;
                        SetValue(SalesforceFieldConstants.Task.StatusKey, statusPicklistKey);
                        SetValue(SharedConstants.FIELD_IS_CLOSED, false);
                    }
                }
                catch(Exception)
                {
                    throw;
                }
            }
            else
            {
                // Non-Salesforce tasks store the value as given, null included, with no status
                // change.
                SetValue(SharedConstants.FIELD_IS_CLOSED, closed);
            }

        }

        public string GetStatus()
        {
            return (string)this.GetFieldValue(SharedConstants.DATA_STATUS);
        }

        public override bool IsActivity()
        {
            if (this.IsSalesforce())
            {
                CxUser currentUser = ServiceInteractions.AmoRuntime.CurrentUser;
                if (currentUser == null)
                    return false;
                // A task whose sync status is pending counts regardless of owner.
                if (GetRecordSyncStatus() == RecordSyncStatus.Pending)
                    return true;//if the task was just created during "New Task" procedure
                bool? isClose = this.IsClose();
                // Closed tasks count for the user who last modified them and open tasks for their
                // owner; a blank id never matches.
                if (isClose.HasValue && isClose.Value)
                {
                    string lastModifiedById = this.GetReferenceFieldValue(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX)?.GetIdentifier();
                    return !String.IsNullOrWhiteSpace(lastModifiedById) && lastModifiedById.Equals(ServiceInteractions.AmoRuntime.CurrentUser.Id);
                }
                else
                {
                    string ownerId = this.GetReferenceFieldValue(SharedConstants.FIELD_OWNERID_VELRIRIX)?.GetIdentifier();
                    return !String.IsNullOrWhiteSpace(ownerId) && ownerId.Equals(currentUser.Id);
                }
            }
            return true;
        }

        public override string GetSubject()
        {
            // The subject is read from the FIELD_SUBJECT field and cast to string.
            return (string)this.GetFieldValue(SharedConstants.FIELD_SUBJECT);
        }

        public override string GetDescription()
        {
            // Read by the literal key "Description"; a null field gives null.
            return this.GetFieldValue("Description")?.ToString();
        }

        public override DateTime? GetTimestamp()
        {
            // Unlike notes, there is no fallback: an unset activity date yields null.
            return this.GetFieldValue(SharedConstants.FIELD_ACTIVITY_DATE, "date") as DateTime?;
        }

        /// <summary>
        /// Who is checked before what, so the list holds at most two ids in that order; an
        /// Opportunity under what is returned by GetOpportunityId instead.
        /// </summary>
        public override ArrayList GetContactIds()
        {
            ArrayList resultIdList = new ArrayList();
            ArrayList keys = new ArrayList();
            keys.Add(SharedConstants.FIELD_DATA_WHOID_VELRIRIX);
            keys.Add(SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
            foreach (var key in keys)
            {
                ReferenceObject refObj = this.GetReferenceFieldValue(key.ToString());
                if (refObj != null)
                {
                    var objectType = refObj.GetReferenceObjectType();
                    var Id = refObj.GetIdentifier();
                    if (!String.IsNullOrEmpty(Id))
                    {
                        if ("Contact".Equals(objectType) || "Account".Equals(objectType) || "Lead".Equals(objectType))
                            resultIdList.Add(Id);
                    }
                }
            }

            return resultIdList;
        }

        /// <summary>
        /// Only the what reference can supply an opportunity id; the who reference is never
        /// consulted.
        /// </summary>
        public override string GetOpportunityId()
        {
            ReferenceObject refObj = GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
            if (refObj != null)
            {
                var objectType = refObj.GetReferenceObjectType();
                var Id = refObj.GetIdentifier();
                if (!String.IsNullOrEmpty(Id) && "Opportunity".Equals(objectType))
                    return Id;
            }
            return null;
        }
    }
}
