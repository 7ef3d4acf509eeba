using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Data.Repository.Service.Converters;
using Shared.Models.ActivityItem;
using Shared.Utils;
using NorvoRo;

namespace Shared.Data
{
    public class ActivityItemQueue
    {
        private readonly Subject<ActivityItemChangeSet> _changeSetListener = new Subject<ActivityItemChangeSet>();

        private readonly IDisposable _activityItemQueueSubscriber;

        /// <summary>
        /// Activity Item types for which we need to update the LastModifiedDateTime
        /// </summary>
        private readonly HashSet<string> _updateLastModifiedDateTimeTypes = new HashSet<string>() { "Log", "Task", "Note", "Event" };

        private IVelririxLogger _logger;

        /// <summary>
        /// Built with no dependencies. SourceProvider, MetadataProvider, ServiceInteractions and
        /// DbContextGenerator must be set before the first Update.
        /// </summary>
        public static ActivityItemQueue Instance { get; } = new ActivityItemQueue();

        /// <summary>
        /// Dependency provider for accessing the business layer
        /// </summary>
        public ISourcesProvider SourceProvider;

        /// <summary>
        /// Dependency provider for accessing metadata defined on the business layer
        /// </summary>
        public IMetadataProvider MetadataProvider;

        /// <summary>
        /// Dependency provider related to services that are provided to data
        /// </summary>
        public IServiceInteractions ServiceInteractions;

        /// <summary>
        /// Returns a new context for retrieving database objects
        /// </summary>
        public Func<IContentDbContext> DbContextGenerator { get; set; }

        /// <summary>
        /// Sole constructor
        /// </summary>
        public ActivityItemQueue()
        {
            // Subject delivers on the caller's thread, so Update returns only once the change set
            // has been merged and saved. This error callback only runs for errors signalled
            // through the subject itself; an exception thrown while merging goes back to whoever
            // called Update.
            _activityItemQueueSubscriber = _changeSetListener.Subscribe(UpdateOnActivityItemQueueForChangeSet, exception => { });
        }

        /// <summary>
        /// Updates the activity item queue with the change set
        /// </summary>
        /// <param name="changeSet">Change set describing updates to apply to the queue</param>
        public void Update(ActivityItemChangeSet changeSet)
        {
            _changeSetListener.OnNext(changeSet);
        }


        /// <summary>
        /// Updates the activity item queue with the parcel change set
        /// </summary>
        /// <param name="changeSet">Change set describing updates to apply to the queue</param>
        public void Update(ParcelActivityItemChangeSet changeSet)
        {
            var convertedChangeSetList = new ArrayList();
            // Each JSON entry is turned back into text for the converter, and the list keeps the
            // parcel order.
            foreach (var jObject in changeSet.ParcelActivityItemJArray)
            {
                convertedChangeSetList.Add(
                    ParcelActivityItem.ConvertParcelToActivityItem(jObject.ToString())
                );
            }

            // Converted items keep the parcel change set's SyncSource, so the same merge rules
            // apply to them.
            var activityItemChangeSet = new ActivityItemChangeSet(changeSet.SyncSource, convertedChangeSetList);
            _changeSetListener.OnNext(activityItemChangeSet);
        }

        /// <summary>
        /// Stops the activity item queue
        /// </summary>
        public void StopActivityItemQueue()
        {
            // After disposal the subject has no subscriber, so later Update calls are dropped
            // without any error.
            _activityItemQueueSubscriber?.Dispose();
        }

