using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Shared.Models.Abstract;
using Shared.Models.Model;

namespace Shared.Models.ActivityItem
{
    /// <summary>
    /// Activity item whose values live in a field collection and a reference collection, read
    /// lazily from OriginalJson "data". Keys ending in "_velririx" hold reference objects.
    /// </summary>
    public abstract class VelririxCustomFieldsActivityItem : VelririxActivityItem
    {
        /// <summary>
        /// A dictionary of the responses from Salesforce
        /// </summary>
        protected Dictionary<string, JToken> FieldCollection = new Dictionary<string, JToken>();

        protected Dictionary<string, ReferenceObject> ReferenceFieldCollection = new Dictionary<string, ReferenceObject>();

        protected HashSet<string> FieldPropertyChanges;
        protected HashSet<string> ReferenceFieldPropertyChanges;

        public override string ModelType
        {
            get
            {
                return GetSalesforceType();
            }
        }

        /// <summary>
        /// Accessor for field property changes
        /// </summary>
        public HashSet<string> GetFieldPropertyChanges()
        {
            return FieldPropertyChanges;
        }

        /// <summary>
        /// Setter for field property changes
        /// </summary>
        /// <param name="fieldPropertyChanges">Hashset to change</param>
        public void SetFieldPropertyChanges(HashSet<string> fieldPropertyChanges)
        {
            FieldPropertyChanges = fieldPropertyChanges;
        }

        /// <summary>
        /// Accessor for reference field property changes
        /// </summary>
        public HashSet<string> GetReferenceFieldPropertyChanges()
        {
            return ReferenceFieldPropertyChanges;
        }

        /// <summary>
        /// Setter for reference field property changes
        /// </summary>
        /// <param name="referenceFieldPropertyChanges">Hashset to change</param>
        public void SetReferenceFieldPropertyChanges(HashSet<string> referenceFieldPropertyChanges)
        {
            ReferenceFieldPropertyChanges = referenceFieldPropertyChanges;
        }

        /// <summary>
        /// Apply serialized data to the activity
        /// </summary>
        /// <param name="dataJson"></param>
        protected override void UpdateFromDataJson(JObject dataJson)
        {
            base.UpdateFromDataJson(dataJson);

            // Each key is applied only when present and non-null; an absent or null key leaves the
            // current reference untouched. The value must be a JSON object.
            if (dataJson.IsKeyExistAndValueIsNotNull(SharedConstants.FIELD_OWNERID_VELRIRIX))
            {
                SetReferenceFieldValue(SharedConstants.FIELD_OWNERID_VELRIRIX, ReferenceObject.FromJson((JObject)dataJson[SharedConstants.FIELD_OWNERID_VELRIRIX]));
            }

            if (dataJson.IsKeyExistAndValueIsNotNull(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX))
            {

                SetReferenceFieldValue(SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX, ReferenceObject.FromJson((JObject)dataJson[SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX]));
            }

            if (dataJson.IsKeyExistAndValueIsNotNull(SharedConstants.FIELD_CREATED_BY_VELRIRIX))
            {

                SetReferenceFieldValue(SharedConstants.FIELD_CREATED_BY_VELRIRIX, ReferenceObject.FromJson((JObject)dataJson[SharedConstants.FIELD_CREATED_BY_VELRIRIX]));
            }
        }

