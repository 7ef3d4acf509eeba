/*
 * Turns a log activity into JSON and back, and answers questions about it that depend on its who
 * and what references. On read, UpdateFromDataJson lets the base class take the owner and
 * modified/created-by references, then loads who, what and ActivityDate. ActivityDate travels as
 * Unix seconds in the JSON. On write, DataJson always emits who, what and ActivityDate, and drops
 * description. GetContactIds, GetOpportunityId and IsActivity only read the references through
 * GetReferenceFieldValue, which falls back to OriginalJson when a key was never set.
 */
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Utils;
using System;
using System.Collections;
using Shared.Models.Concrete;

namespace Shared.Models.ActivityItem
{
    public class VelririxLog : VelririxCustomFieldsActivityItem
    {
        /// <summary>
        /// Which properties are watched for changes
        /// </summary>
        protected override void BuildPropertiesToTrack()
        {
            // The base list is built first, so the two removals can drop entries the base added;
            // timestamp is tracked here instead of subject and description.
            base.BuildPropertiesToTrack();
            PropertiesToTrack.Add("timestamp");
            PropertiesToTrack.Remove("subject");
            PropertiesToTrack.Remove("description");
        }

        /// <summary>
        /// Apply serialized data to the activity
        /// </summary>
        /// <param name="dataJson"></param>
        protected override void UpdateFromDataJson(JObject dataJson)
        {
            base.UpdateFromDataJson(dataJson);

            // Only a key that is present is applied. An explicit JSON null stores null in the
            // collection, which then hides any value in OriginalJson. A missing key leaves the
            // collection as it was.
            if (dataJson.TryGetValue((SharedConstants.FIELD_DATA_WHOID_VELRIRIX), out JToken whoToken))
            {
                SetReferenceFieldValue((SharedConstants.FIELD_DATA_WHOID_VELRIRIX), whoToken.Type == JTokenType.Null ? null : ReferenceObject.FromJson((JObject)whoToken));
            }

            if (dataJson.TryGetValue((SharedConstants.FIELD_DATA_WHATID_VELRIRIX), out JToken whatToken))
            {
                SetReferenceFieldValue((SharedConstants.FIELD_DATA_WHATID_VELRIRIX), whatToken.Type == JTokenType.Null ? null : ReferenceObject.FromJson((JObject)whatToken));
            }

            // Incoming ActivityDate is in seconds and is scaled to milliseconds for the converter,
            // e.g. 90 becomes 90000. A missing key becomes a null long?, and the product stays
            // null. This runs on every call, so ActivityDate is recorded as changed whenever
            // tracking is on.
            SetFieldValue("ActivityDate", DateUtils.UnixTimeMillisecondsToDateTime((long?)dataJson["ActivityDate"] * 1000));
        }

        public override string GetActivityItemType()
        {
            return "Log";
        }

        public override string GetSalesforceType()
        {
            return "Log";
        }


