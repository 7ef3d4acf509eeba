/*
 * Models one event occurrence that points to a master event and carries a list of detached field
 * keys. A lazily built dependency map links each watched field key to the keys that depend on it.
 * While dependency tracking is switched on through SetDependencyTrackingEnabled, SetFieldValue
 * uses that map in three ways: it adds dependents to the detached list when a watched value
 * changes, removes them when the value is emptied, and copies a value to its counterpart key while
 * that counterpart is not detached. The detached list and an ignore flag round-trip through
 * DataJson and UpdateFromDataJson, and MetadataJson adds the master id.
 */
using Shared.Utils;
using System.Collections;
using System.Collections.Generic;
using System;
using Shared.Constants;
using Newtonsoft.Json.Linq;

namespace Shared.Models.ActivityItem
{
    public class VelririxOriginalEvent : VelririxCommonEvent, IVelririxOriginalActivityItem
    {
        /// <summary>
        /// Off by default, so SetFieldValue passes values straight to the base setter until
        /// SetDependencyTrackingEnabled(true) is called.
        /// </summary>
        protected bool IsDependencyTrackingEnabled;
        /// <summary>
        /// Built on first use by GetEventFieldKeyDependencyDict and then reused for the lifetime of
        /// the item.
        /// </summary>
        protected Dictionary<string, ArrayList> EventFieldKeyDependencyDict;

        protected override void BuildPropertiesToTrack()
        {
            base.BuildPropertiesToTrack();
            this.PropertiesToTrack.Add("masterItem");
        }

        protected override void BuildArrayPropertiesToTrack()
        {
            base.BuildArrayPropertiesToTrack();
            this.ArrayPropertiesToTrack["detached_fields"] = typeof(string);
        }

        protected override void UpdateFromDataJson(JObject dataJson)
        {
            base.UpdateFromDataJson(dataJson);

            // Both keys are read only when present and non-null, so an absent or null key leaves
            // the value already stored untouched.
            if (JsonUtils.IsKeyExistAndValueIsNotNull(dataJson, "detached_fields"))
                this.SetProperty("detached_fields", dataJson["detached_fields"].ToObject<ArrayList>());

            if (JsonUtils.IsKeyExistAndValueIsNotNull(dataJson, "VelririxIgnoresSyriVexComponent"))
            {
                SetProperty("VelririxIgnoresSyriVexComponent", (bool)dataJson["VelririxIgnoresSyriVexComponent"]);
            }
        }

        protected override JObject MetadataJson()
        {
            JObject json = base.MetadataJson();
            // master_id is written only when a master id is set, so items without a master carry
            // no such key.
            if (!String.IsNullOrEmpty(this.GetMasterId()))
                json["master_id"] = this.GetMasterId();

            return json;
        }

        protected override JObject DataJson()
        {
            JObject json = base.DataJson();

            ArrayList detachedFields = this.GetProperty("detached_fields") as ArrayList;
            // The key is always written, as an empty array when the list is null or empty, so
            // readers can rely on its presence.
            if (detachedFields != null && detachedFields.Count > 0)
            {
                JArray arr = new JArray();
                foreach (object _obj in detachedFields)
                {
                    arr.Add(_obj);
                }
                json["detached_fields"] = arr;
            }
            else
            {
                json["detached_fields"] = new JArray();
            }

            // The flag is written either as true or as an explicit null, never as false; a stored
            // false is emitted as null.
            if (this.GetProperty("VelririxIgnoresSyriVexComponent") != null && (bool)this.GetProperty("VelririxIgnoresSyriVexComponent"))
            {
                json["VelririxIgnoresSyriVexComponent"] = true;
            }
            else
            {
                json["VelririxIgnoresSyriVexComponent"] = JValue.CreateNull();
            }

            return json;
        }

