/*
 * Converts activity items between their stored row form and the in-memory object graph, and also
 * builds objects straight from JSON. Both builders pick a concrete subclass from a type string
 * ("Log", "Task", "Note", "Event", "MasterEvent") and return null for any other value. The
 * injected providers are assigned before InitWithJson runs. Writing a row goes through
 * UpdateItemToLoadedFrozenActivityItem, which ConvertItemToDb reuses on a fresh row. Dates are
 * stored as Unix milliseconds, with 0 standing for a null date.
 */
using System;
using Newtonsoft.Json.Linq;
using Shared.Models.ActivityItem;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
  public static class VelririxActivityItemConverter
  {
    /// <summary>
    /// Rebuilds an item from a stored row: the ZTYPE column picks the subclass, and ZORIGINALJSON
    /// supplies the content. The sync flag and last-modified time are then taken from their own
    /// columns rather than from the JSON.
    /// </summary>
    public static VelririxActivityItem ConvertDbToItem(ZFROZENACTIVITYITEM frozenActivityItem, ISourcesProvider sourcesProvider, IMetadataProvider metadataProvider, IServiceInteractions serviceInteractions)
    {
      VelririxActivityItem velririxActivityItem;
      switch (frozenActivityItem.ZTYPE)
      {
        case "Log":
          velririxActivityItem = new VelririxLog();
          break;
        case "Task":
          velririxActivityItem = new VelririxTask();
          break;
        case "Note":
          velririxActivityItem = new VelririxNote();
          break;
        case "Event":
          velririxActivityItem = new VelririxOriginalEvent();
          break;
        case "MasterEvent":
          velririxActivityItem = new VelririxMasterEvent();
          break;
        default:
          velririxActivityItem = null;
          break;
      }
      var velririxActivityItem2 = velririxActivityItem;
      // An unrecognised or null ZTYPE gives null here, so callers must handle rows that yield no
      // item.
      if (velririxActivityItem2 == null)
      {
        return null;
      }
      velririxActivityItem2.SourceProvider = sourcesProvider;
      velririxActivityItem2.MetadataProvider = metadataProvider;
      velririxActivityItem2.ServiceInteractions = serviceInteractions;
      // The providers are assigned before this call, so they are already present while the JSON
      // initialises the item.
      velririxActivityItem2.InitWithJson(JObject.Parse(frozenActivityItem.ZORIGINALJSON));
      // ZNEEDSYNC is written as an int (see below), so any nonzero value reads as true; for
      // example 1 becomes true and 0 becomes false.
      velririxActivityItem2.SetNeedSync(new bool?(Convert.ToBoolean(frozenActivityItem.ZNEEDSYNC)));
      // The stored milliseconds become a local DateTime. A null time was saved as 0, so it comes
      // back as the Unix epoch in local time rather than as null.
      velririxActivityItem2.SetLastModifiedAt(DateTimeOffset.FromUnixTimeMilliseconds(frozenActivityItem.ZLASTMODIFIEDAT).LocalDateTime);
      return velririxActivityItem2;
    }

    public static ZFROZENACTIVITYITEM ConvertItemToDb(VelririxActivityItem item)
    {
      var zfrozenactivityitem = new ZFROZENACTIVITYITEM();
      UpdateItemToLoadedFrozenActivityItem(zfrozenactivityitem, item);
      return zfrozenactivityitem;
    }

    /// <summary>
    /// Overwrites every listed column of an existing row from the item, so a loaded row can be
    /// updated in place without creating a new one.
    /// </summary>
    public static void UpdateItemToLoadedFrozenActivityItem(ZFROZENACTIVITYITEM dest, VelririxActivityItem item)
    {
      dest.ZORIGINALJSON = item.ToJson().ToString();
      dest.ZISACTIVITY = (item.IsActivity() ? 1 : 0);
      dest.ZIDENTIFIER = item.GetIdentifier();
      dest.ZTYPE = item.GetActivityItemType();
      var zfrozenactivityitem = dest;
      var timestamp = item.GetTimestamp();
      long num;
      if (timestamp == null)
      {
        num = 0L;
      }
      else
      {
        var valueOrDefault = timestamp.GetValueOrDefault();
        // new DateTimeOffset(DateTime) treats Local and Unspecified kinds as local time, and UTC
        // kinds as offset zero, before converting to milliseconds.
        num = new DateTimeOffset(valueOrDefault).ToUnixTimeMilliseconds();
      }
      zfrozenactivityitem.ZTIMESTAMP = num;
      dest.ZSOURCEID = item.GetSourceId();
      // A row is marked tombstoned (1) whenever the item has a non-empty deleted identifier.
      dest.ZISTOMBSTONED = string.IsNullOrEmpty(item.GetDeletedIdentifier()) ? 0 : 1;
      dest.ZISHIDDEN = (item.IsHidden() ? 1 : 0);
      var zfrozenactivityitem2 = dest;
      var needSync = item.GetNeedSync();
      int num2;
      if (needSync == null)
      {
        num2 = 0;
      }
      else
      {
        var valueOrDefault2 = needSync.GetValueOrDefault();
        num2 = Convert.ToInt32(valueOrDefault2);
      }
      zfrozenactivityitem2.ZNEEDSYNC = num2;
      var zfrozenactivityitem3 = dest;
      timestamp = item.GetCreatedAt();
      long num3;
      if (timestamp == null)
      {
        num3 = 0L;
      }
      else
      {
        var valueOrDefault3 = timestamp.GetValueOrDefault();
        num3 = new DateTimeOffset(valueOrDefault3).ToUnixTimeMilliseconds();
      }
      zfrozenactivityitem3.ZCREATEDAT = num3;
      var zfrozenactivityitem4 = dest;
      timestamp = item.GetLastModifiedAt();
      long num4;
      if (timestamp == null)
      {
        num4 = 0L;
      }
      else
      {
        var valueOrDefault4 = timestamp.GetValueOrDefault();
        num4 = new DateTimeOffset(valueOrDefault4).ToUnixTimeMilliseconds();
      }
      zfrozenactivityitem4.ZLASTMODIFIEDAT = num4;
      dest.ZSYNCSTATUS = item.GetSalesforceStatus();
      dest.ZSYNCERRORCODE = item.GetSalesforceErrorCode();
      dest.ZSYNCERRORMESSAGE = item.GetSalesforceErrorMessage();
      var salesforceErrorFields = item.GetSalesforceErrorFields();
      // Error field names are stored comma-joined; for example ["Name","Phone"] becomes
      // "Name,Phone", while a null list stays null.
      dest.ZSYNCERRORFIELDS = ((salesforceErrorFields != null) ? string.Join(",", item.GetSalesforceErrorFields()) : null);
    }

    public static VelririxActivityItem TransformActivityItemFromJObject(JObject jObject, ISourcesProvider sourcesProvider, IMetadataProvider metadataProvider, IServiceInteractions serviceInteractions)
    {
      var jobject = jObject["metadata"] as JObject;
      // The type is read from metadata.type. If metadata is missing, is not an object, or lacks
      // "type", text is null and the method returns null.
      var text = (jobject != null && jobject.ContainsKey("type")) ? jObject["metadata"]["type"].ToString() : null;
      VelririxActivityItem velririxActivityItem;
      switch (text)
      {
        case "Log":
          velririxActivityItem = new VelririxLog();
          break;
        case "Task":
          velririxActivityItem = new VelririxTask();
          break;
        case "Note":
          velririxActivityItem = new VelririxNote();
          break;
        case "Event":
          velririxActivityItem = new VelririxOriginalEvent();
          break;
        case "MasterEvent":
          velririxActivityItem = new VelririxMasterEvent();
          break;
        default:
          velririxActivityItem = null;
          break;
      }
      var velririxActivityItem2 = velririxActivityItem;
      if (velririxActivityItem2 == null)
      {
        return null;
      }
      velririxActivityItem2.SourceProvider = sourcesProvider;
      velririxActivityItem2.MetadataProvider = metadataProvider;
      velririxActivityItem2.ServiceInteractions = serviceInteractions;
      // Unlike ConvertDbToItem, this path does not set the sync flag or the last-modified time;
      // only the JSON initialises the item.
      velririxActivityItem2.InitWithJson(jObject);
      return velririxActivityItem2;
    }
  }
}