        protected override JObject DataJson()
        {
            JObject dataJson = base.DataJson();

            //not possible to do SetFieldValue("Description" null) becuase with new fields responses we can differentiate
            //no response for description was returned vs a description of null
            dataJson.Remove("description");

            if (ReferenceFieldCollection.ContainsKey(SharedConstants.FIELD_DATA_WHOID_VELRIRIX) && ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] != null)
            {
                // Unlike GetReferenceFieldValue, this reads only the collection. A reference held
                // only in OriginalJson is therefore written as null, and so is one that was never
                // set.
                dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] = ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHOID_VELRIRIX].ToJson();
            }
            else
            {
                dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] = JValue.CreateNull();
            }

            if (ReferenceFieldCollection.ContainsKey(SharedConstants.FIELD_DATA_WHATID_VELRIRIX) && ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] != null)
            {
                dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] = ReferenceFieldCollection[SharedConstants.FIELD_DATA_WHATID_VELRIRIX].ToJson();
            }
            else
            {
                dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] = JValue.CreateNull();
            }

            // When ActivityDate has a value, it is converted to UTC and the millisecond count is
            // divided by 1000, giving seconds again to match the scaling done on read. Without a
            // value, the current time is written, so the output never lacks an ActivityDate.
            if (GetFieldValue("ActivityDate") != null)
            {
                dataJson["ActivityDate"] = DateUtils.DateTimeToUnixTimeMilliseconds(((DateTime)GetFieldValue("ActivityDate", "date")).ToUniversalTime()) / 1000;
            }
            else
            {
                dataJson["ActivityDate"] = DateUtils.DateTimeToUnixTimeMilliseconds(DateTime.Now.ToUniversalTime()) / 1000;
            }

            return dataJson;
        }

        public override string GetSubject()
        {
            // Direct casts; a stored value that is not a string would throw here rather than be
            // converted.
            return (string)GetFieldValue(SharedConstants.FIELD_SUBJECT);
        }

        public override string GetDescription()
        {
            return (string)GetFieldValue("Description");
        }

        public override DateTime? GetTimestamp()
        {
            return (DateTime?)GetFieldValue("ActivityDate", "date");
        }

        public override ArrayList GetContactIds()
        {
            ArrayList contactIds = new ArrayList();

            // Both who and what are scanned, so one log can yield up to two ids. Duplicates are
            // not removed, and an empty list comes back when neither field qualifies.
            ArrayList watchFields = new ArrayList { SharedConstants.FIELD_DATA_WHOID_VELRIRIX, SharedConstants.FIELD_DATA_WHATID_VELRIRIX };

            //Pull the Ids out of each of the fields attempting to find everything that is a contact
            foreach (string key in watchFields)
            {
                var referenceObject = GetReferenceFieldValue(key);
                if (referenceObject != null)
                {
                    string referenceObjectType = referenceObject.GetReferenceObjectType();
                    string id = referenceObject.GetIdentifier();

                    if (!String.IsNullOrEmpty(id))
                    {
                        //If the id is a contact or lead, we will need to get its ID to save to detail ids
                        if ("Contact".Equals(referenceObjectType) || "Lead".Equals(referenceObjectType) || "Account".Equals(referenceObjectType))
                        {
                            contactIds.Add(id);
                        }
                    }
                }
            }

            return contactIds;
        }

        /// <summary>
        /// Returns the id of the related opportunity, if the what-id references one
        /// </summary>
        public override string GetOpportunityId()
        {
            ReferenceObject referenceObject = GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX);

            if (referenceObject != null)
            {
                string referenceObjectType = referenceObject.GetReferenceObjectType();
                string id = referenceObject.GetIdentifier();

                if (!String.IsNullOrEmpty(id))
                {
                    // Only the what field is checked, and only an Opportunity reference with a
                    // non-empty id is returned.
                    if ("Opportunity".Equals(referenceObjectType))
                    {
                        return id;
                    }
                }
            }
            return null;
        }

        public override bool IsActivity()
        {
            CxUser currentUser = ServiceInteractions.AmoRuntime.CurrentUser;
            // With no signed-in user, nothing counts as the user's own activity.
            if (currentUser == null)
            {
                return false;
            }

            string lastModifiedById = GetReferenceFieldValue(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX)?.GetIdentifier();
            // Last-modified-by wins whenever it is present. For example, a log modified by someone
            // else but created by the current user returns false. Created-by is consulted only
            // when last-modified-by is missing or blank.
            if (!string.IsNullOrWhiteSpace(lastModifiedById))
            {
                return lastModifiedById.Equals(currentUser.Id);
            }

            string createdById = GetReferenceFieldValue(SharedConstants.FIELD_CREATED_BY_VELRIRIX)?.GetIdentifier();
            return !string.IsNullOrWhiteSpace(createdById) && createdById.Equals(currentUser.Id);
        }
    }
}
