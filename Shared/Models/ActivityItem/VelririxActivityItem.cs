/*
 * Holds an activity record as a string-keyed property bag that is filled from a JSON envelope and
 * written back to one. InitWithJson keeps the source JObject, then UpdateWithJson and
 * UpdateFromDataJson copy its top-level, "metadata" and "data" values into PropertyCollection.
 * ToJson rebuilds the envelope from a deep clone of that JObject through MetadataJson and
 * DataJson, so keys this class never reads are carried through. Every write goes through
 * SetProperty, which records scalar and list changes only between BeginChangeTracking and
 * StopChangeTracking. Helpers derive identifiers, source routing, deletion state and sync status
 * from the stored values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;
using Shared.Utils;

namespace Shared.Models.ActivityItem
{
	// Each subclass defines Velririx behavior for specific types of objects
	public abstract class VelririxActivityItem : IVelririxObject
	{
		/// <summary>
		/// Nullable sync flag, read by GetNeedSync and GetRecordSyncStatus, where only an explicit
		/// true counts.
		/// </summary>
		private bool? _needSync;
		/// <summary>
		/// The JObject passed to InitWithJson; ToJson, MetadataJson and DataJson deep-clone it
		/// before writing, so building output leaves it unchanged.
		/// </summary>
		protected JObject OriginalJson = null;

		// Change Tracking
		private HashSet<string> _propertyChanges;
		/// <summary>
		/// Per list-valued key, the accumulated added, removed and updated items; null together
		/// with _propertyChanges means tracking is off.
		/// </summary>
		private Dictionary<string, VelririxActivityArrayItemChanges> _arrayPropertyChanges;

		/// <summary>
		/// Supplies the current CRM source whose Id is used by the push-list helpers, IsSalesforce
		/// and SyncsWithSalesforce.
		/// </summary>
		public ISourcesProvider SourceProvider;
		public IMetadataProvider MetadataProvider;
		public IServiceInteractions ServiceInteractions;

		/// <summary>
		/// Backing store for every property; GetProperty returns null both for a missing key and
		/// for a stored null, so ToJson uses ContainsKey where the difference matters.
		/// </summary>
		protected Dictionary<string, object> PropertyCollection = new Dictionary<string, object>();
		/// <summary>
		/// Keys compared as single values in OnSetProperty; filled by BuildPropertiesToTrack when
		/// tracking begins.
		/// </summary>
		protected HashSet<string> PropertiesToTrack = new HashSet<string>();
		/// <summary>
		/// Keys whose values are diffed item by item in OnSetProperty; a key in PropertiesToTrack
		/// takes the scalar path instead.
		/// </summary>
		protected Dictionary<string, System.Type> ArrayPropertiesToTrack = new Dictionary<string, System.Type>();

		public abstract string GetActivityItemType();
		public abstract string GetSalesforceType();
		public abstract bool IsSalesforceEditable();

		public virtual string Id => throw new NotImplementedException("Must override this method");

		public virtual string ModelType => throw new NotImplementedException("Must override this method");

		public JObject GetOriginalJson()
		{
			return OriginalJson;
		}

		public HashSet<string> GetPropertyChanges()
		{
			return _propertyChanges;
		}

		public void SetPropertyChanges(HashSet<string> propertyChanges)
		{
			_propertyChanges = propertyChanges;
		}

		public Dictionary<string, VelririxActivityArrayItemChanges> GetArrayPropertyChanges()
		{
			return _arrayPropertyChanges;
		}

		public void SetArrayPropertyChanges(Dictionary<string, VelririxActivityArrayItemChanges> changes)
		{
			_arrayPropertyChanges = changes;
		}

		public HashSet<string> GetPropertiesToTrack()
		{
			return this.PropertiesToTrack;
		}

		public Dictionary<string, Type> GetArrayPropertiesToTrack()
		{
			return this.ArrayPropertiesToTrack;
		}

		public virtual void InitWithJson(JObject jObject)
		{
			// The reference is kept as given, and UpdateWithJson reads from it.
			OriginalJson = jObject;
			UpdateWithJson();
		}

		protected virtual void UpdateWithJson()
		{
			// Top-level keys are read first so that later steps can use them: the no-metadata
			// branch copies "timestamp", and MarkAsDeleted needs "id".
			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "version")) SetProperty("version", (int)OriginalJson["version"]);
			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "timestamp")) SetProperty("timestamp", DateUtils.UnixTimeMillisecondsToDateTime((long?)OriginalJson["timestamp"]));
			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "remote_id")) SetProperty("remote_id", (string)OriginalJson["remote_id"]);
			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "source_id")) SetProperty("source_id", (int)OriginalJson["source_id"]);
			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "source_type")) SetProperty("source_type", (string)OriginalJson["source_type"]);
			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "id")) SetProperty("id", (string)OriginalJson["id"]);

			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "metadata"))
			{
				JObject meta = (JObject)OriginalJson["metadata"];

				// Metadata times are milliseconds since the Unix epoch; when "created_at" is
				// absent the top-level "timestamp" is used instead.
				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "created_at")) SetProperty("created_at", DateUtils.UnixTimeMillisecondsToDateTime((long?)meta["created_at"]));
				else SetProperty("created_at", DateUtils.UnixTimeMillisecondsToDateTime((long?)OriginalJson["timestamp"]));

				// "updated_at" falls back to the top-level "timestamp" in the same way as
				// "created_at".
				SetProperty("updated_at", JsonUtils.IsKeyExistAndValueIsNotNull(meta, "updated_at") ? DateUtils.UnixTimeMillisecondsToDateTime((long?)meta["updated_at"]) : DateUtils.UnixTimeMillisecondsToDateTime((long?)OriginalJson["timestamp"]));

				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "master_id")) SetProperty("master_id", (string)meta["master_id"]);
				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "opportunity_id")) SetProperty("opportunity_id", (string)meta["opportunity_id"]);
				// The metadata key "feed_tombstone" is stored under the property name
				// "deleted_identifier", which IsDeleted and ToJson check.
				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "feed_tombstone")) SetProperty("deleted_identifier", (string)meta["feed_tombstone"]);

				// A client tombstone copies the current "id" into "deleted_identifier" through
				// MarkAsDeleted, so it relies on "id" having been read above.
				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "tombstoned_by_client") && (bool?)meta["tombstoned_by_client"] == true)
				{
					MarkAsDeleted();
				}

				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "is_activity")) SetProperty("is_activity", (bool?)meta["is_activity"]);

				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "push_to_source_ids"))
				{
					// The id lists are stored as List<int>, which is the exact type SentSourceIds,
					// IsSalesforce and the push helpers test for with "is List<int>".
					List<int> jsonList = JsonConvert.DeserializeObject<List<int>>(meta["push_to_source_ids"].ToString());
					SetProperty("push_to_source_ids", jsonList);
				}

				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "pushed_source_ids"))
				{
					List<int> jsonList = JsonConvert.DeserializeObject<List<int>>(meta["pushed_source_ids"].ToString());
					SetProperty("pushed_source_ids", jsonList);
				}

				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "unpush_from_source_ids"))
				{
					var jsonList = JsonConvert.DeserializeObject<List<int>>(meta["unpush_from_source_ids"].ToString());
					this.SetProperty("unpush_from_source_ids", jsonList);
				}

				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "salesforce_status")) SetProperty("salesforce_status", (string)meta["salesforce_status"]);
				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "salesforce_error_code")) SetProperty("salesforce_error_code", (string)meta["salesforce_error_code"]);
				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "salesforce_error_message")) SetProperty("salesforce_error_message", (string)meta["salesforce_error_message"]);
				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "salesforce_error_fields"))
				{
					// The error field array is flattened to one comma-joined string, for example
					// ["Name","Email"] becomes "Name,Email"; GetSalesforceErrorFields splits it
					// back.
					var jsonList = JsonConvert.DeserializeObject<List<string>>(meta["salesforce_error_fields"].ToString());
					SetProperty("salesforce_error_fields", string.Join(",", jsonList));
				}

				if (JsonUtils.IsKeyExistAndValueIsNotNull(meta, "salesforce_id")) SetProperty("salesforce_id", (string)meta["salesforce_id"]);
			}
			else
			{
				// Without metadata both times copy the already-stored "timestamp" property, which
				// is null when the envelope had none.
				SetProperty("modified_at", GetProperty("timestamp"));
				SetProperty("created_at", GetProperty("timestamp"));
			}

			// Subclasses extend UpdateFromDataJson to read their own "data" fields.
			if (JsonUtils.IsKeyExistAndValueIsNotNull(OriginalJson, "data"))
			{
				JObject dataJson = (JObject)OriginalJson["data"];
				UpdateFromDataJson(dataJson);
			}
		}

		protected virtual void UpdateFromDataJson(JObject dataJson)
		{
			if (JsonUtils.IsKeyExistAndValueIsNotNull(dataJson, SharedConstants.DATA_SUBJECT)) SetProperty(SharedConstants.DATA_SUBJECT, (string)dataJson[SharedConstants.DATA_SUBJECT]);
			if (JsonUtils.IsKeyExistAndValueIsNotNull(dataJson, "description")) SetProperty("description", (string)dataJson["description"]);
			if (JsonUtils.IsKeyExistAndValueIsNotNull(dataJson, "remind_at")) SetProperty("remind_at", DateUtils.UnixTimeMillisecondsToDateTime((long?)dataJson["remind_at"]));

			// These two data fields are seconds, not milliseconds, so they are multiplied by 1000
			// before conversion; 1500 seconds becomes 1500000 ms. DataJson divides by 1000 on the
			// way out.
			if (JsonUtils.IsKeyExistAndValueIsNotNull(dataJson, SharedConstants.FIELD_CREATED_DATE)) SetProperty(SharedConstants.FIELD_CREATED_DATE, DateUtils.UnixTimeMillisecondsToDateTime(((long?)dataJson[SharedConstants.FIELD_CREATED_DATE]) * 1000));
			if (JsonUtils.IsKeyExistAndValueIsNotNull(dataJson, SharedConstants.FIELD_LAST_MODIFIED_DATE)) SetProperty(SharedConstants.FIELD_LAST_MODIFIED_DATE, DateUtils.UnixTimeMillisecondsToDateTime(((long?)dataJson[SharedConstants.FIELD_LAST_MODIFIED_DATE]) * 1000));
		}

		/// <summary>
		/// Produces the full envelope from the current properties; unlike the other keys, version,
		/// remote_id and source_id are always written, as explicit JSON nulls when unset.
		/// </summary>
		public virtual JObject ToJson()
		{
			JObject jSend;
			if (OriginalJson != null) jSend = (JObject)OriginalJson.DeepClone();
			else jSend = new JObject();

			if (GetProperty("version") != null) jSend["version"] = (int)GetProperty("version");
			else jSend["version"] = JValue.CreateNull();

			if (GetProperty("remote_id") != null) jSend["remote_id"] = (string)GetProperty("remote_id");
			else jSend["remote_id"] = JValue.CreateNull();

			if (GetProperty("source_id") != null) jSend["source_id"] = (int)GetProperty("source_id");
			else jSend["source_id"] = JValue.CreateNull();

			// "source_type" and "id" are written only when the key exists in the property bag,
			// otherwise the cloned value stays.
			if (PropertyCollection.ContainsKey("source_type")) jSend["source_type"] = (string)GetProperty("source_type");
			if (PropertyCollection.ContainsKey("id")) jSend["id"] = (string)GetProperty("id");

			// "timestamp" is written only when set, so a cloned timestamp survives when the
			// property is null.
			if (GetTimestamp() != null) jSend["timestamp"] = DateUtils.DateTimeToUnixTimeMilliseconds(GetTimestamp());

			jSend["metadata"] = MetadataJson();

			// Any "deleted_identifier" key, whatever its value, makes the data section an empty
			// object instead of DataJson's output.
			if (PropertyCollection.ContainsKey("deleted_identifier")) jSend["data"] = new JObject();
			else jSend["data"] = DataJson();

			return jSend;
		}

		/// <summary>
		/// Starts from a clone of the original metadata and overwrites the keys this class owns;
		/// subclasses override the virtual getters for contact, opportunity and related ids to add
		/// those entries.
		/// </summary>
		protected virtual JObject MetadataJson()
		{
			JObject meta;
			if (OriginalJson != null && OriginalJson.ContainsKey("metadata")) meta = (JObject)OriginalJson["metadata"].DeepClone();
			else meta = new JObject();

			if (!string.IsNullOrEmpty(GetMasterId())) meta["master_id"] = GetMasterId();
			if (GetContactIds()?.Count > 0)
			{
				meta["contact_ids"] = JArray.FromObject(GetContactIds());
			}

			// This virtual getter returns null here; the stored "opportunity_id" property written
			// further down overrides whatever is set at this point.
			if (!string.IsNullOrEmpty(GetOpportunityId())) meta["opportunity_id"] = GetOpportunityId();

			if (GetRelatedIdentifiers().Count > 0)
			{
				JArray jRelated = JArray.FromObject(GetRelatedIdentifiers());
				meta["related_ids"] = jRelated;
			}

			if (GetProperty("created_at") != null) meta["created_at"] = DateUtils.DateTimeToUnixTimeMilliseconds((DateTime?)GetProperty("created_at"));
			else meta["created_at"] = JValue.CreateNull();

			if (GetProperty("updated_at") != null) meta["updated_at"] = DateUtils.DateTimeToUnixTimeMilliseconds((DateTime?)GetProperty("updated_at"));
			else meta["updated_at"] = GetProperty("created_at") is DateTime date ? DateUtils.DateTimeToUnixTimeMilliseconds(date) : ((long?)0);

			if (GetProperty("push_to_source_ids") != null)
			{
				JArray jSourceIds = JArray.FromObject(GetProperty("push_to_source_ids"));
				meta["push_to_source_ids"] = jSourceIds;
			}

			if (GetProperty("pushed_source_ids") != null)
			{
				JArray jSourceIds = JArray.FromObject(GetProperty("pushed_source_ids"));
				meta["pushed_source_ids"] = jSourceIds;
			}

			if (GetProperty("unpush_from_source_ids") != null)
			{
				var jSourceIds = JArray.FromObject(GetProperty("unpush_from_source_ids"));
				meta["unpush_from_source_ids"] = jSourceIds;
			}

			if (!string.IsNullOrEmpty((string)GetProperty("opportunity_id"))) meta["opportunity_id"] = (string)GetProperty("opportunity_id");

			// "type" and "is_activity" are always written from the overridable methods, never from
			// stored properties.
			meta["type"] = GetActivityItemType();
			meta["is_activity"] = IsActivity();

			// The tombstone is written from the current "id", not from the stored deleted
			// identifier.
			if (!string.IsNullOrEmpty((string)GetProperty("deleted_identifier"))) meta["feed_tombstone"] = (string)GetProperty("id");

			if (!string.IsNullOrEmpty(GetSalesforceStatus())) meta["salesforce_status"] = GetSalesforceStatus();
			if (!string.IsNullOrEmpty(GetSalesforceErrorCode())) meta["salesforce_error_code"] = GetSalesforceErrorCode();
			if (!string.IsNullOrEmpty(GetSalesforceErrorMessage())) meta["salesforce_error_message"] = GetSalesforceErrorMessage();
			if (GetSalesforceErrorFields() != null)
			{
				// The comma-joined string is turned back into an array here, so the output carries
				// a list as the input did.
				meta["salesforce_error_fields"] = JArray.FromObject(GetSalesforceErrorFields());
			}

			return meta;
		}

		/// <summary>
		/// Writes the shared data fields with explicit nulls for empty values; subclasses add their
		/// own fields on top of this object.
		/// </summary>
		protected virtual JObject DataJson()
		{
			JObject data;
			if (OriginalJson != null && OriginalJson.ContainsKey("data")) data = (JObject)OriginalJson["data"].DeepClone();
			else data = new JObject();

			if (!string.IsNullOrEmpty((string)GetProperty(SharedConstants.DATA_SUBJECT))) data[SharedConstants.DATA_SUBJECT] = (string)GetProperty(SharedConstants.DATA_SUBJECT);
			else data[SharedConstants.DATA_SUBJECT] = JValue.CreateNull();


			if (!string.IsNullOrEmpty((string)GetProperty("description"))) data["description"] = (string)GetProperty("description");
			else data["description"] = JValue.CreateNull();

			// This reads the property key "Id" with a capital I, separate from the lowercase "id"
			// used for the record identifier.
			if (!string.IsNullOrEmpty((string)GetProperty("Id"))) data["Id"] = (string)GetProperty("Id");
			else data["Id"] = JValue.CreateNull();

			// Milliseconds are divided by 1000 to return to seconds, mirroring the multiplication
			// in UpdateFromDataJson.
			if (GetProperty(SharedConstants.FIELD_CREATED_DATE) != null) data[SharedConstants.FIELD_CREATED_DATE] = DateUtils.DateTimeToUnixTimeMilliseconds((DateTime?)GetProperty(SharedConstants.FIELD_CREATED_DATE)) / 1000;
			else data[SharedConstants.FIELD_CREATED_DATE] = JValue.CreateNull();

			if (GetProperty(SharedConstants.FIELD_LAST_MODIFIED_DATE) != null) data[SharedConstants.FIELD_LAST_MODIFIED_DATE] = DateUtils.DateTimeToUnixTimeMilliseconds((DateTime?)GetProperty(SharedConstants.FIELD_LAST_MODIFIED_DATE)) / 1000;
			else data[SharedConstants.FIELD_LAST_MODIFIED_DATE] = JValue.CreateNull();

			return data;
		}

		public string GetDivision()
		{
			// Goes through the overridable GetValue with a data type, so subclasses that store the
			// value elsewhere are consulted.
			return GetValue("Division__s", "string")?.ToString();
		}

		/// <summary>
		/// Overridable entry points; TransferValue uses these rather than GetProperty and
		/// SetProperty, so subclass mapping applies on both items.
		/// </summary>
		public virtual object GetValue(string key)
		{
			return GetProperty(key);
		}

		public virtual object GetValue(string key, string dataType)
		{
			return GetProperty(key);
		}

		public virtual void SetValue(string key, object value)
		{
			SetProperty(key, value);
		}

		/// <summary>
		/// OnSetProperty must run before the assignment because it reads the previous value through
		/// GetProperty.
		/// </summary>
		public void SetProperty(string key, object value)
		{
			OnSetProperty(key, value);
			PropertyCollection[key] = value;
		}

		/// <summary>
		/// Records whether a write changes a tracked key; it does nothing unless
		/// BeginChangeTracking has created both change collections.
		/// </summary>
		private void OnSetProperty(string key, object newValue)
		{
			if (IsChangeTrackingEnabled())
			{
				if (PropertiesToTrack.Contains(key))
				{
					object oldValue = GetProperty(key);

					// For a scalar key only the key name is recorded, not the old or new value.
					bool areEqual = CompareUtils.CompareObjects(oldValue, newValue);

					if (!areEqual)
					{
						_propertyChanges.Add(key);
					}
				}
				else if (ArrayPropertiesToTrack.Keys.Contains(key))
				{
					// Reuses the record already held for this key so changes from several writes
					// accumulate.
					VelririxActivityArrayItemChanges changesForKey =
						_arrayPropertyChanges.ContainsKey(key) && _arrayPropertyChanges[key] != null
							? _arrayPropertyChanges[key]
							: new VelririxActivityArrayItemChanges();
					object oldValue = GetProperty(key);
					object newValue1 = newValue;


					// Values other than List<int> or ArrayList become null here and are treated as
					// an empty list.
					ArrayList oldValueArray = oldValue is List<int> oldListValue ? new ArrayList(oldListValue) : oldValue as ArrayList;
					ArrayList newValueArray = newValue1 is List<int> newListValue ? new ArrayList(newListValue) : newValue1 as ArrayList;

					if (newValueArray != null)
					{
						foreach (object newItem in newValueArray)
						{
							// Check added
							int addedItemIndex = FindIndex(oldValueArray, newItem);
							// Example: old [1,2] and new [2,3] give Added [3] here and Removed [1]
							// in the second loop below.
							if (addedItemIndex == -1)
							{
								changesForKey.Added.Add(newItem);

								// An item that comes back after being removed earlier is taken off
								// the removed list as well as added.
								int removedItemIndex = FindIndex(changesForKey.Removed, newItem);
								if (removedItemIndex > -1)
								{
									changesForKey.Removed.RemoveAt(removedItemIndex);
								}
							}
							else
							{
								// FindIndex matches array items by IsEquivalent, so an equivalent
								// item that is not Equals counts as updated, or replaces its entry
								// in Added if it was added during this tracking session.
								if (!oldValueArray[addedItemIndex].Equals(newItem))
								{
									int removedItemIndex = FindIndex(changesForKey.Added, newItem);
									if (removedItemIndex == -1)
									{
										changesForKey.Updated.Add(newItem);
									}
									else
									{
										changesForKey.Added[removedItemIndex] = newItem;
									}
								}
							}
						}
					}

					if (oldValueArray != null)
					{
						foreach (object oldItem in oldValueArray)
						{
							// A null new list makes every old item count as removed.
							if (FindIndex(newValueArray, oldItem) == -1)
							{
								changesForKey.Removed.Add(oldItem);
								// These two removals use Equals rather than IsEquivalent.
								changesForKey.Added.Remove(oldItem);
								changesForKey.Updated.Remove(oldItem);
							}
						}
					}
					// When the record for this key has no entries, nothing is stored for it.
					if ((changesForKey.Added.Count + changesForKey.Removed.Count + changesForKey.Updated.Count) == 0)
					{
						return;
					}

					_arrayPropertyChanges[key] = changesForKey;
				}
			}
		}

		/// <summary>
		/// Returns the first matching position or -1, also -1 for a null list; items of
		/// VelririxActivityArrayItem type match by IsEquivalent, everything else by Equals.
		/// </summary>
		private static int FindIndex(IList list, object target)
		{
			if (list == null)
			{
				return -1;
			}
			if (target is VelririxActivityArrayItem targetItem)
			{
				for (var i = 0; i < list.Count; i++)
				{
					// The cast assumes every element of the list is a VelririxActivityArrayItem
					// once the target is one.
					if (((VelririxActivityArrayItem)list[i]).IsEquivalent(targetItem))
					{
						return i;
					}
				}
			}
			else
			{
				for (var i = 0; i < list.Count; i++)
				{
					if (list[i].Equals(target))
					{
						return i;
					}
				}
			}
			return -1;
		}

		public object GetProperty(string key)
		{
			if (PropertyCollection.ContainsKey(key))
				return PropertyCollection[key];
			return null;
		}

		// Transfer the value of a property in this instance
		// to the target velririx item
		public bool TransferValueToItem(VelririxActivityItem activityItem, string propertyKey)
		{
			object selfValue = GetValue(propertyKey);
			return TransferValue(selfValue, activityItem, propertyKey);
		}

		/// <summary>
		/// Copies a value onto the target only when it differs and returns whether it did; the
		/// write goes through the target's SetValue and so through its own change tracking.
		/// </summary>
		public bool TransferValue(object selfValue, VelririxActivityItem targetItem, string propertyKey)
		{
			object otherValue = targetItem.GetValue(propertyKey);

			// For list keys the comparison ignores order and checks only length and membership, so
			// [1,2] and [2,1] count as identical; ArrayPropertiesToTrack is filled only once
			// BeginChangeTracking has run.
			if (ArrayPropertiesToTrack.Keys.Contains(propertyKey) && CheckIdenticalList(selfValue, otherValue))
				return false;
			// Other values use Equals, which for list types that do not override it means the same
			// instance.
			if ((selfValue == null && otherValue == null) || (selfValue != null && selfValue.Equals(otherValue)))
				return false;

			targetItem.SetValue(propertyKey, selfValue);
			return true;
		}

		/// <summary>
		/// Empty collections turn tracking on; any changes recorded so far are dropped.
		/// </summary>
		public virtual void ResetChangeTracking()
		{
			_propertyChanges = new HashSet<string>();
			_arrayPropertyChanges = new Dictionary<string, VelririxActivityArrayItemChanges>();
		}

		public void BeginChangeTracking()
		{
			// Resetting first makes IsChangeTrackingEnabled true; the build steps then fill the
			// key sets, and repeated calls add no duplicates because the sets are a HashSet and a
			// dictionary.
			ResetChangeTracking();

			BuildPropertiesToTrack();
			BuildArrayPropertiesToTrack();
		}

		public virtual void StopChangeTracking()
		{
			// Nulling either collection makes IsChangeTrackingEnabled return false, so later
			// writes record nothing.
			_propertyChanges = null;
			_arrayPropertyChanges = null;
		}

		public virtual bool IsChangeTrackingEnabled()
		{
			return _propertyChanges != null && _arrayPropertyChanges != null;
		}

		/// <summary>
		/// Subclasses override these two builders to track more keys; the key names must match the
		/// ones passed to SetProperty.
		/// </summary>
		protected virtual void BuildPropertiesToTrack()
		{
			PropertiesToTrack.Add(SharedConstants.DATA_SUBJECT);
			PropertiesToTrack.Add("description");
			PropertiesToTrack.Add("remind_at");
			PropertiesToTrack.Add("opportunity_id");
			PropertiesToTrack.Add("timestamp");
			PropertiesToTrack.Add("created_at");
			PropertiesToTrack.Add("modified_at");
			PropertiesToTrack.Add("remote_id");
			PropertiesToTrack.Add("source_id");
			PropertiesToTrack.Add("source_type");
			PropertiesToTrack.Add("id");
			PropertiesToTrack.Add("activityType");
			PropertiesToTrack.Add("deleted_identifier");
			PropertiesToTrack.Add(SharedConstants.FIELD_CREATED_DATE);
			PropertiesToTrack.Add(SharedConstants.FIELD_LAST_MODIFIED_DATE);
			PropertiesToTrack.Add("master_id");
			PropertiesToTrack.Add("salesforce_status");
			PropertiesToTrack.Add("salesforce_error_code");
			PropertiesToTrack.Add("salesforce_error_message");
			PropertiesToTrack.Add("salesforce_id");
		}

		protected virtual void BuildArrayPropertiesToTrack()
		{
			ArrayPropertiesToTrack["push_to_source_ids"] = typeof(string);
			ArrayPropertiesToTrack["pushed_source_ids"] = typeof(string);
			ArrayPropertiesToTrack["unpush_from_source_ids"] = typeof(string);
			ArrayPropertiesToTrack["contact_ids"] = typeof(string);
			ArrayPropertiesToTrack["salesforce_error_fields"] = typeof(string);
		}

		/// <summary>
		/// Pushed-to set minus unpush set: push [1,2], pushed [2,3], unpush [3] give 1 and 2.
		/// Duplicates are removed, and the order of the returned list comes from HashSet
		/// enumeration.
		/// </summary>
		public List<int> SentSourceIds()
		{
			var combinedSourceIds = new List<int>();

			if (GetProperty("push_to_source_ids") is List<int>)
			{
				var pushMetadataSourceIds = GetProperty("push_to_source_ids") as List<int>;
				combinedSourceIds.AddRange(pushMetadataSourceIds);
			}

			if (GetProperty("pushed_source_ids") is List<int>)
			{
				var pushedMetadataSourceIds = GetProperty("pushed_source_ids") as List<int>;
				combinedSourceIds.AddRange(pushedMetadataSourceIds);
			}

			var uniqueCombinedSourceIds = new HashSet<int>(combinedSourceIds);

			if (GetProperty("unpush_from_source_ids") is List<int>)
			{
				var unpushedMetadataSourceIds = GetProperty("unpush_from_source_ids") as List<int>;
				uniqueCombinedSourceIds.ExceptWith(unpushedMetadataSourceIds);
			}

			return new List<int>(uniqueCombinedSourceIds);
		}

		public virtual bool IsActivity()
		{
			return true;
		}

		public bool IsDeleted()
		{
			return !string.IsNullOrEmpty((string)GetProperty("deleted_identifier"));
		}

		public bool IsSyrivex()
		{
			return CompareUtils.CompareObjects((string)GetProperty("source_type"), "syrivex");
		}

		public bool IsSalesforce()
		{
			// Source types "salesforce" or "evlevex" count directly; otherwise the item counts
			// when the current CRM source id appears in either push list.
			var sourceType = GetProperty("source_type")?.ToString();
			if (sourceType == "salesforce" || sourceType == "evlevex")
			{
				return true;
			}

			// Without a current CRM source the id 0 is looked up in the lists.
			var crmSourceId = SourceProvider.CurrentCrmSource?.Id ?? 0;
			var pushToSourceIds = GetProperty("push_to_source_ids");
			if (pushToSourceIds != null && pushToSourceIds is List<int> && (pushToSourceIds as List<int>).Contains(crmSourceId))
			{
				return true;
			}

			var pushedSourceIds = GetProperty("pushed_source_ids");
			if (pushedSourceIds != null && pushedSourceIds is List<int> && (pushedSourceIds as List<int>).Contains(crmSourceId))
			{
				return true;
			}

			return false;
		}

		public bool IsCRM()
		{
			var sourceType = GetProperty("source_type")?.ToString();
			return "salesforce" == sourceType || "evlevex" == sourceType;
		}

		/// <summary>
		/// Loads the user once through the repository and caches it on the instance; a null result
		/// is not cached, so the next call queries again.
		/// </summary>
		public SalesforceUser GetCurrentSalesforceUser()
		{
			if (currentUser != null)
			{
				return currentUser;
			}

			// Runs the async lookup on the thread pool and blocks the caller until it finishes; a
			// failure surfaces from Wait wrapped in an AggregateException.
			var task = System.Threading.Tasks.Task.Run(async () => await ServiceInteractions.RepoFactory.GetSalesforceUserRepository().GetCurrentUser());
			task.Wait();
			currentUser = task.Result;
			return this.currentUser;
		}

		private SalesforceUser currentUser = null;

		public bool SyncsWithSalesforce()
		{
			var currentSource = SourceProvider.CurrentCrmSource;
			if (currentSource == null)
			{
				return false;
			}

			// Requires a current CRM source, then accepts either a CRM source type or that
			// source's id among SentSourceIds.
			return IsCRM() || SentSourceIds().Contains(currentSource.Id);
		}

		public void AddPushToSourceId(int sourceId)
		{
			List<int> idList;
			var pushSource = GetProperty("push_to_source_ids");
			if (pushSource != null && pushSource is List<int>)
			{
				var newList = (List<int>)pushSource;
				// A new list is built instead of changing the stored one, so OnSetProperty still
				// sees the previous list as the old value; for [4] plus 7 it records 7 as added.
				idList = new List<int>(newList);
			}
			else
			{
				idList = new List<int>();
			}

			// Adding an id that is already present still stores a fresh list, but tracking then
			// finds no item differences.
			if (!idList.Contains(sourceId))
			{
				idList.Add(sourceId);
			}

			SetProperty("push_to_source_ids", idList);
		}

		public void AddSfIdToPushToSourceId()
		{
			AddPushToSourceId(SourceProvider.CurrentCrmSource?.Id ?? 0);
		}

		public void RemoveSfIdFromPushToSourceId()
		{
			var sfId = SourceProvider.CurrentCrmSource?.Id ?? 0;

			var pushSource = GetProperty("push_to_source_ids");
			if (pushSource != null)
			{
				if (pushSource is List<int> idList)
				{
					// Copied for the same reason as in AddPushToSourceId; the property is
					// rewritten only when the id was present.
					var filteredIdList = new List<int>(idList);
					if (filteredIdList.Contains(sfId))
					{
						filteredIdList.Remove(sfId);
						SetProperty("push_to_source_ids", filteredIdList);
					}
				}
			}
		}

		public bool ContainsUnpushIds()
		{
			var unpushSource = GetProperty("unpush_from_source_ids");
			return unpushSource is List<int> && (unpushSource as List<int>).Count > 0;
		}

		public bool IsDevice()
		{
			return "device".Equals(GetProperty("source_type")?.ToString());
		}

		public void SetIsDevice()
		{
			SetProperty("source_type", "device");
		}

		public void SetSourceId(int sourceId)
		{
			// Changing the source clears "id" and rebuilds it; if "remote_id" is missing the id
			// stays null.
			SetProperty("source_id", sourceId);
			SetProperty("id", null);
			GenerateIdentifier();
		}

		public int GetSourceId()
		{
			// A missing "source_id" converts to 0.
			return Convert.ToInt32(GetProperty("source_id"));
		}

		public void SetSourceType(string sourceType)
		{
			SetProperty("source_type", sourceType);
		}

		public string GetIdentifier()
		{
			return (string)GetProperty("id");
		}

		public void SetRemoteId(string remoteId)
		{
			SetProperty("remote_id", remoteId);
			SetProperty("id", null);
			GenerateIdentifier();
		}

		public void SetRemoteId(string remoteId, int sourceId, string sourceType)
		{
			SetProperty("remote_id", remoteId);
			SetProperty("source_id", sourceId);
			SetProperty("source_type", sourceType);
			SetProperty("id", null);
			GenerateIdentifier();
		}

		public string GetRemoteId()
		{
			var value = GetProperty("remote_id");
			if (value != null && value is string)
			{
				return (string)value;
			}

			return null;
		}

		public void GenerateIdentifier()
		{
			// An identifier is built only from a positive source id and a non-empty remote id;
			// otherwise "id" keeps its current value.
			if (GetProperty("source_id") == null || Convert.ToInt32(GetProperty("source_id")) <= 0 || string.IsNullOrEmpty((string)GetProperty("remote_id"))) return;
			SetProperty("id", ModelHelper.GenerateRecordId(Convert.ToInt32(GetProperty("source_id")), (string)GetProperty("remote_id")));
		}

		public bool IsEquivalent(object item)
		{
			// Items are equivalent when their "id" values have the same string form.
			if (item is VelririxActivityItem model)
				return model.GetProperty("id").ToString().Equals(GetProperty("id").ToString());
			return false;
		}

		// Marks this item as deleted
		// Specifically, it sets deleted_identifier equal to 'id'
		public void MarkAsDeleted()
		{
			SetProperty("deleted_identifier", GetProperty("id").ToString());
		}

		public string GetDeletedIdentifier()
		{
			return GetProperty("deleted_identifier")?.ToString();
		}

		/// <summary>
		/// Always false here; it is not virtual.
		/// </summary>
		public bool IsHidden()
		{
			return false;
		}

		public void SetModifiedTimestamp(DateTime modifiedTimestamp)
		{
			SetProperty("modified_at", modifiedTimestamp);
		}

		/// <summary>
		/// Checks if the two object are Arrays and if they are equal
		/// in which case this returns true
		/// </summary>
		private bool CheckIdenticalList(object object1, object object2)
		{
			if (object1 is IList array1 && object2 is IList array2)
			{
				if (array1 == null && array2 == null) return true;
				if (array1 == null || array2 == null) return false;
				if (array1.Count != array2.Count) return false;
				foreach (var item1 in array1)
				{
					var itemFound = false;
					foreach (var item2 in array2)
					{
						if (item1.Equals(item2)) itemFound = true;
					}
					if (!itemFound) return false;
				}
				return true;
			}
			return false;
		}

		#region Misc Data
		public virtual string GetSubject()
		{
			return (string)GetProperty(SharedConstants.FIELD_DATA_SUBJECT);
		}

		public void SetSubject(string subject)
		{
			SetProperty(SharedConstants.FIELD_DATA_SUBJECT, subject);
		}

		public virtual string GetDescription()
		{
			return (string)GetProperty("description");
		}

		public void SetTimestamp(DateTime timestamp)
		{
			SetProperty("timestamp", timestamp);
		}

		public DateTime GetModifiedTimestamp()
		{
			// Prefers "modified_at" and falls back to "updated_at"; one of them must hold a
			// DateTime, since the result is unboxed to a non-nullable DateTime.
			return (DateTime)(GetProperty("modified_at") ?? GetProperty("updated_at"));
		}

		public void SetCreatedAt(DateTime createdAt)
		{
			// Both keys are set so the metadata "created_at" and the data created date written by
			// ToJson agree.
			SetProperty("created_at", createdAt);
			SetProperty(SharedConstants.FIELD_CREATED_DATE, createdAt);
		}

		public DateTime? GetCreatedAt()
		{
			return (DateTime?)GetProperty("created_at");
		}

		public virtual DateTime? GetTimestamp()
		{
			return (DateTime?)GetProperty("timestamp");
		}

		public string GetSourceType()
		{
			return (string)GetProperty("source_type");
		}

		public override string ToString()
		{
			return base.ToString();
		}

		public bool? GetNeedSync()
		{
			// Returns true only for an explicit true flag, and false for both false and null,
			// never null itself.
			return _needSync is bool && _needSync == true;
		}

		public void SetNeedSync(bool? needSync)
		{
			_needSync = needSync;
		}

		public DateTime? GetLastModifiedAt()
		{
			return (DateTime?)GetProperty(SharedConstants.FIELD_LAST_MODIFIED_DATE);
		}

		public void SetLastModifiedAt(DateTime lastModifiedAt)
		{
			SetProperty(SharedConstants.FIELD_LAST_MODIFIED_DATE, lastModifiedAt);
		}

		public virtual ArrayList GetContactIds()
		{
			return null;
		}

		public virtual string GetOpportunityId()
		{
			return null;
		}

		public virtual ArrayList GetRelatedIdentifiers()
		{
			return null;
		}

		public Int32? GetVersion()
		{
			return (Int32?)GetProperty("version");
		}

		public void UpdateLastModifiedNow()
		{
			// Uses local time; DataJson later writes it as whole seconds.
			var current = DateTime.Now;
			SetProperty(SharedConstants.FIELD_LAST_MODIFIED_DATE, current);
		}

		public string GetSalesforceId()
		{
			return (string)GetProperty("salesforce_id");
		}

		public void SetMasterId(string masterId)
		{
			SetProperty("master_id", masterId);
		}

		public string GetMasterId()
		{
			return (string)GetProperty("master_id");
		}

		public string GetSalesforceStatus()
		{
			return (string)GetProperty("salesforce_status");
		}

		/// <summary>
		/// Checks run in order: a pending sync flag wins, then a "success" status,
		/// case-insensitive. A blank or "none" status or a missing version gives None, so "error"
		/// with version 3 gives Error but "error" with no version gives None.
		/// </summary>
		public RecordSyncStatus GetRecordSyncStatus()
		{
			if (_needSync is bool && _needSync == true) return RecordSyncStatus.Pending;
			var salesforceStatus = GetSalesforceStatus();
			if (RecordSyncStatus.Success.ToString().Equals(salesforceStatus, StringComparison.InvariantCultureIgnoreCase)) return RecordSyncStatus.Success;
			if (RecordSyncStatus.None.ToString().Equals(salesforceStatus, StringComparison.InvariantCultureIgnoreCase) || string.IsNullOrWhiteSpace(salesforceStatus) || GetVersion() == null) return RecordSyncStatus.None;
			if (RecordSyncStatus.Pending.ToString().Equals(salesforceStatus, StringComparison.InvariantCultureIgnoreCase)) return RecordSyncStatus.Pending;
			if (RecordSyncStatus.Error.ToString().Equals(salesforceStatus, StringComparison.InvariantCultureIgnoreCase)) return RecordSyncStatus.Error;
			return RecordSyncStatus.None;
		}

		public string GetSalesforceErrorCode()
		{
			return (string)GetProperty("salesforce_error_code");
		}

		public string GetSalesforceErrorMessage()
		{
			return (string)GetProperty("salesforce_error_message");
		}

		public string[] GetSalesforceErrorFields()
		{
			var fieldString = (string)GetProperty("salesforce_error_fields");
			if (!string.IsNullOrWhiteSpace(fieldString))
			{
				// Empty segments are dropped, so "Name,,Email" yields two fields; a blank string
				// yields null rather than an empty array.
				return fieldString.Split(new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);
			}

			return null;
		}
		#endregion
	}
}
