/*
 * Packs an activity item and its tracked changes into a flat, JSON-serialisable form, and rebuilds
 * the item from that form. ConvertActivityItemToParcel records the item's type name, its JSON as a
 * string and the names of changed properties. For each tracked array it also records the added,
 * removed and updated entries as JSON arrays, and custom-field items add their field and
 * reference-field change sets. ConvertParcelToActivityItem deserialises the string and picks the
 * concrete class from the type name. It then reloads the item's JSON, starts change tracking and
 * restores the change sets, turning array entries back into objects of the class that array is
 * tracked with.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Models.ActivityItem
{
    public class ParcelActivityItem
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("original_json")]
        public string JsonString { get; set; }

        /// <summary>
        /// Names of changed properties, or null when the item reported no set.
        /// </summary>
        [JsonProperty("property_changes")]
        public string[] PropertyChanges { get; set; }

        /// <summary>
        /// Keyed by array property name. Each value is an object holding added, removed and updated
        /// JSON arrays.
        /// </summary>
        [JsonProperty("array_property_changes")]
        public Dictionary<string, JObject> ArrayPropertyChanges { get; set; }

        [JsonProperty("field_property_changes")]
        public string[] FieldPropertyChanges { get; set; }

        [JsonProperty("reference_field_property_changes")]
        public string[] ReferenceFieldPropertyChanges { get; set; }

        public static ParcelActivityItem ConvertActivityItemToParcel(VelririxActivityItem activityItem)
        {
            ParcelActivityItem parcelItem = new ParcelActivityItem
            {
                Type = activityItem.GetActivityItemType(),
                JsonString = activityItem.ToJson().ToString()
            };

            if (activityItem.GetPropertyChanges() != null)
            {
                // The set is copied into a string array so the parcel serialises it as a JSON
                // list.
                string[] arr = new string[activityItem.GetPropertyChanges().Count];
                activityItem.GetPropertyChanges().CopyTo(arr);
                parcelItem.PropertyChanges = arr;
            }

            // Always assigned, even when no array changed, so this key is always written into the
            // parcel.
            parcelItem.ArrayPropertyChanges = new Dictionary<string, JObject>();
            foreach (KeyValuePair<string, VelririxActivityArrayItemChanges> narrowParcelItem in activityItem.GetArrayPropertyChanges())
            {
                JObject jout = new JObject
                {
                    ["added"] = ConvertArrayListToJArray(narrowParcelItem.Value.Added),
                    ["removed"] = ConvertArrayListToJArray(narrowParcelItem.Value.Removed),
                    ["updated"] = ConvertArrayListToJArray(narrowParcelItem.Value.Updated)
                };

                parcelItem.ArrayPropertyChanges[narrowParcelItem.Key] = jout;
            }

            // Only custom-field items fill the two extra change lists. For other items they stay
            // null.
            VelririxCustomFieldsActivityItem customFieldsActivityItem = activityItem as VelririxCustomFieldsActivityItem;
            if (customFieldsActivityItem != null)
            {
                if (customFieldsActivityItem.GetFieldPropertyChanges() != null)
                {
                    string[] arr = new string[customFieldsActivityItem.GetFieldPropertyChanges().Count];
                    customFieldsActivityItem.GetFieldPropertyChanges().CopyTo(arr);
                    parcelItem.FieldPropertyChanges = arr;
                }

                if (customFieldsActivityItem.GetReferenceFieldPropertyChanges() != null)
                {
                    string[] arr = new string[customFieldsActivityItem.GetReferenceFieldPropertyChanges().Count];
                    customFieldsActivityItem.GetReferenceFieldPropertyChanges().CopyTo(arr);
                    parcelItem.ReferenceFieldPropertyChanges = arr;
                }
            }
            return parcelItem;
        }

        public static VelririxActivityItem ConvertParcelToActivityItem(string parcelActivityItemJsonString)
        {
            ParcelActivityItem parcelItem = JsonConvert.DeserializeObject<ParcelActivityItem>(parcelActivityItemJsonString);
            VelririxActivityItem activityItem = null;

            // Type names must match exactly, and Event maps to VelririxOriginalEvent. Any other
            // name makes the method return null below.
            switch (parcelItem.Type)
            {
                case "Task":
                    activityItem = new VelririxTask();
                    break;
                case "Log":
                    activityItem = new VelririxLog();
                    break;
                case "Note":
                    activityItem = new VelririxNote();
                    break;
                case "Event":
                    activityItem = new VelririxOriginalEvent();
                    break;
                case "MasterEvent":
                    activityItem = new VelririxMasterEvent();
                    break;
            }
            if (activityItem == null)
                return null;

            activityItem.InitWithJson(JObject.Parse(parcelItem.JsonString));
            // Tracking begins after the JSON is loaded and before the saved change sets are put
            // back onto the item.
            activityItem.BeginChangeTracking();
            if (parcelItem.PropertyChanges != null)
                activityItem.SetPropertyChanges(new HashSet<string>(parcelItem.PropertyChanges));

            Dictionary<string, VelririxActivityArrayItemChanges> dictionary = new Dictionary<string, VelririxActivityArrayItemChanges>();
            foreach (KeyValuePair<string, JObject> jArrayContainer in parcelItem.ArrayPropertyChanges)
            {
                VelririxActivityArrayItemChanges arrayChanges = new VelririxActivityArrayItemChanges();
                // The item's map of tracked array properties decides which class each JSON object
                // entry becomes, so every key in the parcel must be present in that map.
                System.Type type = activityItem.GetArrayPropertiesToTrack()[jArrayContainer.Key];
                arrayChanges.Added = ConvertJArrayToArrayList((JArray) jArrayContainer.Value["added"], type);
                arrayChanges.Removed = ConvertJArrayToArrayList((JArray) jArrayContainer.Value["removed"], type);
                arrayChanges.Updated = ConvertJArrayToArrayList((JArray) jArrayContainer.Value["updated"], type);
                dictionary[jArrayContainer.Key] = arrayChanges;
            }

            activityItem.SetArrayPropertyChanges(dictionary);

            VelririxCustomFieldsActivityItem customFieldsActivityItem = activityItem as VelririxCustomFieldsActivityItem;
            if (customFieldsActivityItem != null)
            {
                if (parcelItem.FieldPropertyChanges != null)
                    customFieldsActivityItem.SetFieldPropertyChanges(new HashSet<string>(parcelItem.FieldPropertyChanges));
                if (parcelItem.ReferenceFieldPropertyChanges != null)
                    customFieldsActivityItem.SetReferenceFieldPropertyChanges(new HashSet<string>(parcelItem.ReferenceFieldPropertyChanges));
            }

            return activityItem;
        }

        private static JArray ConvertArrayListToJArray(ArrayList list)
        {
            JArray jArray = new JArray();
            // Array items are written as their JSON. Any other entry, such as a string, is added
            // as a plain JSON value.
            foreach (object item in list)
            {
                VelririxActivityArrayItem velririxActivityArrayItem = item as VelririxActivityArrayItem;
                if (velririxActivityArrayItem != null)
                {
                    jArray.Add(velririxActivityArrayItem.ToJson());
                }
                else
                {
                    jArray.Add(item);
                }
            }
            return jArray;
        }

        private static ArrayList ConvertJArrayToArrayList(JArray jArray, System.Type type)
        {
            ArrayList list = new ArrayList();
            foreach (JToken token in jArray)
            {
                // Non-object tokens are read back as strings, matching the plain values written by
                // ConvertArrayListToJArray. For example, a JSON 5 comes back as "5".
                if (token.Type != JTokenType.Object)
                {
                    list.Add(((JValue) token).Value<string>());
                    continue;
                }

                // The class needs a parameterless constructor, because Activator.CreateInstance
                // builds the object before InitWithJson fills it.
                VelririxActivityArrayItem velririxActivityArrayItem = (VelririxActivityArrayItem) System.Activator.CreateInstance(type);
                velririxActivityArrayItem.InitWithJson((JObject) token);
                list.Add(velririxActivityArrayItem);
            }
            return list;
        }
    }
}