        /// <summary>
        /// Start, end and all-day keys map to the same three dependents, so a change to any of them
        /// detaches start, end and all-day together; description, subject and location each map to
        /// one dependent.
        /// </summary>
        protected Dictionary<string, ArrayList> GetEventFieldKeyDependencyDict()
        {
            if (EventFieldKeyDependencyDict == null)
            {
                EventFieldKeyDependencyDict = new Dictionary<string, ArrayList>()
                {
                    [SharedConstants.FIELD_STARTDATETIME_VELRIRIX] = new ArrayList() { SharedConstants.FIELD_STARTDATETIME, SharedConstants.FIELD_ENDDATETIME, SharedConstants.FIELD_IS_ALL_DAY_EVENT },
                    [SharedConstants.FIELD_ENDDATETIME_VELRIRIX] = new ArrayList() { SharedConstants.FIELD_STARTDATETIME, SharedConstants.FIELD_ENDDATETIME, SharedConstants.FIELD_IS_ALL_DAY_EVENT },
                    [SharedConstants.FIELD_IS_ALL_DAY_EVENT_VELRIRIX] = new ArrayList() { SharedConstants.FIELD_STARTDATETIME, SharedConstants.FIELD_ENDDATETIME, SharedConstants.FIELD_IS_ALL_DAY_EVENT },
                    [SharedConstants.FIELD_DESCRIPTION_VELRIRIX] = new ArrayList() { SharedConstants.FIELD_DESCRIPTION },
                    [SharedConstants.FIELD_SUBJECT_VELRIRIX] = new ArrayList() { SharedConstants.FIELD_SUBJECT },
                    [SharedConstants.FIELD_LOCATION_VELRIRIX] = new ArrayList() { SharedConstants.FIELD_LOCATION }
                };
            }
            return EventFieldKeyDependencyDict;
        }

        /// <summary>
        /// Returns "Velririx" plus the given key only when that combined key is in the dependency
        /// map, otherwise null; SetFieldValue uses a non-null result to choose its first branch.
        /// </summary>
        protected string VelririxFieldKeyForSalesforceFieldKey(string salesforceFieldKey)
        {
            var velririxFieldKey = "Velririx" + salesforceFieldKey;
            if (!GetEventFieldKeyDependencyDict().ContainsKey(velririxFieldKey))
            {
                return null;
            }
            return velririxFieldKey;
        }

        /// <summary>
        /// Returns null unless the key is in the dependency map and starts with "Velririx".
        /// </summary>
        protected string SalesforceFieldKeyForVelririxFieldKey(string velririxFieldKey)
        {
            if (GetEventFieldKeyDependencyDict().ContainsKey(velririxFieldKey) && velririxFieldKey.StartsWith("Velririx"))
            {
                return velririxFieldKey.Substring(4);
            }
            return null;
        }

        protected bool IsSalesforceFieldDependentOnVelririxFieldKey(string velririxFieldKey)
        {
            if (string.IsNullOrEmpty(velririxFieldKey)) return false;
            if (!GetEventFieldKeyDependencyDict().ContainsKey(velririxFieldKey)) return false;
            return true;
        }