        /// <summary>
        /// Determines if the target item can be merged with the frozen activity item
        /// </summary>
        /// <param name="source">Source of the merge</param>
        /// <param name="item">Target item in a change set</param>
        /// <param name="frozenItem">Found frozen item in the database</param>
        /// <returns>true if the change can be accepted, otherwise false</returns>
        private bool CanMerge(SyncSource source, VelririxActivityItem item, VelririxActivityItem frozenItem)
        {
            if (frozenItem != null)
            {
                var mergePolicy = MergePolicyForSyncSource(source);
                // Only UserEdit has the OverwriteChanges policy, so a user edit cannot bring back
                // a stored deleted item. CUDL sources use OverwriteAll and are not stopped here.
                if (frozenItem.IsDeleted() && !item.IsDeleted() && mergePolicy == MergePolicy.OverwriteChanges)
                {
                    // no resurrecting a dead item by merging with something else
                    return false;
                }


                //check that CUDL's data is not out-of-date
                var remoteType = RemoteSyncType(source);
                // A stored item with local changes waiting to sync is not overwritten by incoming
                // CUDL data.
                if (frozenItem.GetNeedSync() == true && remoteType == SyncRemoteType.ReceiveFullData)
                {
                    //a dirty frozenItem that needed sync should not be overwritten by a result from
                    //CUDL.  this means the data that CUDL is getting returned is out-of-date, so, skip
                    return false;
                }

                // This check only matters when sending CUDL data out and the stored copy is still
                // marked as needing sync.
                if (frozenItem.GetNeedSync() == true && remoteType == SyncRemoteType.SendData)
                {
                    //check that the item we're sending isn't out of date
                    //we only want to send out what we have only if it is newer than what the backend already has
                    //NOTE: this is only used by CUDL to Salesforce.  not related to CUDL to CUDL syncs.
                    if (frozenItem.GetLastModifiedAt() != null)
                    {
                        if (item.GetLastModifiedAt() != null)
                        {
                            //if our stored item is newer, sync that one over to backend
                            //convert them to unix milliseconds so we can compare them numerically
                            long? storedLMA = DateUtils.DateTimeToUnixTimeMilliseconds(frozenItem.GetLastModifiedAt());
                            long? sendingLMA = DateUtils.DateTimeToUnixTimeMilliseconds(item.GetLastModifiedAt());
                            // Both sides are non-null here. With stored 1700000000500 and sending
                            // 1700000000000 the item is dropped; equal times keep it.
                            if (storedLMA > sendingLMA)
                            {
                                //CUDL has data not out-of-date.  but, we're also trying to send it.  this is probably a modified local item.
                                //no need to send it
                                return false;
                            }
                        }
                    }
                }

                // Equal versions are also rejected, so only a strictly higher incoming version
                // gets through. With stored 5, incoming 5 is skipped and incoming 6 is merged. If
                // either version is null the check is skipped and the item is accepted.
                if (remoteType == SyncRemoteType.ReceiveFullData)
                {
                    //local data is newer than remote data for an update from CUDL, 
                    //so skip this result, since it shouldn't have been overwriting
                    if (item.GetVersion() != null && frozenItem.GetVersion() != null && frozenItem.GetVersion() >= item.GetVersion())
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Merges the set of change set items with the frozen items in the database
        /// </summary>
        /// <param name="source">Source of the merge</param>
        /// <param name="itemToMergeList">List of activity items to merge</param>
        /// <param name="frozenActivityItemDict">Collection of frozen activity items mapped by their identifier</param>
        private void Merge(SyncSource source, ArrayList itemToMergeList, Dictionary<string, VelririxActivityItem> frozenActivityItemDict)
        {
            //get the current time to be used for updating modified
            var currentTime = DateTime.Now;

            var mergePolicy = MergePolicyForSyncSource(source);
            var remoteType = RemoteSyncType(source);

            var updatedItemList = new ArrayList();
            var insertedItemList = new ArrayList();

            // This runs before the merge loop, so both inserted and merged items carry the new
            // time and the cleared error fields.
            if (source == SyncSource.UserEdit)
            {
                foreach (VelririxActivityItem itemToMerge in itemToMergeList)
                {
                    if (itemToMerge.IsSalesforce())
                    {
                        //update LastModifiedDateTime for Log or Task or Note
                        if (_updateLastModifiedDateTimeTypes.Contains(itemToMerge.GetActivityItemType()))
                        {
                            // Only Salesforce items whose type is in
                            // _updateLastModifiedDateTimeTypes are stamped. Type names are
                            // compared case-sensitively.
                            itemToMerge.SetValue(SharedConstants.FIELD_LAST_MODIFIED_DATE, currentTime);
                        }

                        //any time the user edits an item, clear any previous error codes
                        //so, they will be in sync with this new edit

                        itemToMerge.SetProperty("salesforce_error_code", null);
                        itemToMerge.SetProperty("salesforce_error_message", null);
                        itemToMerge.SetProperty("salesforce_error_fields", null);
                    }
                }
            }

            // Keyed by identifier, and the first entry recorded for an id is kept. The whole
            // change set produces at most one DataModifiedEvent.
            var modifications = new Dictionary<string, DataModifiedEvent.ModifiedItem>();

            foreach (VelririxActivityItem item in itemToMergeList)
            {
                // A missing key yields the default pair, so itemFound is null and the item is
                // treated as new.
                VelririxActivityItem itemFound = frozenActivityItemDict.FirstOrDefault(e => e.Key == item.GetIdentifier()).Value;
                if (itemFound == null)
                {
                    //make sure we have a last modified/created otherwise syncing to Salesforce won't work
                    if (item.GetLastModifiedAt() == null)
                    {
                        item.SetLastModifiedAt(currentTime);
                    }
                    if (item.GetCreatedAt() == null)
                    {
                        item.SetCreatedAt(currentTime);
                    }

                    if (NeedSyncForSyncRemoteType(remoteType, item))
                    {
                        item.SetNeedSync(true);
                    }

                    InsertNewItem(item, modifications);
                    insertedItemList.Add(item);
                    // Clears any relationship rows left under this identifier before adding the
                    // new ones, so rows are not duplicated.
                    DeleteRelationshipRecordsByIdentifier(item.GetIdentifier());
                    InsertNewRelationshipFromActivityItem(item);
                    continue;
                }

                //update links manually since these aren't done by default
                if (itemFound.SourceProvider == null)
                {
                    // Items read from the database may lack providers, and merging needs them set.
                    itemFound.SourceProvider = SourceProvider;
                }

                if (itemFound.MetadataProvider == null)
                {
                    itemFound.MetadataProvider = MetadataProvider;
                }
                
                VelririxActivityItem itemToUpdate = null;
                VelririxActivityItem itemToMerge = item;

                // The incoming item replaces the stored one entirely; the stored values in
                // itemFound are not carried over.
                if (mergePolicy == MergePolicy.OverwriteAll)
                {
                    //make sure we have a last modified otherwise syncing to Salesforce won't work
                    if (item.GetLastModifiedAt() == null)
                    {
                        item.SetLastModifiedAt(currentTime);
                    }

                    itemToUpdate = item;

                    DeleteRelationshipRecordsByIdentifier(item.GetIdentifier());
                    InsertNewRelationshipFromActivityItem(item);

                    //if the item being added to core has a property that says it is hidden, it means
                    //that the item was hidden via delta sync from SFDC and we need to signal a "delete"
                    //on that item for the views.
                    NotifyForHidden(item, modifications);
                }
                else if (mergePolicy == MergePolicy.OverwriteChanges)
                {
                    //if we're merging, it means there is a difference between incoming source
                    //and the local database.  for important flags like needsSync, it should be true.
                    //so, we re-check if we should 'need sync' in the merged database.

                    itemFound.BeginChangeTracking();

                    // A stored deleted item takes no merged properties and is never written back.
                    // Only one Delete notification is recorded per identifier.
                    if (itemFound.IsDeleted())
                    {
                        if (modifications.ContainsKey(itemFound.GetIdentifier()))
                        {
                            continue;
                        }

                        modifications.Add(itemFound.GetIdentifier(), new DataModifiedEvent.ModifiedItem() { Id = itemFound.GetIdentifier(), Type = itemFound.GetActivityItemType(), Modification = DataModifiedEvent.ModificationType.Delete });
                        continue;
                    }

                    if (itemToMerge.GetPropertyChanges() != null)
                    {
                        foreach (string propKey in itemToMerge.GetPropertyChanges())
                        {
                            itemFound.SetProperty(propKey, itemToMerge.GetProperty(propKey));
                        }
                    }

                    //if there are array-based property changes, these need special update handling
                    if (itemToMerge.GetArrayPropertyChanges() != null)
                    {
                        foreach (string propKey in itemToMerge.GetArrayPropertyChanges().Keys)
                        {
                            VelririxActivityArrayItemChanges arrayChanges = itemToMerge.GetArrayPropertyChanges()[propKey];

                            //load up the existing array
                            ArrayList updatedArray;
                            object existingProp = itemFound.GetProperty(propKey);

                            // Only a missing value, an ArrayList or a List<int> can be merged. Any
                            // other type throws, and that ends the rest of the change set; items
                            // already handled stay saved because each one is committed on its own.
                            switch (existingProp)
                            {
                                case null:
                                    updatedArray = new ArrayList();
                                    break;
                                case ArrayList list:
                                    // The copy is edited, and the stored item only sees the result
                                    // through SetProperty below. The clone is shallow, so the
                                    // elements themselves are shared.
                                    updatedArray = (ArrayList)list.Clone();
                                    break;
                                case List<int> listInt:
                                    updatedArray = new ArrayList(listInt);
                                    break;
                                default:
                                    throw new ArgumentException("Unexpected data type for array property", nameof(propKey));
                            }


                            // The order is add, then remove, then update. For example, [A,B,C]
                            // with added [B'], removed [C] and updated [A'] gives [A,C,B'], then
                            // [A,B'], then [A',B']. An object listed in both Added and Removed
                            // ends up removed.
                            var addedArray = arrayChanges.Added;
                            var removedArray = arrayChanges.Removed;
                            var updatedIndexArray = arrayChanges.Updated;

                            //insert/append "added" (note: pre-existing objects get repositioned to end)
                            foreach (object objToInsert in addedArray)
                            {
                                int findIndex = FindIndex(updatedArray, objToInsert);

                                if (findIndex == -1)
                                {
                                    //not found, simply append
                                    updatedArray.Add(objToInsert);
                                }
                                else
                                {
                                    //found an object with the same id, remove then append - result, latest in array
                                    updatedArray.RemoveAt(findIndex);
                                    updatedArray.Add(objToInsert);
                                }
                            }

                            //remove any removed
                            foreach (object objToRemove in removedArray)
                            {
                                int findIndex = FindIndex(updatedArray, objToRemove);

                                if (findIndex != -1)
                                {
                                    updatedArray.RemoveAt(findIndex);
                                }
                            }

                            //update any updated - keep the array's order
                            foreach (object objToUpdate in updatedIndexArray)
                            {
                                int findIndex = FindIndex(updatedArray, objToUpdate);

                                if (findIndex != -1)
                                {
                                    updatedArray[findIndex] = objToUpdate;
                                }
                            }

                            //set the new array
                            itemFound.SetProperty(propKey, updatedArray);
                        }
                    }


                    //handle special CustomField updates after normal property updates
                    if (item is VelririxCustomFieldsActivityItem itemToMergeFields && itemFound is VelririxCustomFieldsActivityItem itemFoundFields)
                    {
                        foreach (string fieldPropKey in itemToMergeFields.GetFieldPropertyChanges())
                        {
                            itemFoundFields.SetFieldValue(fieldPropKey, itemToMergeFields.GetFieldValue(fieldPropKey));
                        }

                        foreach (string referenceFieldPropKey in itemToMergeFields.GetReferenceFieldPropertyChanges())
                        {
                            itemFoundFields.SetReferenceFieldValue(referenceFieldPropKey, itemToMergeFields.GetReferenceFieldValue(referenceFieldPropKey));
                        }
                    }

                    itemToUpdate = itemFound;
                    updatedItemList.Add(itemFound);
                    
                    // Relationship rows are rebuilt from the incoming item's related identifiers,
                    // not from the merged stored item.
                    DeleteRelationshipRecordsByIdentifier(item.GetIdentifier());
                    InsertNewRelationshipFromActivityItem(item);
                }

                // Stays null when the merge policy is Unknown (source None or an unlisted source).
                // Such items are left untouched when they already exist, but new ones are still
                // inserted above.
                if (itemToUpdate != null)
                {
                    // The flag is only ever set here, never cleared, and only for UserEdit
                    // (MarkNeedsSync).
                    if (NeedSyncForSyncRemoteType(remoteType, itemToUpdate))
                    {
                        itemToUpdate.SetNeedSync(true);
                    }

                    UpdateItem(itemToUpdate, modifications);
                }
            }

            if (modifications.Count > 0)
            {
                //notify modifications for the UI to update
                ServiceInteractions.AppEvents.NotifyEvent(new DataModifiedEvent(modifications.Values.ToArray()));
            }
        }

        /// <summary>
        /// Must run before UpdateItem for the same item. UpdateItem only adds an entry when the
        /// identifier is absent, so this Delete entry takes precedence over the Update entry.
        /// </summary>
        private void NotifyForHidden(VelririxActivityItem activityItem, Dictionary<string, DataModifiedEvent.ModifiedItem> modifications)
        {
            var isDeletedViaDeletionDetection = false;
            string itemIdentifier = activityItem.GetIdentifier();

            if (activityItem is VelririxCommonEvent velririxCEActivity && velririxCEActivity.GetValue("ios:deletion_detection_count") != null)
            {
                //this was deleted through delta sync
                isDeletedViaDeletionDetection = true;
            }

            if (isDeletedViaDeletionDetection)
            {
                modifications.Add(itemIdentifier, new DataModifiedEvent.ModifiedItem() { Id = itemIdentifier, Type = activityItem.GetActivityItemType(), Modification = DataModifiedEvent.ModificationType.Delete });
            }
        }

        /// <summary>
        /// The result depends on remoteType alone.
        /// </summary>
        private bool NeedSyncForSyncRemoteType(SyncRemoteType remoteType, VelririxActivityItem item)
        {
            switch (remoteType)
            {
                case SyncRemoteType.MarkNeedsSync:
                    return true;
                case SyncRemoteType.SendData:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines the merge policy for a given source
        /// </summary>
        /// <param name="source">Source related to the change set</param>
        /// <returns>Merge policy associated with the given source</returns>
        private MergePolicy MergePolicyForSyncSource(SyncSource source)
        {
            switch (source)
            {
                case SyncSource.None:
                    return MergePolicy.Unknown;
                case SyncSource.CudlOut:
                case SyncSource.CudlIn:
                    return MergePolicy.OverwriteAll;
                case SyncSource.UserEdit:
                    return MergePolicy.OverwriteChanges;
                default:
                    return MergePolicy.Unknown;
            }
        }

        /// <summary>
        /// Extracts a remote sync status for the given set of activity items
        /// </summary>
        /// <param name="source">Source related to the change set</param>
        /// <returns>Syncing type associated with this request</returns>
        private SyncRemoteType RemoteSyncType(SyncSource source)
        {
            switch (source)
            {
                case SyncSource.None:
                    return SyncRemoteType.Ignored;
                case SyncSource.CudlIn:
                    return SyncRemoteType.ReceiveFullData;
                case SyncSource.CudlOut:
                    return SyncRemoteType.SendData;
                case SyncSource.UserEdit:
                    return SyncRemoteType.MarkNeedsSync;
                default:
                    return SyncRemoteType.Ignored;
            }
        }

        /// <summary>
        /// Array items are matched by IsEquivalent and everything else by Equals. Returns -1 when
        /// the list is null or nothing matches.
        /// </summary>
        private int FindIndex(ArrayList list, object target)
        {
            var outIndex = -1;

            if (list != null)
            {
                if (target is VelririxActivityArrayItem itemTarget)
                {
                    for (var forIndex = 0; forIndex < list.Count; ++forIndex)
                    {
                        if (((VelririxActivityArrayItem)list[forIndex]).IsEquivalent(itemTarget))
                        {
                            outIndex = forIndex;
                            break;
                        }
                    }
                }
                else
                {
                    for (var forIndex = 0; forIndex < list.Count; ++forIndex)
                    {
                        if (list[forIndex].Equals(target))
                        {
                            outIndex = forIndex;
                            break;
                        }
                    }
                }
                
            }

            return outIndex;
        }

        public void InsertNewItem(VelririxActivityItem item, IDictionary<string, DataModifiedEvent.ModifiedItem> modifications)
        {
            // Each insert or update uses its own context and SaveChanges, so every item is
            // committed on its own.
            using (IContentDbContext contentDbContext = DbContextGenerator.Invoke())
            {

                //insert the provided item into the database
                ZFROZENACTIVITYITEM frozenActivityItem = VelririxActivityItemConverter.ConvertItemToDb(item);
                contentDbContext.ZFROZENACTIVITYITEM.Add(frozenActivityItem);
                contentDbContext.SaveChanges();
                string infoIdentifier = item.GetIdentifier();

                if (!modifications.ContainsKey(infoIdentifier))
                {
                    modifications.Add(infoIdentifier, new DataModifiedEvent.ModifiedItem() { Id = infoIdentifier, Type = item.GetActivityItemType(), Modification = DataModifiedEvent.ModificationType.Create, SyncStatus = item.GetRecordSyncStatus().ToString() });

                }
            }
        }

        /// <summary>
        /// Updates a previously existing item in the database with the specified modifications
        /// </summary>
        /// <param name="item">Target activity item to update</param>
        /// <param name="modifications">Dictionary collection of all modifications to be applied</param>
        public void UpdateItem(VelririxActivityItem item, IDictionary<string, DataModifiedEvent.ModifiedItem> modifications)
        {
            using (IContentDbContext contentDbContext = DbContextGenerator.Invoke())
            {
                string id = item.GetIdentifier();
                // Single throws when no row, or more than one row, has this identifier.
                ZFROZENACTIVITYITEM itemFound = contentDbContext.ZFROZENACTIVITYITEM.Single(i => i.ZIDENTIFIER == id);
                VelririxActivityItemConverter.UpdateItemToLoadedFrozenActivityItem(itemFound, item);
                contentDbContext.SaveChanges();

                if (!modifications.ContainsKey(id))
                {
                    // A deleted item is reported as a Delete, anything else as an Update.
                    modifications.Add(id, new DataModifiedEvent.ModifiedItem() { Id = id, Type = item.GetActivityItemType(), Modification = item.IsDeleted() ? DataModifiedEvent.ModificationType.Delete : DataModifiedEvent.ModificationType.Update, SyncStatus = item.GetRecordSyncStatus().ToString() });
                }
            }
        }

        private void DeleteRelationshipRecordsByIdentifier(string identifier)
        {
            using (IContentDbContext contentDbContext = DbContextGenerator.Invoke())
            {
                // Only rows where this item is the owning identifier are removed; rows naming it
                // as the related identifier remain.
                List<ZACTIVITYITEMRELATIONSHIP> foundRelationships = contentDbContext.ZACTIVITYITEMRELATIONSHIP.Where(relationship => relationship.ZIDENTIFIER == identifier).ToList();
                contentDbContext.ZACTIVITYITEMRELATIONSHIP.RemoveRange(foundRelationships);
                contentDbContext.SaveChanges();
            }
        }

        public void InsertNewRelationshipFromActivityItem(VelririxActivityItem item)
        {
            string identifier = item.GetIdentifier();

            var newRelationships = new List<ZACTIVITYITEMRELATIONSHIP>();

            // An item with no related identifiers gets no rows.
            foreach (string relatedIdentifier in item.GetRelatedIdentifiers())
            {
                var newRelationship = new ZACTIVITYITEMRELATIONSHIP
                {
                    ZIDENTIFIER = identifier, ZRELATEDIDENTIFIER = relatedIdentifier
                };

                newRelationships.Add(newRelationship);
            }

            using (IContentDbContext contentDbContext = DbContextGenerator.Invoke())
            {
                contentDbContext.ZACTIVITYITEMRELATIONSHIP.AddRange(newRelationships);
                contentDbContext.SaveChanges();
            }
        }

        private void UpdateOnActivityItemQueueForChangeSet(ActivityItemChangeSet changeSet)
        {
            // ServiceInteractions is a public field that may be set after the static Instance is
            // built, so the logger is created on first use. It stays null while
            // ServiceInteractions is null.
            if (_logger == null)
            {
                _logger = ServiceInteractions?.LogFactory.Create(this);
            }

            // This context is only used for reads; the writes in Merge open their own contexts.
            using (IContentDbContext contentDbContext = DbContextGenerator.Invoke())
            {
                //first, set any master event's metadata for all activity items
                foreach (VelririxActivityItem activityItem in changeSet.ActivityItemList)
                {
                    // Providers are filled in only where missing, so values already on an item are
                    // kept.
                    if (activityItem.SourceProvider == null)
                    {
                        activityItem.SourceProvider = SourceProvider;
                    }

                    if (activityItem.MetadataProvider == null)
                    {
                        activityItem.MetadataProvider = MetadataProvider;
                    }

                    if (activityItem.ServiceInteractions == null)
                    {
                        activityItem.ServiceInteractions = ServiceInteractions;
                    }
                }

                //create an array of calendar identifiers in our set, used for lookup in db
                var identifiers = new ArrayList();

                //create a dictionary of incoming original events mapped by their ids, 
                //used for lookup and merging into BEs
                var originalEventDict = new Dictionary<string, VelririxOriginalEvent>();

                foreach (VelririxActivityItem activityItem in changeSet.ActivityItemList)
                {
                    identifiers.Add(activityItem.GetIdentifier());

                    //NOTE:
                    //we don't add already deleted items to this dictionary to avoid the case where
                    //we have a deleted OE, but it is included in the incoming set.
                    //this would cause the incoming EWS items to match up into the deleted one in the dictionary.
                    //by not adding deleted items to this dictionary, we ensure that an EWS item will be created
                    //when it is updated outside CUDL. (via internet sync)
                    if (activityItem is VelririxOriginalEvent oeItem && !activityItem.IsDeleted() && !string.IsNullOrEmpty(activityItem.GetMasterId()))
                    {
                        originalEventDict[activityItem.GetMasterId()] = oeItem;
                    }
                }

                //get the stored master events for the incoming original events in the set,
                //update them and add them to the set
                var masterItemDict = contentDbContext.ZFROZENACTIVITYITEM
                    .ToList()
                    .Where(item => originalEventDict.Keys.Contains(item.ZIDENTIFIER))
                    .Select(frozenItem => VelririxActivityItemConverter.ConvertDbToItem(frozenItem, SourceProvider, MetadataProvider, ServiceInteractions))
                    .ToDictionary(activityItem => activityItem.GetIdentifier(), activityItem => activityItem);

                // Only stored rows that are master events get updated. The stored row is looked up
                // by the original event's master id.
                foreach (KeyValuePair<string, VelririxActivityItem> beDictKeyValuePair in masterItemDict)
                {
                    if (!(beDictKeyValuePair.Value is VelririxMasterEvent velririxMasterEvent) || originalEventDict[beDictKeyValuePair.Key] == null)
                    {
                        continue;
                    }

                    velririxMasterEvent.BeginChangeTracking();

                    //update the master whiteboard with the latest from the incoming original event
                    velririxMasterEvent.UpdateFromOriginal(originalEventDict[beDictKeyValuePair.Key]);

                    //add those to the list of identifiers, since later we will re-query the db for those being saving db
                    //and we need the BE to be included
                    identifiers.Add(velririxMasterEvent.GetIdentifier());
                    
                    //add the updated whiteboard to the incoming set of activity items
                    changeSet.ActivityItemList.Add(velririxMasterEvent);
                }

                //now query all activity items in the db that are contained in the change set identifiers
                Dictionary<string, VelririxActivityItem> activityItemMergeDict = contentDbContext.ZFROZENACTIVITYITEM
                    .ToList()
                    .Where(item => identifiers.Contains(item.ZIDENTIFIER))
                    .Select(frozenItem => VelririxActivityItemConverter.ConvertDbToItem(frozenItem, SourceProvider, MetadataProvider, ServiceInteractions))
                    .ToDictionary(activityItem => activityItem.GetIdentifier(), activityItem => activityItem);

                //AE-389: before merging this changeset, filter the change set by comparing against local data
                //if any entry would be rejected because its data is out-of-date (so do not merge), remove those entries from consideration
                var mergeList = new ArrayList();

                foreach (VelririxActivityItem item in changeSet.ActivityItemList)
                {
                    // A missing key gives the default pair, whose Value is null, and CanMerge
                    // accepts every item with no stored row. Rejected items get no database write
                    // and no modification event.
                    if (CanMerge(changeSet.SyncSource, item, activityItemMergeDict.FirstOrDefault(e => e.Key == item.GetIdentifier()).Value))
                    {
                        mergeList.Add(item);
                    }
                }

                Merge(changeSet.SyncSource, mergeList, activityItemMergeDict);
                
            }
        }

    }
}
