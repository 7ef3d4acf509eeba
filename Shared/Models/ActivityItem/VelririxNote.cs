/*
 * Represents a note activity whose data carries a body text and a parent reference.
 * UpdateFromDataJson and DataJson move those two values between the JSON data and the field
 * stores, on top of what the base class handles. The parent reference then drives GetContactIds
 * and GetOpportunityId according to its object type. GetTimestamp and IsActivity add a
 * created-date lookup and an ownership check for Salesforce notes.
 */
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Models.Concrete;
using System;
using System.Collections;
using static Shared.Models.CoreModel.Enums;

namespace Shared.Models.ActivityItem
{
    public class VelririxNote : VelririxCustomFieldsActivityItem
    {

        protected override void BuildPropertiesToTrack()
        {
            base.BuildPropertiesToTrack();
            this.PropertiesToTrack.Add("body");
        }

        protected override void UpdateFromDataJson(JObject dataJson)
        {
            base.UpdateFromDataJson(dataJson);

            // A missing or null body key casts to null, so the stored body is cleared rather than
            // kept.
            SetFieldValue("body", (string)dataJson["body"]);
            SetReferenceFieldValue(SharedConstants.FIELD_PARENTID_VELRIRIX, ReferenceObject.FromJson(dataJson[SharedConstants.FIELD_PARENTID_VELRIRIX] as JObject));
        }

        public override string GetActivityItemType()
        {
            return "Note";
        }

        public override string GetSalesforceType()
        {
            return "Note";
        }

        protected override JObject DataJson()
        {
            JObject dataJson = base.DataJson();
            if (GetFieldValue("body") != null)
                dataJson["body"] = GetFieldValue("body").ToString();

            // Both checks guard the lookup: a missing key or a null reference leaves the parent
            // key out of the output entirely instead of writing null.
            if (ReferenceFieldCollection.ContainsKey(SharedConstants.FIELD_PARENTID_VELRIRIX) && ReferenceFieldCollection[SharedConstants.FIELD_PARENTID_VELRIRIX] != null)
                dataJson[SharedConstants.FIELD_PARENTID_VELRIRIX] = ReferenceFieldCollection[SharedConstants.FIELD_PARENTID_VELRIRIX].ToJson();

            return dataJson;
        }

        public override DateTime? GetTimestamp()
        {
            var keys = new ArrayList();
            keys.Add(SharedConstants.FIELD_CREATED_DATE);
            keys.Add("CreatedAt");
            keys.Add("created_at");

            // Keys are tried in this order and the first non-null value decides the result; when
            // all three are empty the current local time is returned.
            foreach (var key in keys)
            {
                var value = GetValue((string)key);
                if (value != null) return value as DateTime?;
            }
            return DateTime.Now;
        }


        public override ArrayList GetContactIds()
        {
            ArrayList resultIdList = new ArrayList();
            ArrayList keys = new ArrayList();
            keys.Add(SharedConstants.FIELD_PARENTID_VELRIRIX);
            foreach (var key in keys)
            {
                ReferenceObject refObj = GetReferenceFieldValue((string)key);
                if (refObj != null)
                {
                    var objectType = refObj.GetReferenceObjectType();
                    var Id = refObj.GetIdentifier();
                    if (!String.IsNullOrEmpty(Id))
                    {
                        // Only Contact, Lead or Account parents count here, so the list holds at
                        // most one id. An Opportunity parent is reported by GetOpportunityId
                        // instead, and any other type by neither.
                        if ("Contact".Equals(objectType) || "Lead".Equals(objectType) || "Account".Equals(objectType))
                            resultIdList.Add(Id);
                    }
                }
            }

            return resultIdList;
        }

        public override string GetOpportunityId()
        {
            ReferenceObject refObj = GetReferenceFieldValue(SharedConstants.FIELD_PARENTID_VELRIRIX);
            if (refObj != null)
            {
                var objectType = refObj.GetReferenceObjectType();
                var Id = refObj.GetIdentifier();
                if (!String.IsNullOrEmpty(Id) && "Opportunity".Equals(objectType))
                    return Id;
            }
            return null;
        }

        public override bool IsActivity()
        {
            // Salesforce notes count as activities only when their owner reference id equals the
            // current user's id, and never when no user is present; all other notes always count.
            if (this.IsSalesforce())
            {
                CxUser currentUser = ServiceInteractions.AmoRuntime.CurrentUser;
                if (currentUser == null)
                    return false;
                string ownerId = this.GetReferenceFieldValue(SharedConstants.FIELD_OWNERID_VELRIRIX)?.GetIdentifier();
                return !String.IsNullOrWhiteSpace(ownerId) && ownerId.Equals(currentUser.Id);
            }
            return true;
        }
    }
}