        /// <summary>
        /// Example with tracking on: suppose "Velririx" plus the key is the start-date map entry,
        /// and the new DateTime differs from the value stored under that entry. Start, end and
        /// all-day keys are then added to detached_fields, unless the key itself is already listed.
        /// Setting null or an empty string removes those three instead.
        /// </summary>
        public override void SetFieldValue(string key, object value)
        {
            if (!IsDependencyTrackingEnabled) {
                base.SetFieldValue(key, value);
                return;
            }
            //If Velririx
            var velririxKey = VelririxFieldKeyForSalesforceFieldKey(key);
            var detachedFields = (ArrayList)GetProperty("detached_fields");
            if (!string.IsNullOrEmpty(velririxKey))
            {
                //If Velririx field value is empty, remove all dependent salesforce field names from detachedFields
                if ((value is string && string.IsNullOrEmpty((string)value)) || value == null) {
                    if (detachedFields != null)
                    foreach (var fieldKey in GetEventFieldKeyDependencyDict()[velririxKey])
                    { 
                        detachedFields.Remove(fieldKey);
                    }
                }
                //Else if Velririx field value has changed, add all dependent salesforce field names to detachedFields
                else
                {
                    object oldVelririxValue = GetFieldValue(velririxKey);
                    // IsVelririxEqual treats a null old value as different, so a first assignment
                    // also detaches; the list is created on demand when missing.
                    if (!IsVelririxEqual(oldVelririxValue, value) && (detachedFields == null || !detachedFields.Contains(key)))
                    {
                        if (detachedFields == null)
                        {
                            detachedFields = new ArrayList();
                        }
                        detachedFields.AddRange(GetEventFieldKeyDependencyDict()[velririxKey]);
                    }
                }
            }
            //Else if Salesforce
            else {
                // Reached when the key has no "Velririx" counterpart in the map. The counterpart
                // is written through the base setter, so this override is not re-entered.
                var sfKey = SalesforceFieldKeyForVelririxFieldKey(key);
                if (!string.IsNullOrEmpty(sfKey))
                {
                    //If Velririx field value is not in detachedFields, set Salesforce counterpart value.
                    if (detachedFields == null || !detachedFields.Contains(sfKey))
                    { 
                        if (IsSalesforceFieldDependentOnVelririxFieldKey(key)) {
                            base.SetFieldValue(sfKey, value);
                        }
                    }
                }               
            }
            //Write back value to detachedFields to SetProperty
            SetProperty("detached_fields", detachedFields);
            // The detached list, possibly newly created, is written back just above, and the
            // requested key itself is always stored last, whichever branch ran.
            base.SetFieldValue(key, value);
        }

        public override string GetActivityItemType()
        {
            return "Event";
        }

        public override string GetSalesforceType()
        {
            return "Event";
        }

        public VelririxMasterEvent GetMasterEvent()
        {
            // The stored masterItem is cast back; null is returned when no masterItem value is
            // stored.
            if (this.GetProperty("masterItem") != null)
                return (VelririxMasterEvent)this.GetProperty("masterItem");
            return null;
        }

        public void SetMasterEvent(VelririxMasterEvent masterEvent)
        {
            // masterEvent must be non-null, since its identifier is read first; the id and the
            // object are stored as separate properties.
            this.SetProperty("master_id", masterEvent.GetIdentifier());
            this.SetProperty("masterItem", masterEvent);
        }

        protected bool IsVelririxEqual(object obj1, object obj2)
        {
            // Equal only when both are non-null, of the same runtime type and Equals agrees. So an
            // int 1 and a long 1 differ, and null never equals anything, not even null.
            return obj1 != null && obj2 != null && obj1.GetType() == obj2.GetType() && obj1.Equals(obj2);
        }

        public override JObject ToJson()
        {
            // Subject and description are stripped from the data object after the base serializes
            // it; the null-conditional calls tolerate a missing data object.
            JObject jsonData = base.ToJson();
            JObject dataObj = (JObject)jsonData["data"];
            dataObj?.Property("subject")?.Remove();
            dataObj?.Property("description")?.Remove();
            return jsonData;
        }
        

        public override bool IsSalesforceEditable()
        {
            // Checks run in order and the first one that applies returns false: a registered
            // source of type "salesforce", an item that does not sync with Salesforce, or a
            // recurring Salesforce item.
            if (SourceProvider.GetSourceByType("salesforce") != null)
            {
                return false;
            }
            if (!this.SyncsWithSalesforce())
            {
                return false;
            }
            if (this.IsSalesforceRecurring())
            {
                return false;
            }
            return true;
        }

        public void SetDependencyTrackingEnabled(bool isDependencyTrackingEnabled)
        {
            this.IsDependencyTrackingEnabled = isDependencyTrackingEnabled;
        }

        public ArrayList GetDetachedFieldKeys()
        {
            // Direct cast of the stored property; the caller receives whatever list SetFieldValue
            // or UpdateFromDataJson last stored.
            return (ArrayList)this.GetProperty("detached_fields");
        }

        public override bool IsMaster()
        {
            return false;
        }

        public IVelririxMasterActivityItem GetMasterItem()
        {
            return this.GetMasterEvent();
        }
    }
}