        /// <summary>
        /// Override Data Json and supplement with additional fields 
        /// </summary>
        /// <returns></returns>
        protected override JObject DataJson()
        {
            JObject dataJson = base.DataJson();
            // Fields are written after the base data, so a field with the same name as a base key
            // overrides it; reference fields are written last.
            foreach (string key in this.FieldCollection.Keys)
            {
                object value = this.GetFieldValue(key);
                // JToken.FromObject cannot take null, so a null value is written as an explicit
                // JSON null.
                dataJson[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }

            foreach (var key in this.ReferenceFieldCollection.Keys)
            {
                dataJson[key] = this.GetReferenceFieldValue(key)?.ToJson();
            }

            IsChangeTrackingEnabled();
            return dataJson;
        }

        /// <summary>
        /// Gets a field value from the field collection, default value is null if not found
        /// </summary>
        public object GetFieldValue(string key)
        {
            return GetFieldValue(key, null);
        }

        /// <summary>
        /// Gets a field value converted to the data type matching the given field type
        /// </summary>
        /// <returns></returns>
        public object GetFieldValue(string key, string fieldType)
        {
            return this.OnGetFieldValue(key, ModelConstants.FromFieldTypeToPropertyDataType(fieldType));
        }

        /// <summary>
        /// Pulls the value for a given field from one of our storage systems
        /// </summary>
        /// <param name="key">The field we want to find</param>
        /// <param name="type">The datatype we want the value to be converted into (if there is no converstion for the value pulled)</param>
        /// <returns></returns>
        protected object OnGetFieldValue(string key, ModelConstants.PropertyDataType type)
        {
            // The field collection always wins over OriginalJson. A key stored with a null token
            // returns null and never falls back to the original data, so storing null is how a
            // field is cleared.
            if (FieldCollection.ContainsKey(key)) //if we already have the value in our field collection
            {
                JToken jToken = FieldCollection[key];
                if (jToken == null)
                {
                    return null;
                }

                return VelririxCustomFieldsActivityItemFieldHelper.GetValueFromJToken(jToken, key, type); //tries to pulls the value from the passed datatype
            }
            else if (OriginalJson != null && OriginalJson["data"] != null && ((JObject) OriginalJson["data"]).ContainsKey(key)) //if we have the value in our Original Json
            {
                JToken value = ((JObject)OriginalJson["data"])[key];
                // Caches the raw original token, so later reads skip OriginalJson. Because
                // DataJson writes every key in FieldCollection, merely reading a field makes it
                // part of the serialized output. This cache is not recorded as a change.
                FieldCollection[key] = value;
                return VelririxCustomFieldsActivityItemFieldHelper.GetValueFromJToken(value, key, type);  //try to pull the passed datatype value
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Setter for a certain field value
        /// </summary>
        /// <param name="key">Field to set</param>
        /// <param name="value">Value to the set the field to</param>
        public virtual void SetFieldValue(string key, object value)
        {
            FieldCollection[key] = VelririxCustomFieldsActivityItemFieldHelper.SetValueToJToken(value);
            // Changes are recorded only while tracking is on; after StopChangeTracking the set is
            // null and nothing is recorded.
            FieldPropertyChanges?.Add(key);
        }

        /// <summary>
        /// Setter for a reference field value
        /// </summary>
        /// <param name="key">Reference field to set</param>
        /// <param name="value">Reference type value to the set the field to</param>
        public virtual void SetReferenceFieldValue(string key, ReferenceObject value)
        {
            ReferenceFieldCollection[key] = value;
            ReferenceFieldPropertyChanges?.Add(key);
        }

        /// <summary>
        /// Gets a reference field value from the field collection, default value is null if not found
        /// </summary>
        /// <param name="key">Reference field to get value from</param>
        /// <returns>Value to set the reference field to</returns>
        public ReferenceObject GetReferenceFieldValue(string key)
        {
            // An explicit null stored for a key returns null and hides the original value.
            // Original values are parsed again on every call rather than cached.
            if (ReferenceFieldCollection.ContainsKey(key))
            {
                return ReferenceFieldCollection[key];
            }
            else if(OriginalJson != null && OriginalJson["data"] != null && (((JObject) OriginalJson["data"]).ContainsKey(key))
                && ((JObject)OriginalJson["data"])[key].Type != JTokenType.Null) 
            {
                return ReferenceObject.FromJson((JObject)((JObject)OriginalJson["data"])[key]);
            }

            return null;
        }

        public override object GetValue(string key)
        {
            // Routing order: "source_type", then known properties, then keys ending in "_velririx"
            // as references, then everything else as plain fields.
            if (key == "source_type")
            {
                if (IsSalesforce())  //if we're retrieving Salesforce data, we need the name of the Salesforce instance
                {
                    return SourceProvider.CurrentCrmSource.SourceType;
                }

                return GetSourceType(); //otherwhwise we will have it locally
            }
            else if (PropertyCollection.ContainsKey(key))
            {
                return GetProperty(key);
            }
            else if (!key.EndsWith("_velririx"))
            {
                return GetFieldValue(key);
            }
            else
            {
                return GetReferenceFieldValue(key);
            }
        }

        public override object GetValue(string key, string dataType)
        {
            // There is no "source_type" special case here; that key takes the property or field
            // route.
            if (PropertyCollection.ContainsKey(key))
            {
                return GetProperty(key);
            }
            else if (!key.EndsWith("_velririx"))
            {
                return GetFieldValue(key, dataType);
            }
            else
            {
                return GetReferenceFieldValue(key);
            }
        }

        
        public override void SetValue(string key, object value)
        {
            // Only an int goes to the push list; any other value for this key falls through to the
            // property and field routes.
            if ("push_to_source_id" == key && value is int id)
            {
                AddPushToSourceId(id);
            }
            else if (PropertyCollection.ContainsKey(key))
            {
                SetProperty(key, value);
            }
            else
            {
                if (key.EndsWith("_velririx"))
                {
                    // A null value for a "_velririx" key is ignored and does not clear the
                    // reference; call SetReferenceFieldValue(key, null) to clear it.
                    if (value != null) //can't call a function on the null.
                    {
                        if (value is JObject jValue)
                        {
                            value = ReferenceObject.Create(jValue);
                        }

                        //if we're passed a reference object, we don't need conversion and we can just make sure its referencing obj is set correctly.
                        if (value is ReferenceObject referenceObject)
                        {
                            SetReferenceFieldValue(key, referenceObject);
                            // Setting a who-id that is a lead also clears the what-id.
                            if (SharedConstants.FIELD_DATA_WHOID_VELRIRIX.Equals(key) && referenceObject?.IsLead() == true)
                            {
                                SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX, null);
                            }
                        }

                        //If type is not reference object, convert it to what type we need.
                        if (value is CruxObject cruxObject)
                        {
                            var item = new CxLegacyReferenceable(cruxObject);
                            SetReferenceFieldValue(key, item.AsReferenceObject());
                        }
                        if (value is IReferenceable referencable)
                        {
                            SetReferenceFieldValue(key, referencable.AsReferenceObject());
                        }
                    }
                }
                else
                {
                    SetFieldValue(key, value);
                }
            }
        }

        public virtual bool CopyDataInto(VelririxActivityItem item)
        {
            return true;
        }

        #region Change Tracking
        /// <summary>
        /// Starts tracking with empty change sets, so only changes made after this call are
        /// recorded.
        /// </summary>
        public override void ResetChangeTracking()
        {
            base.ResetChangeTracking();
            FieldPropertyChanges = new HashSet<string>();
            ReferenceFieldPropertyChanges = new HashSet<string>();
        }

        /// <summary>
        /// Null sets make the ?.Add calls in the setters record nothing.
        /// </summary>
        public override void StopChangeTracking()
        {
            base.StopChangeTracking();
            FieldPropertyChanges = null;
            ReferenceFieldPropertyChanges = null;
        }

        /// <summary>
        /// Tracking counts as enabled only if the base tracking and both change sets are active.
        /// </summary>
        public override bool IsChangeTrackingEnabled()
        {
            return base.IsChangeTrackingEnabled() && FieldPropertyChanges != null && ReferenceFieldPropertyChanges != null;
        }
        #endregion

        #region Event Setters & Getters 

        /// <summary>
        /// Accessor for the RecordTypeId
        /// </summary>
        public string GetRecordTypeId()
        {
            return GetFieldValue("RecordTypeId")?.ToString();
        }

        /// <summary>
        /// Setter for the RecordTypeId
        /// </summary>
        /// <param name="recordTypeId">RecordTypeId to set</param>
        public void SetRecordTypeId(string recordTypeId)
        {
            SetFieldValue("RecordTypeId", recordTypeId);
        }


        /// <summary>
        /// Event does not track this, task must override and implement
        /// </summary>
        public override ArrayList GetContactIds()
        {
            return null;
        }

        /// <summary>
        /// Event does not track this
        /// </summary>
        public override string GetOpportunityId()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Override related identifiers to find any custom Id Arrays that will need to be handed to the data sync system
        /// </summary>
        public override ArrayList GetRelatedIdentifiers()
        {
            ArrayList ids = new ArrayList();

            ArrayList addedIds = new ArrayList();

            // Keys holding null are not added to addedIds, so a cleared reference still
            // contributes its id from OriginalJson below.
            foreach (string key in this.ReferenceFieldCollection.Keys)
            {
                if (this.ReferenceFieldCollection[key] != null)
                {
                    addedIds.Add(key);
                    ids.Add(this.ReferenceFieldCollection[key].GetIdentifier());
                }
            }

            if (OriginalJson != null && OriginalJson["data"] != null)
            {
                foreach (KeyValuePair<string, JToken> property in (JObject)OriginalJson["data"])
                {
                    if (property.Key.EndsWith("_velririx") && !addedIds.Contains(property.Key))
                    {
                        var token = property.Value;
                        if (token.Type != JTokenType.Null)
                        {
                            ReferenceObject referenceObject = ReferenceObject.FromJson((JObject)token);
                            // Only ids taken from OriginalJson are checked for duplicates. Ids
                            // from ReferenceFieldCollection and the master id are added even if
                            // already present.
                            if (referenceObject != null && !ids.Contains(referenceObject.GetIdentifier()))
                            {
                                ids.Add(referenceObject.GetIdentifier());
                            }
                        }
                    }
                }
            }

            if (!String.IsNullOrEmpty(GetMasterId()))
            {
                ids.Add(GetMasterId());
            }

            return ids;
        }

        public override bool IsSalesforceEditable()
        {
            return true;
        }

        public IList<ReferenceObject> GetAllRelatedReferenceObjects()
        {
            // Unlike GetRelatedIdentifiers, a key explicitly set to null stays in this copy, which
            // blocks its original value; the null is dropped by the final filter.
            Dictionary<string, ReferenceObject> ids = new Dictionary<string, ReferenceObject>(ReferenceFieldCollection);

            if (OriginalJson != null && OriginalJson["data"] != null)
            {
                foreach (KeyValuePair<string, JToken> property in (JObject)OriginalJson["data"])
                {
                    if (property.Key.EndsWith("_velririx") && !ids.ContainsKey(property.Key))
                    {
                        // Original entries that are not objects, or whose parsing throws, are
                        // skipped rather than failing the whole list.
                        try
                        {
                            if (property.Value is JObject value) 
                            {
                                ReferenceObject referenceObject = ReferenceObject.FromJson(value);
                                if (referenceObject != null)
                                {
                                    ids.Add(property.Key, referenceObject);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return ids.Values.Where(x => x != null).ToList();
        }
    }
}
