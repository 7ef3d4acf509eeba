/*
 * Shared base for event items (the class comment below says meetings and calls) that converts a
 * JSON data object to typed fields and back. It keeps three families of fields side by side:
 * Salesforce fields, "Velririx"-prefixed fields, and device calendar fields under "android:" and
 * "ios:" keys. UpdateFromDataJson reads the FIELD_DATA_WHOID_VELRIRIX and
 * FIELD_DATA_WHATID_VELRIRIX references, the WhoRelations array, Description and the local
 * calendar keys; DataJson writes them back, with explicit JSON nulls for several cleared values.
 * Most accessors choose the Salesforce or Velririx field by IsSalesforce(), and all-day start and
 * end times pass through DateUtils.LocalDateTimeFromUtcDateTime. Parents and attendees share the
 * one WhoRelations list of EventRelation entries, each with its own parent and attendee flags;
 * SetSalesforceParents and SetSalesforceAttendees merge into that list by identifier, and
 * SetSalesforceParents then points the Who reference at a parent.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.Generic;
using Shared.Utils;
using Shared.Constants;
using Shared.Models.Concrete;

namespace Shared.Models.ActivityItem
{
  // Base abstract class for all of Event (Meeting) and Call
  public abstract class VelririxCommonEvent : VelririxCustomFieldsActivityItem
  {
    /// <summary>
    /// Calls base first so the inherited set exists before the four keys are removed from it;
    /// reversing the order would let the base build add them back. Edits to these keys are then not
    /// tracked for events.
    /// </summary>
    protected override void BuildPropertiesToTrack()
    {
      base.BuildPropertiesToTrack();
      PropertiesToTrack.Remove("timestamp");
      PropertiesToTrack.Remove("activityDescription");
      PropertiesToTrack.Remove(SharedConstants.DATA_SUBJECT);
      PropertiesToTrack.Remove("description");
    }

    /// <summary>
    /// WhoRelations and VelririxInvitees are typed as EventRelation and LocalInvitees as
    /// EventInvitee. contact_ids is removed because this class derives it from the Who/What
    /// references and the relations (see GetContactIds) and emits it only as metadata.
    /// </summary>
    protected override void BuildArrayPropertiesToTrack()
    {
      base.BuildArrayPropertiesToTrack();
      ArrayPropertiesToTrack["WhoRelations"] = typeof(EventRelation);
      ArrayPropertiesToTrack["LocalInvitees"] = typeof(EventInvitee);
      ArrayPropertiesToTrack["VelririxInvitees"] = typeof(EventRelation);

      ArrayPropertiesToTrack.Remove("contact_ids");
    }

    /// <summary>
    /// Base fields are applied first, and the event-specific keys are then layered on top. Each key
    /// is handled the same way: an absent key leaves the current value alone, and an explicit JSON
    /// null clears it where the code checks for that.
    /// </summary>
    protected override void UpdateFromDataJson(JObject dataJson)
    {
      base.UpdateFromDataJson(dataJson);

      // A non-null Who value must be a JSON object, because it is cast to JObject before
      // ReferenceObject.FromJson. JSON null clears the reference through the override below, which
      // may also clear the Salesforce parents.
      var whoId = dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX];
      if (whoId != null)
      {
        this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX,
          whoId.Type == JTokenType.Null ? null : ReferenceObject.FromJson((JObject)whoId));
      }

      // The What reference uses the same rule as Who: absent means keep, null means clear, and an
      // object is parsed.
      var whatId = dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX];
      if (whatId != null)
      {
        this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX,
          whatId.Type == JTokenType.Null ? null : ReferenceObject.FromJson((JObject)whatId));
      }

      //
      // Salesforce-specific fields.
      //
      ArrayList whoRelations = new ArrayList();
      // Every array element must be a JObject, since the foreach casts each one. An array of
      // strings or numbers would throw InvalidCastException.
      var whoRelationsToken = dataJson["WhoRelations"];
      if (whoRelationsToken != null && whoRelationsToken.Type == JTokenType.Array)
      {
        foreach (JObject relation in (JArray)whoRelationsToken)
        {
          EventRelation eventRelation = new EventRelation();
          eventRelation.InitWithJson(relation);
          whoRelations.Add(eventRelation);
        }
      }
      // A missing or empty WhoRelations array leaves the stored relations unchanged, so an empty
      // array in the JSON cannot clear them.
      if (whoRelations.Count > 0)
      {
        this.SetSalesforceRelations(whoRelations);
      }

      // "Description" with a capital D is the Salesforce description field. The lowercase
      // "description" key is dropped again in DataJson.
      var description = dataJson["Description"];
      if (description != null && description.Type != JTokenType.Null)
      {
        this.SetSalesforceDescription((string)description);
      }

      //
      // Local Event
      //
      if (IsSyrivex())
      {
        // Only when IsSyrivex() holds are the local invitees and the device calendar keys read.
        // For other items those keys are ignored even when present.
        ArrayList allInvitees = new ArrayList();

        var localInvitees = dataJson["LocalInvitees"];
        if (localInvitees != null && localInvitees.Type == JTokenType.Array)
        {
          foreach (var relation in (JArray)localInvitees)
          {
            EventInvitee eventInvitee = new EventInvitee();
            eventInvitee.InitWithJson((JObject)relation);
            allInvitees.Add(eventInvitee);
          }
        }
        if (allInvitees.Count > 0)
        {
          this.SetLocalAllInvitees(allInvitees);
        }

        // Each platform string key is copied only when present and non-null, so a JSON null here
        // does not clear a value that is already stored.
        if (dataJson["android:CalendarName"] != null && dataJson["android:CalendarName"].Type != JTokenType.Null)
        {
          this.SetFieldValue("android:CalendarName", (string)dataJson["android:CalendarName"]);
        }
        if (dataJson["android:AccountName"] != null && dataJson["android:AccountName"].Type != JTokenType.Null)
        {
          this.SetFieldValue("android:AccountName", (string)dataJson["android:AccountName"]);
        }
        if (dataJson["android:AccountType"] != null && dataJson["android:AccountType"].Type != JTokenType.Null)
        {
          this.SetFieldValue("android:AccountType", (string)dataJson["android:AccountType"]);
        }
        if (dataJson["android:LocalIdentifier"] != null && dataJson["android:LocalIdentifier"].Type != JTokenType.Null)
        {
          this.SetFieldValue("android:LocalIdentifier", (string)dataJson["android:LocalIdentifier"]);
        }
        // The date keys arrive as numbers, are cast to long?, and are converted by
        // DateUtils.UnixTimeMillisecondsToDateTime. DataJson reverses this with
        // DateUtils.DateTimeToUnixTimeMilliseconds.
        if (dataJson["android:LocalModifiedDate"] != null && dataJson["android:LocalModifiedDate"].Type != JTokenType.Null)
        {
          this.SetFieldValue("android:LocalModifiedDate", DateUtils.UnixTimeMillisecondsToDateTime(
            (long?)dataJson["android:LocalModifiedDate"]));
        }
        if (dataJson["android:LocalCreatedDate"] != null && dataJson["android:LocalCreatedDate"].Type != JTokenType.Null)
        {
          this.SetFieldValue("android:LocalCreatedDate", DateUtils.UnixTimeMillisecondsToDateTime(
              (long?)dataJson["android:LocalCreatedDate"]));
        }
        if (dataJson["ios:calendar_identifier"] != null && dataJson["ios:calendar_identifier"].Type != JTokenType.Null)
        {
          this.SetFieldValue("ios:calendar_identifier", (string)dataJson["ios:calendar_identifier"]);
        }
        if (dataJson["ios:calendar_name"] != null && dataJson["ios:calendar_name"].Type != JTokenType.Null)
        {
          this.SetFieldValue("ios:calendar_name", (string)dataJson["ios:calendar_name"]);
        }
        if (dataJson["ios:local_identifier"] != null && dataJson["ios:local_identifier"].Type != JTokenType.Null)
        {
          this.SetFieldValue("ios:local_identifier", (string)dataJson["ios:local_identifier"]);
        }
        if (dataJson["ios:external_identifier"] != null && dataJson["ios:external_identifier"].Type != JTokenType.Null)
        {
          this.SetFieldValue("ios:external_identifier", (string)dataJson["ios:external_identifier"]);
        }
        if (dataJson["ios:local_modified_date"] != null && dataJson["ios:local_modified_date"].Type != JTokenType.Null)
        {
          this.SetFieldValue("ios:local_modified_date", DateUtils.UnixTimeMillisecondsToDateTime(
              (long?)dataJson["ios:local_modified_date"]));
        }
        if (dataJson["ios:local_created_date"] != null && dataJson["ios:local_created_date"].Type != JTokenType.Null)
        {
          this.SetFieldValue("ios:local_created_date", DateUtils.UnixTimeMillisecondsToDateTime(
              (long?)dataJson["ios:local_created_date"]));
        }
      }
    }

    /// <summary>
    /// Extends the base metadata with contact_ids and opportunity_id, both derived from the
    /// Who/What references and the relations. The null-conditional Count check skips contact_ids
    /// when the list is null or empty.
    /// </summary>
    protected override JObject MetadataJson()
    {
      JObject metadataJson = base.MetadataJson();
      if (this.GetContactIds()?.Count > 0)
      {
        // Serialize the list of contact_ids
        metadataJson["contact_ids"] = JArray.FromObject(this.GetContactIds());
      }
      // GetOpportunityId returns a value only when the What reference has type "Opportunity" and
      // an identifier, so other What types add nothing here.
      if (!string.IsNullOrEmpty(this.GetOpportunityId()))
      {
        metadataJson["opportunity_id"] = this.GetOpportunityId();
      }

      return metadataJson;
    }

    /// <summary>
    /// Starts from the base JSON and replaces the generic subject and description with the event's
    /// own fields. References and relation lists are always written, using an explicit null when
    /// unset.
    /// </summary>
    protected override JObject DataJson()
    {
      var dataJson = base.DataJson();

      var subject = dataJson["subject"];
      // The condition keeps "subject" only when the base wrote an explicit JSON null. A missing
      // key or a real value both lead to Remove, which is a no-op when the key is absent.
      if (subject == null || subject.Type != JTokenType.Null)
      {
        dataJson.Remove("subject");
      }

      var description = dataJson["description"];
      if (description == null || description.Type != JTokenType.Null)
      {
        dataJson.Remove("description");
      }

      // Both description keys are written whenever the key exists in FieldCollection, even if the
      // stored value is null. A key that has never been set is not emitted.
      if (FieldCollection.ContainsKey("Description"))
      {
        dataJson["Description"] = this.SalesforceDescription();
      }

      if (FieldCollection.ContainsKey("VelririxDescription"))
      {
        dataJson["VelririxDescription"] = this.VelririxDescription();
      }

      // Who and What are always present in the output, as an object or as an explicit JSON null,
      // so a cleared reference reaches the receiver as null rather than as a missing key.
      if (this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX) == null)
      {
        dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] = JValue.CreateNull();
      }
      else
      {
        dataJson[SharedConstants.FIELD_DATA_WHOID_VELRIRIX] = this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX).ToJson();
      }

      if (this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX) == null)
      {
        dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] = JValue.CreateNull();
      }
      else
      {
        dataJson[SharedConstants.FIELD_DATA_WHATID_VELRIRIX] = this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX).ToJson();
      }

      //
      // Salesforce-specific fields.
      //

      if (this.GetSalesforceRelations() != null)
      {
        // Each stored element is cast to EventRelation, so the WhoRelations list must contain only
        // EventRelation objects.
        ArrayList whoRelations = this.GetSalesforceRelations();
        var whoRelationsJsonArray = new JArray();
        foreach (var relation in whoRelations)
        {
          whoRelationsJsonArray.Add(((EventRelation)relation).ToJson());
        }
        dataJson["WhoRelations"] = whoRelationsJsonArray;
      }
      else
      {
        // Salesforce takes null if it has none
        dataJson["WhoRelations"] = JValue.CreateNull();
      }

      //
      // Local events
      //
      if (IsSyrivex())
      {
        // Local invitees follow the same pattern as WhoRelations: an array of EventInvitee JSON
        // when set, and an explicit null otherwise.
        if (this.GetLocalAllInvitees() != null)
        {
          ArrayList localAllInvitees = this.GetLocalAllInvitees();
          var localAllInviteesJsonArray = new JArray();
          foreach (var relation in localAllInvitees)
          {
            localAllInviteesJsonArray.Add(((EventInvitee)relation).ToJson());
          }
          dataJson["LocalInvitees"] = localAllInviteesJsonArray;
        }
        else
        {
          dataJson["LocalInvitees"] = JValue.CreateNull();
        }
        // Platform string keys are written only when non-null. The platform date keys below are
        // always written, as explicit nulls when unset. android:RowId is emitted here but is not
        // read back by UpdateFromDataJson.
        if (this.GetFieldValue("android:CalendarName") != null)
        {
          dataJson["android:CalendarName"] = (string)this.GetFieldValue("android:CalendarName");
        }
        if (this.GetFieldValue("android:AccountName") != null)
        {
          dataJson["android:AccountName"] = (string)this.GetFieldValue("android:AccountName");
        }
        if (this.GetFieldValue("android:AccountType") != null)
        {
          dataJson["android:AccountType"] = (string)this.GetFieldValue("android:AccountType");
        }
        if (this.GetFieldValue("android:LocalIdentifier") != null)
        {
          dataJson["android:LocalIdentifier"] = (string)this.GetFieldValue("android:LocalIdentifier");
        }
        if (this.GetFieldValue("android:RowId") != null)
        {
          dataJson["android:RowId"] = (string)this.GetFieldValue("android:RowId");
        }
        if (this.GetFieldValue("android:LocalModifiedDate") != null)
        {
          // This is the reverse of the Unix-milliseconds conversion done in UpdateFromDataJson for
          // the same key.
          dataJson["android:LocalModifiedDate"] = DateUtils.DateTimeToUnixTimeMilliseconds(
            (DateTime?)this.GetFieldValue("android:LocalModifiedDate"));
        }
        else
        {
          dataJson["android:LocalModifiedDate"] = JValue.CreateNull();
        }
        if (this.GetFieldValue("android:LocalCreatedDate") != null)
        {
          dataJson["android:LocalCreatedDate"] = DateUtils.DateTimeToUnixTimeMilliseconds(
            (DateTime?)this.GetFieldValue("android:LocalCreatedDate", "datetime"));
        }
        else
        {
          dataJson["android:LocalCreatedDate"] = JValue.CreateNull();
        }
        // iOS
        if (this.GetFieldValue("ios:calendar_identifier") != null)
        {
          // The iOS keys follow the same rule: strings appear only when set, while the two dates
          // are always present.
          dataJson["ios:calendar_identifier"] = (string)this.GetFieldValue("ios:calendar_identifier");
        }
        if (this.GetFieldValue("ios:calendar_name") != null)
        {
          dataJson["ios:calendar_name"] = (string)this.GetFieldValue("ios:calendar_name");
        }
        if (this.GetFieldValue("ios:local_identifier") != null)
        {
          dataJson["ios:local_identifier"] = (string)this.GetFieldValue("ios:local_identifier");
        }
        if (this.GetFieldValue("ios:external_identifier") != null)
        {
          dataJson["ios:external_identifier"] = (string)this.GetFieldValue("ios:external_identifier");
        }
        if (this.GetFieldValue("ios:local_modified_date") != null)
        {
          // The exception is written to the console and then rethrown unchanged, so callers still
          // see the failure.
          try
          {
            dataJson["ios:local_modified_date"] = DateUtils.DateTimeToUnixTimeMilliseconds(
            (DateTime?)this.GetFieldValue("ios:local_modified_date", "datetime"));
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex);
            throw;
          }

        }
        else
        {
          dataJson["ios:local_modified_date"] = JValue.CreateNull();
        }
        if (this.GetFieldValue("ios:local_created_date") != null)
        {
          dataJson["ios:local_created_date"] = DateUtils.DateTimeToUnixTimeMilliseconds(
            (DateTime?)this.GetFieldValue("ios:local_created_date", "datetime"));
        }
        else
        {
          dataJson["ios:local_created_date"] = JValue.CreateNull();
        }
      }
      return dataJson;
    }
    /// <summary>
    /// Reads this item's value under propertyKey and transfers it into the target under "Velririx"
    /// + propertyKey. For example, "Location" is read from Location and written to
    /// VelririxLocation, seeding the target's Velririx field from the Salesforce one.
    /// </summary>
    protected bool TransferValueToItemForVelririxField(VelririxActivityItem item, string propertyKey)
    {
      Object propertyVal = this.GetValue(propertyKey);
      return this.TransferValue(propertyVal, item, "Velririx" + propertyKey);
    }

    /// <summary>
    /// Each transfer sits in its own if, so all of them run and changed becomes true if any single
    /// one reports a change. Only one platform group is copied: the Android group takes precedence
    /// because the iOS check is an else-if. For a Salesforce item, the Velririx-prefixed transfers
    /// near the end run after the plain Velririx ones, so their values are the last written to
    /// those target keys.
    /// </summary>
    public override bool CopyDataInto(VelririxActivityItem item)
    {
      bool changed = false;
      // Local only properties
      if (this.IsAndroidLocalEvent())
      {
        if (this.TransferValueToItem(item, "android:AccountName")) { changed = true; }
        if (this.TransferValueToItem(item, "android:AccountType")) { changed = true; }
        if (this.TransferValueToItem(item, "android:CalendarName")) { changed = true; }
        if (this.TransferValueToItem(item, "android:LocalIdentifier")) { changed = true; }
        if (this.TransferValueToItem(item, "android:RowId")) { changed = true; }
        if (this.TransferValueToItem(item, "VelririxTimezone")) { changed = true; }
        if (this.TransferValueToItem(item, "VelririxUrl")) { changed = true; }
        if (this.TransferValueToItem(item, "android:LocalModifiedDate")) { changed = true; }
        if (this.TransferValueToItem(item, "android:LocalCreatedDate")) { changed = true; }
      }
      else if (this.IsIOSLocalEvent())
      {
        if (this.TransferValueToItem(item, "ios:external_identifier")) { changed = true; }
        if (this.TransferValueToItem(item, "ios:local_identifier")) { changed = true; }
        if (this.TransferValueToItem(item, "ios:calendar_identifier")) { changed = true; }
        if (this.TransferValueToItem(item, "ios:calendar_name")) { changed = true; }
        if (this.TransferValueToItem(item, "ios:local_modified_date")) { changed = true; }
        if (this.TransferValueToItem(item, "ios:local_created_date")) { changed = true; }
        if (this.TransferValueToItem(item, "ios:deletion_detection_count")) { changed = true; }
      }

      // Velririx-specific properties
      if (this.TransferValueToItem(item, "VelririxIsAllDayEvent")) { changed = true; }
      // These Velririx and local-invitee transfers run for every item, whatever its source or
      // platform.
      if (this.TransferValueToItem(item, "VelririxIsRecurring")) { changed = true; }
      if (this.TransferValueToItem(item, "VelririxStartDateTime")) { changed = true; }
      if (this.TransferValueToItem(item, "VelririxEndDateTime")) { changed = true; }
      if (this.TransferValueToItem(item, "VelririxLocation")) { changed = true; }
      if (this.TransferValueToItem(item, "VelririxDescription")) { changed = true; }
      if (this.TransferValueToItem(item, "VelririxSubject")) { changed = true; }
      if (this.TransferValueToItem(item, "LocalInvitees")) { changed = true; }
      if (this.TransferValueToItem(item, "LocalOrganizer")) { changed = true; }
      if (this.TransferValueToItem(item, "VelririxLocalEventIsEditable")) { changed = true; }

      // Salesforce-specific properties
      if (this.IsSalesforce())
      {
        // salesforce
        if (this.TransferValueToItem(item, "IsAllDayEvent")) { changed = true; }
        // "Parents" and "Attendees" are read through the GetValue override, which builds them from
        // the WhoRelations list.
        if (this.TransferValueToItem(item, "StartDateTime")) { changed = true; }
        if (this.TransferValueToItem(item, "EndDateTime")) { changed = true; }
        if (this.TransferValueToItem(item, "Location")) { changed = true; }
        if (this.TransferValueToItem(item, "Description")) { changed = true; }
        if (this.TransferValueToItem(item, SharedConstants.FIELD_SUBJECT)) { changed = true; }
        if (this.TransferValueToItem(item, "Parents")) { changed = true; }
        if (this.TransferValueToItem(item, "Attendees")) { changed = true; }

        // velririx values related to Salesforce.
        if (this.TransferValueToItemForVelririxField(item, "IsAllDayEvent")) { changed = true; }
        // This block runs after the plain Velririx transfers above. For example, the target's
        // VelririxLocation first gets this item's VelririxLocation and then gets this item's
        // Location.
        if (this.TransferValueToItemForVelririxField(item, "StartDateTime")) { changed = true; }
        if (this.TransferValueToItemForVelririxField(item, "EndDateTime")) { changed = true; }
        if (this.TransferValueToItemForVelririxField(item, "Location")) { changed = true; }
        if (this.TransferValueToItemForVelririxField(item, "Description")) { changed = true; }
        if (this.TransferValueToItemForVelririxField(item, SharedConstants.FIELD_SUBJECT)) { changed = true; }

      }

      return changed;
    }

    /// <summary>
    /// The base store is updated before the side effects, which only apply when the Who key
    /// changes. Trace of a clear with many-who off and a parent present: SetSalesforceParents(null)
    /// keeps only the attendees, all with their parent flag off. GetSalesforceParents then returns
    /// an empty list, so the null Who is set again, and the re-entry stops here because Count is 0.
    /// </summary>
    public override void SetReferenceFieldValue(string key, ReferenceObject value)
    {
      base.SetReferenceFieldValue(key, value);
      if (SharedConstants.FIELD_DATA_WHOID_VELRIRIX.Equals(key))
      {
        if (value == null && !GetManyWhoEnabled() && GetSalesforceParents() != null && GetSalesforceParents().Count > 0)
        {
          SetSalesforceParents(null);
        }
        // Setting Who to a Lead clears What through base.SetReferenceFieldValue, writing the What
        // key directly. A null value gives a null type and does not match.
        if ("Lead".Equals(value?.GetReferenceObjectType()))
        {
          base.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX, null);
        }
      }
    }

    /// <summary>
    /// Virtual so that subclasses can change which source the accessors use; here it is the same
    /// test as IsSalesforce().
    /// </summary>
    protected virtual bool AccessorsUseSalesforceData()
    {
      // For event items (tasks, calls, and meetings) we use salesforce data if it
      // has Salesforce source data.
      return this.IsSalesforce();
    }

    public override String GetActivityItemType()
    {
      return "Event";
    }

    /// <summary>
    /// "Attendees" always returns a list, possibly empty, while "Parents" returns null when
    /// WhoRelations is unset. Both are filtered views built fresh from WhoRelations, not stored
    /// properties.
    /// </summary>
    public override Object GetValue(String key)
    {
      if ("Attendees".Equals(key))
      {
        return GetSalesforceAttendees();
      }
      else if ("Parents".Equals(key))
      {
        return GetSalesforceParents();
      }
      else
      {
        return base.GetValue(key);
      }
    }

    /// <summary>
    /// A null value returns at once, so attendees cannot be cleared through SetValue. Only
    /// "Attendees" is intercepted; every other key, including "Parents", goes to the base.
    /// </summary>
    public override void SetValue(String key, Object value)
    {
      if ("Attendees".Equals(key))
      {
        // This will handle whether the ariable is an ArrayList or a List<ReferenceObject>,
        // doing the conversion if need be or just mapping a 1:1 conversion if it's already
        // an ArrayList of proper class type.  Other types of variable (maybe, eventually,
        // a List<EventRelation>?) would throw an ArgumentException.
        if (value == null) {
          return;
        }
        // An ArrayList is handed over as is. Its elements must be EventRelation, since
        // SetSalesforceAttendees casts each one.
        ArrayList arrayListValue = value as ArrayList;
        if (arrayListValue != null)
        {
          SetSalesforceAttendees(arrayListValue);
          return;
        }
        List<ReferenceObject> referenceListValue = value as List<ReferenceObject>;
        if (referenceListValue != null)
        {
          // Each reference becomes an attendee-only relation. References without an identifier or
          // a type convert to null and are dropped, so the stored list can be shorter than the
          // input.
          var eventRelations = new ArrayList();
          foreach (ReferenceObject item in referenceListValue)
          {
            EventRelation eventRelation = this.ConvertObjectToEventRelation(item, false, true);
            if (eventRelation != null)
            {
              eventRelations.Add(eventRelation);
            }
          }
          SetSalesforceAttendees(eventRelations);
          return;
        }
        throw new ArgumentException("Unexpected data type for attendees", "value");
      }
      else
      {
        base.SetValue(key, value);
      }
    }

    /// <summary>
    /// A local event uses the Velririx start even when IsSalesforce() is true; this extra check is
    /// what sets it apart from StartAt(). An all-day start is passed through
    /// DateUtils.LocalDateTimeFromUtcDateTime, while a timed start is returned unchanged.
    /// </summary>
    public override DateTime? GetTimestamp()
    {
      if (!this.IsLocalEvent() && this.IsSalesforce())
      {
        DateTime? startAt = this.SalesforceStartAt();
        if (this.IsSalesforceAllDay() && startAt.HasValue)
        {
          return DateUtils.LocalDateTimeFromUtcDateTime(startAt.Value);
        }
        return startAt;
      }
      else
      {
        DateTime? velririxStartAt = this.VelririxStartAt();
        if (this.IsVelririxAllDay() && velririxStartAt.HasValue)
        {
          return DateUtils.LocalDateTimeFromUtcDateTime(velririxStartAt.Value);
        }
        return velririxStartAt;
      }
    }

    public override string GetSubject()
    {
      // The key is chosen by source. The cast requires the stored value to be a string or null.
      return (string)GetFieldValue(this.IsSalesforce() ? SharedConstants.FIELD_SUBJECT : "VelririxSubject");
    }

    public override string GetDescription()
    {
      return this.IsSalesforce() ? this.SalesforceDescription() : this.VelririxDescription();
    }

    /**
     * Properties specific to the event types.
     */
    public bool IsAllDay()
    {
      // Chooses the all-day flag by source only; IsLocalEvent() plays no part here.
      return this.IsSalesforce() ? this.IsSalesforceAllDay() : this.IsVelririxAllDay();
    }
    public bool IsVelririxAllDay()
    {
      // Only a boxed bool counts. A string "true", the number 1 or null all give false.
      if (GetFieldValue("VelririxIsAllDayEvent") != null)
      {
        Object val = GetFieldValue("VelririxIsAllDayEvent");
        if (val is bool)
        {
          bool boolVal = (bool)val;
          return boolVal;
        }
      }
      return false;
    }

    public void SetIsVelririxAllDay(bool isVelririxAllDay)
    {
      this.SetFieldValue("VelririxIsAllDayEvent", isVelririxAllDay);
    }

    public bool IsSalesforceAllDay()
    {
      // Uses the same rule as IsVelririxAllDay, applied to the Salesforce key "IsAllDayEvent".
      if (GetFieldValue("IsAllDayEvent") != null)
      {
        Object val = GetFieldValue("IsAllDayEvent");
        if (val is bool)
        {
          bool boolVal = (bool)val;
          return boolVal;
        }
      }
      return false;
    }

    public void SetIsSalesforceAllDay(bool isSalesforceAllDay)
    {
      this.SetFieldValue("IsAllDayEvent", isSalesforceAllDay);
    }

    public bool IsRecurring()
    {
      return this.IsSalesforce() ? this.IsSalesforceRecurring() : this.IsVelririxRecurring();
    }
    public bool IsVelririxRecurring()
    {
      // Unlike the all-day getters, any non-null value is cast directly to bool, so a stored
      // string or number throws InvalidCastException instead of giving false.
      if (GetFieldValue("VelririxIsRecurring") == null)
      {
        return false;
      }
      else
      {
        return (bool)GetFieldValue("VelririxIsRecurring");
      }
    }

    public void SetIsVelririxRecurring(bool isVelririxRecurring)
    {
      this.SetFieldValue("VelririxIsRecurring", isVelririxRecurring);
    }

    public bool IsSalesforceRecurring()
    {
      // The Salesforce flag is stored under "IsRecurrence", and SetIsSalesforceRecurring writes
      // the same key. The same rule applies: a null gives false and any other non-bool value
      // throws.
      if (GetFieldValue("IsRecurrence") == null)
      {
        return false;
      }
      else
      {
        return (bool)GetFieldValue("IsRecurrence");
      }
    }

    public void SetIsSalesforceRecurring(bool isSalesforceRecurring)
    {
      this.SetFieldValue("IsRecurrence", isSalesforceRecurring);
    }

    /// <summary>
    /// Unlike GetTimestamp, this ignores IsLocalEvent(). For a local event that is also a
    /// Salesforce item, StartAt returns the Salesforce start while GetTimestamp returns the
    /// Velririx start.
    /// </summary>
    public DateTime? StartAt()
    {
      if (this.IsSalesforce())
      {
        DateTime? startAt = this.SalesforceStartAt();
        if (this.IsSalesforceAllDay() && startAt.HasValue)
        {
          return DateUtils.LocalDateTimeFromUtcDateTime(startAt.Value);
        }
        return startAt;
      }
      else
      {
        DateTime? startAt = this.VelririxStartAt();
        if (this.IsVelririxAllDay() && startAt.HasValue)
        {
          return DateUtils.LocalDateTimeFromUtcDateTime(startAt.Value);
        }
        return startAt;
      }
    }

    public DateTime? VelririxStartAt()
    {
      // A long is read as DateTime ticks (100 ns units since 0001-01-01), not as Unix
      // milliseconds. For example, 621355968000000000 ticks is 1970-01-01 00:00. Any other stored
      // type gives null.
      Object dtValue = GetFieldValue("VelririxStartDateTime", "datetime");
      if (dtValue is long)
      {
        return new DateTime((long)dtValue);
      }
      else if (dtValue is DateTime)
      {
        return (DateTime)dtValue;
      }
      return null;
    }

    public void SetVelririxStartAt(DateTime startAt)
    {
      this.SetFieldValue("VelririxStartDateTime", startAt);
    }

    public DateTime? SalesforceStartAt()
    {
      // The Salesforce start uses the same tick and DateTime handling as VelririxStartAt.
      Object dtValue = this.GetFieldValue("StartDateTime", "datetime");
      if (dtValue is long)
      {
        return new DateTime((long)dtValue);
      }
      else if (dtValue is DateTime)
      {
        return (DateTime)dtValue;
      }
      return null;
    }

    public void SetSalesforceStartAt(DateTime startAt)
    {
      SetFieldValue("StartDateTime", startAt);
    }

    /// <summary>
    /// Mirrors StartAt: the source is chosen by IsSalesforce() and an all-day end is converted from
    /// UTC.
    /// </summary>
    public DateTime? EndAt()
    {
      if (this.IsSalesforce())
      {
        DateTime? endAt = this.SalesforceEndAt();
        if (this.IsSalesforceAllDay() && endAt.HasValue)
        {
          return DateUtils.LocalDateTimeFromUtcDateTime(endAt.Value);
        }
        return endAt;
      }
      else
      {
        DateTime? endAt = this.VelririxEndAt();
        if (this.IsVelririxAllDay() && endAt.HasValue)
        {
          return DateUtils.LocalDateTimeFromUtcDateTime(endAt.Value);
        }
        return endAt;
      }
    }

    public DateTime? VelririxEndAt()
    {
      // Decodes the stored end value with the same rules as VelririxStartAt.
      Object dtValue = this.GetFieldValue("VelririxEndDateTime", "datetime");
      if (dtValue is long)
      {
        return new DateTime((long)dtValue);
      }
      else if (dtValue is DateTime)
      {
        return (DateTime)dtValue;
      }
      return null;
    }

    public void SetVelririxEndAt(DateTime endAt)
    {
      this.SetFieldValue("VelririxEndDateTime", endAt);
    }

    public DateTime? SalesforceEndAt()
    {
      // Same decoding as the other three date getters: a long is read as ticks, a DateTime is
      // returned as is, and anything else gives null.
      Object dtValue = this.GetFieldValue("EndDateTime", "datetime");
      if (dtValue is long)
      {
        return new DateTime((long)dtValue);
      }
      else if (dtValue is DateTime)
      {
        return (DateTime)dtValue;
      }
      return null;
    }

    public void SetSalesforceEndAt(DateTime endAt)
    {
      this.SetFieldValue("EndDateTime", endAt);
    }

    public string VelririxLocation()
    {
      return (string)GetFieldValue("VelririxLocation");
    }

    public bool HasHiddenOrDeletedIdentifiers()
    {
      // Any non-null value counts, including a count of 0, so only the absence of the key gives
      // false.
      Object value = GetValue("ios:deletion_detection_count");
      return value != null;

    }

    public void SetVelririxLocation(string velririxLocation)
    {
      this.SetFieldValue("VelririxLocation", velririxLocation);
    }

    public string SalesforceLocation()
    {
      return (string)GetFieldValue("Location");
    }

    public void SetSalesforceLocation(string salesforceLocation)
    {
      this.SetFieldValue("Location", salesforceLocation);
    }

    public Double? VelririxLatitude()
    {
      // The unboxing cast requires a boxed double or null. A boxed int or float throws
      // InvalidCastException.
      return (Double?)GetFieldValue("VelririxLatitude");
    }

    public void SetVelririxLatitude(double velririxLatitude)
    {
      this.SetFieldValue("VelririxLatitude", velririxLatitude);
    }

    public Double? VelririxLongitude()
    {
      return (Double?)GetFieldValue("VelririxLongitude");
    }

    public void SetVelririxLongitude(double velririxLongitude)
    {
      this.SetFieldValue("VelririxLongitude", velririxLongitude);
    }

    // Note: this is a conditional property - may or may not be set in an EventItem.
    public bool IsGeoCoded()
    {
      // Both coordinates must be non-null. A stored 0.0 still counts as geocoded.
      return this.VelririxLatitude() != null && this.VelririxLongitude() != null;
    }

    public string VelririxDescription()
    {
      return (string)GetFieldValue("VelririxDescription");
    }
    public void SetVelririxDescription(string velririxDescription)
    {
      this.SetFieldValue("VelririxDescription", velririxDescription);
    }

    public string SalesforceDescription()
    {
      return (string)GetFieldValue("Description");
    }

    public void SetSalesforceDescription(string salesforceDescription)
    {
      this.SetFieldValue("Description", salesforceDescription);
    }

    public string GetEventOriginalAccountName()
    {
      // Returns the source type, the same value the base class exposes through GetSourceType().
      return this.GetSourceType();
    }
    /// <summary>
    /// Copies type and identifier from old invitees to new ones matched by email. Email lookup is
    /// case-sensitive because the dictionary uses the default string comparer. The same newInvitees
    /// list object is returned.
    /// </summary>
    protected ArrayList UpdateRelationshipForInvitees(ArrayList newInvitees, ArrayList oldInvitees)
    {
      Dictionary<string, JObject> oldInviteesDict = new Dictionary<string, JObject>();
      foreach (EventInvitee oldEventInvitee in oldInvitees)
      {
        // The first old invitee with a given email and a non-empty identifier wins. An entry
        // without an identifier is skipped and does not block a later duplicate that has one.
        if (!String.IsNullOrEmpty(oldEventInvitee.GetEmail()) &&
          !oldInviteesDict.ContainsKey(oldEventInvitee.GetEmail()))
        {
          string eventInviteeType = oldEventInvitee.GetEventInviteeType();
          string identifier = oldEventInvitee.GetIdentifier();
          if (!String.IsNullOrEmpty(identifier))
          {
            oldInviteesDict[oldEventInvitee.GetEmail()] =
              JsonUtils.CreateJsonWithTypeAndIdentifier(eventInviteeType, identifier);
          }
        }
      }
      foreach (EventInvitee item in newInvitees)
      {
        // Need to be careful if it might already have a type and identifier (which 
        // should be in sync.
        if (!String.IsNullOrEmpty(item.GetIdentifier()) &&
          !String.IsNullOrEmpty(item.GetEmail()))
        {
          JObject who;
          // CreateJsonWithTypeAndIdentifier builds the stored value, and its "type" and
          // "identifier" keys are read back here.
          if (oldInviteesDict.TryGetValue(item.GetEmail(), out who) && who != null && who.Type != JTokenType.Null)
          {
            string type = (string)((JObject)who)["type"];
            string identifier = (string)((JObject)who)["identifier"];
            item.InviteeByAddingTypeAndIdentifier(type, identifier);
          }
        }
      }
      return newInvitees;
    }

    // Local Event

    public ArrayList GetLocalAllInvitees()
    {
      // Returns the stored LocalInvitees list as is, or null when unset. The cast throws if
      // something other than an ArrayList was stored.
      object allInvitees = GetProperty("LocalInvitees"); // array not called 'all invitees'
      if (allInvitees == null)
      {
        return null;
      }
      return (ArrayList)allInvitees;
    }

    public void SetLocalAllInvitees(ArrayList localAllInvitees)
    {
      SetProperty("LocalInvitees", localAllInvitees);
    }

    // All of the invitees except the organizer
    public ArrayList GetLocalInvitees()
    {
      // Never returns null: with no stored invitees it returns an empty list. Each element must be
      // an EventInvitee.
      ArrayList allInvitees = new ArrayList();
      ArrayList invitees = this.GetLocalAllInvitees();
      if (invitees != null)
      {
        foreach (EventInvitee item in invitees)
        {
          if (!item.IsOrganizer())
          {
            allInvitees.Add(item);
          }
        }
      }
      return allInvitees;
    }

    EventInvitee GetLocalOrganizer()
    {
      // Returns the first invitee marked as organizer, or null when there are none or the list is
      // unset.
      ArrayList invitees = this.GetLocalAllInvitees();
      if (invitees != null)
      {
        foreach (EventInvitee item in invitees)
        {
          if (item.IsOrganizer())
          {
            return item;
          }
        }
      }
      return null;
    }

    // Velririx Event

    protected ArrayList GetVelririxAllInvitees()
    {
      // A direct cast with no null check; an unset property yields null.
      return (ArrayList)GetProperty("VelririxInvitees");
    }

    protected void SetVelririxAllInvitees(ArrayList velririxAllInvitees)
    {
      SetProperty("VelririxInvitees", velririxAllInvitees);
    }

    // All of the invitees except the organizer
    public ArrayList GetVelririxInvitees()
    {
      // Organizer is given to us as an invitee from Salesforce, so we need to remove that
      // from the list
      ArrayList allInvitees = new ArrayList();
      // Like GetLocalInvitees, this never returns null, and organizers are excluded.
      ArrayList invitees = this.GetVelririxAllInvitees();
      if (invitees != null)
      {
        foreach (EventInvitee item in invitees)
        {
          if (!item.IsOrganizer())
          {
            allInvitees.Add(item);
          }
        }
      }
      return allInvitees;
    }

    EventInvitee GetVelririxOrganizer()
    {
      // Returns the first Velririx invitee marked as organizer, or null.
      ArrayList invitees = this.GetVelririxAllInvitees();
      if (invitees != null)
      {
        foreach (EventInvitee item in invitees)
        {
          if (item.IsOrganizer())
          {
            return item;
          }
        }
      }
      return null;
    }

    protected ArrayList GetSalesforceRelations()
    {
      // This one list holds both parents and attendees, told apart by each EventRelation's flags.
      object whoRelations = GetProperty("WhoRelations");
      if (whoRelations == null)
      {
        return null;
      }
      return (ArrayList)whoRelations;
    }

    protected void SetSalesforceRelations(ArrayList salesforceRelations)
    {
      SetProperty("WhoRelations", salesforceRelations);
    }
    /// <summary>
    /// Returns null only when WhoRelations is unset; otherwise it returns a new list, possibly
    /// empty. Callers test both null and Count for this reason, and removing from the result does
    /// not change the stored relations.
    /// </summary>
    protected ArrayList GetSalesforceParents()
    {
      ArrayList relations = this.GetSalesforceRelations();
      if (relations != null)
      {
        ArrayList parents = new ArrayList();
        foreach (EventRelation eventRelation in relations)
        {
          if (eventRelation.IsParent())
          {
            parents.Add(eventRelation);
          }
        }
        return parents;
      }
      return null;
    }

    /// <summary>
    /// Rebuilds WhoRelations keyed by identifier. Only attendees are seeded, with their parent flag
    /// cleared, so parents missing from the argument are dropped. Trace: stored {A attendee, B
    /// parent} and salesforceParents [B, C] give {A attendee, B parent, C parent}. If the list also
    /// held A, A would become parent and attendee.
    /// </summary>
    protected void SetSalesforceParents(ArrayList salesforceParents)
    {
      // We need to be handle preserving any attendees already on the parents, and if
      // any attendees are updated with isParent TRUE.
      Dictionary<String, EventRelation> theRelations = new Dictionary<string, EventRelation>();
      ArrayList currentRelations = this.GetSalesforceRelations();
      if (currentRelations != null) // Fill theRelations with current data from GetSalesforceRelations
      {
        foreach (EventRelation relation in currentRelations)
        {
          if (relation.IsAttendee())
          {
            // Entries that share an identifier collapse into one, and the last entry wins.
            theRelations[relation.GetIdentifier()] = relation.RelationBySettingIsParent(false);
          }
        }
      }
      if (salesforceParents != null)  // Overlay with data from salesforceParents
      {
        foreach (EventRelation relation in salesforceParents)
        {
          // A new parent enters as parent-only. An existing attendee with the same identifier
          // instead keeps its attendee flag and gains the parent flag.
          EventRelation relationCopy = ((EventRelation)relation).RelationBySettingIsAttendee(false);
          var identifier = relationCopy.GetIdentifier();

          if (theRelations.ContainsKey(identifier))
          {
            EventRelation existingRelation = theRelations[identifier];
            existingRelation = existingRelation.RelationBySettingIsParent(true);
            theRelations[identifier] = existingRelation;
          }
          else
          {
            theRelations[identifier] = relationCopy;
          }
        }
      }
      else // Strip out EventRelation entries that are ONLY parents
      {
        // With a null argument, the seeding step has already cleared the parent flag on every
        // entry, so this pass finds nothing to strip.
        foreach (String item in theRelations.Keys)
        {
          if (theRelations[item].IsParent() && !theRelations[item].IsAttendee())
          {
            theRelations.Remove(item);
          }
        }
      }
      // Now we have a presumably complete set of EventRelation objects, serialize back
      if (theRelations.Values.Count > 0)
      {
        // A non-empty result is stored as a list. An empty result stores null, which makes
        // GetSalesforceParents return null afterwards.
        ArrayList allRelations = new ArrayList();
        allRelations.AddRange(theRelations.Values);
        this.SetSalesforceRelations(allRelations);
      }
      else
      {
        this.SetSalesforceRelations(null);
      }
      // Make sure we update the WhoId
      if (GetSalesforceParents() != null && GetSalesforceParents().Count > 0)
      {
        // If the current Who identifier matches a parent, Who is left unchanged. Otherwise Who
        // moves to the first parent in GetSalesforceParents order, or becomes null when that
        // parent lacks a type or identifier. These SetReferenceFieldValue calls go through the
        // override, so a null Who with many-who off re-enters this method with null.
        if (this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX) != null)
        {
          var whoId = this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX).GetIdentifier();
          EventRelation newWho = null;
          foreach (EventRelation item in GetSalesforceParents())
          {
            if (whoId.Equals(item.GetIdentifier()))
            {
              newWho = item;
              break;
            }
          }
          if (newWho == null)
          {
            var parentsWhoRelations = GetSalesforceParents();
            // Set to first item in parents
            if (!string.IsNullOrEmpty(((EventRelation)parentsWhoRelations[0]).GetEventRelationType()) &&
              !string.IsNullOrEmpty(((EventRelation)parentsWhoRelations[0]).GetIdentifier()))
            {
              ReferenceObject referenceObject = ReferenceObject.FromJson(
                JsonUtils.CreateJsonWithTypeAndIdentifier(((EventRelation)parentsWhoRelations[0]).GetEventRelationType(),
                  ((EventRelation)parentsWhoRelations[0]).GetIdentifier())
              );
              this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, referenceObject);
            }
            else
            {
              this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, null);
            }
          }
        }
        else
        {
          // With no current Who, Who is set from the first parent in the same way as the branch
          // above.
          var parentsWhoRelations = GetSalesforceParents();
          // Set to first item in parents
          if (!string.IsNullOrEmpty(((EventRelation)parentsWhoRelations[0]).GetEventRelationType()) &&
            !string.IsNullOrEmpty(((EventRelation)parentsWhoRelations[0]).GetIdentifier()))
          {
            ReferenceObject referenceObject = ReferenceObject.FromJson(
              JsonUtils.CreateJsonWithTypeAndIdentifier(((EventRelation)parentsWhoRelations[0]).GetEventRelationType(),
                ((EventRelation)parentsWhoRelations[0]).GetIdentifier())
            );
            this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, referenceObject);
          }
          else
          {
            this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, null);
          }
        }
      }
      else
      {
        // With no parents left, Who is cleared. GetSalesforceParents now returns null or an empty
        // list, so the override does not call back into this method.
        this.SetReferenceFieldValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, null);
      }
    }

    /// <summary>
    /// Contact or Person parents allow 50 entries when many-who is on and 1 otherwise; Lead allows
    /// 1; any other type returns without change. Trace with many-who off, Contact X stored, adding
    /// Contact Y with ableToRemove true: maxAllowed is 1 and the trim loop copies nothing, so
    /// SetSalesforceParents([Y]) replaces X.
    /// </summary>
    void AddSalesforceParent(EventRelation parent, bool ableToRemove)
    {
      bool manyWhoEnabled = this.GetManyWhoEnabled();

      String newParentType = parent.GetEventRelationType();
      String newParentIdentifier = parent.GetIdentifier();
      int maxAllowed = 0;
      if ("Contact".Equals(newParentType) || "Person".Equals(newParentType))
      {
        maxAllowed = manyWhoEnabled ? 50 : 1;
      }
      else if ("Lead".Equals(newParentType))
      {
        maxAllowed = manyWhoEnabled ? 1 : 1; // with CAN be many candidates, but only one account
      }
      else
      {
        return; // Only Contact or Person or Lead allowed
      }
      bool alreadyThere = false;
      ArrayList myRelations = this.GetSalesforceParents();
      if (myRelations != null)
      {
        // Iterates a copy, so removing from myRelations during the loop is allowed. Parents of a
        // different type are removed only from this local list; the stored relations change later,
        // through SetSalesforceParents.
        foreach (EventRelation item in new ArrayList(myRelations))
        {
          String itemType = item.GetEventRelationType();
          String itemIdentifier = item.GetIdentifier();
          if (newParentType.Equals(itemType) && newParentIdentifier.Equals(itemIdentifier))
          {
            alreadyThere = true;
          }
          if (!newParentType.Equals(itemType))
          {
            myRelations.Remove(item);
          }
        }
      }
      // If any parent of another type was removed and removal is not allowed, the call aborts.
      // Each GetSalesforceParents call builds a fresh list, so the count comparison shows whether
      // removals happened.
      if (!ableToRemove &&
        this.GetSalesforceParents() != null && myRelations?.Count != this.GetSalesforceParents().Count)
      {
        return;
      }
      // Without permission to remove, a Lead cannot be added while a What reference is set,
      // matching the override that clears What when Who becomes a Lead.
      if (!ableToRemove && "Lead".Equals(newParentType) && this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX) != null)
      {
        return;
      }
      if (alreadyThere)
      {
        return;
      }
      ArrayList newRelations = new ArrayList();
      // At the cap, the call aborts unless removal is allowed; when it is, the first maxAllowed -
      // 1 entries are kept. Below the cap nothing is copied from myRelations, so the list passed
      // on holds only the new parent.
      if (myRelations != null && myRelations.Count >= maxAllowed)
      {
        if (!ableToRemove)
        {
          return;
        }
        for (var i = 0; i < maxAllowed - 1; i++)
        {  // trim off any excess
          newRelations.Add(myRelations[i]);
        }
      }
      newRelations.Add(parent);

      this.SetSalesforceParents(newRelations);
    }

    public ArrayList GetSalesforceAttendees()
    {
      // Never returns null: unset relations give an empty list.
      ArrayList relations = this.GetSalesforceRelations();
      var attendees = new ArrayList();
      if (relations != null)
      {
        foreach (EventRelation event_relation in relations)
        {
          if (event_relation.IsAttendee())
          {
            attendees.Add(event_relation);
          }
        }
      }
      return attendees;
    }

    /// <summary>
    /// This is the mirror of SetSalesforceParents. Parents are seeded with their attendee flag
    /// cleared and the new attendees are overlaid, so attendees missing from the argument are
    /// dropped. Trace: stored {P parent, R attendee} and salesforceAttendees [P, Q] give {P parent
    /// and attendee, Q attendee}.
    /// </summary>
    protected void SetSalesforceAttendees(ArrayList salesforceAttendees)
    {
      // We need to be handle preserving any attendees already on the parents, and if
      // any attendees are updated with isParent TRUE.
      Dictionary<String, EventRelation> theRelations = new Dictionary<string, EventRelation>();
      ArrayList currentRelations = this.GetSalesforceParents();
      if (currentRelations != null) // Fill theRelations with current data from GetSalesforceParents
      {
        foreach (EventRelation relation in currentRelations)
        {
          var relationCopy = ((EventRelation)relation).RelationBySettingIsAttendee(false);
          theRelations[relationCopy.GetIdentifier()] = relationCopy;
        }
      }
      if (salesforceAttendees != null)  // Overlay with data from salesforceAttendees
      {
        foreach (EventRelation relation in salesforceAttendees)
        {
          // A new attendee enters as attendee-only. An existing parent with the same identifier
          // keeps its parent flag and gains the attendee flag.
          EventRelation relationCopy = ((EventRelation)relation).RelationBySettingIsParent(false);
          var identifier = relationCopy.GetIdentifier();
          if (theRelations.ContainsKey(identifier))
          {
            EventRelation existingRelation = theRelations[identifier];
            existingRelation = existingRelation.RelationBySettingIsAttendee(true);
            theRelations[identifier] = existingRelation;
          }
          else
          {
            theRelations[identifier] = relationCopy;
          }
        }
      }
      // Now we have a presumably complete set of EventRelation objects, serialize back
      ArrayList allRelations = new ArrayList();
      // Unlike SetSalesforceParents, this always stores a list, even an empty one, never null. It
      // also does not touch the Who reference.
      allRelations.AddRange(theRelations.Values);
      this.SetSalesforceRelations(allRelations);
    }

    public override ArrayList GetRelatedIdentifiers()
    {
      // Contact identifiers come first, then the opportunity identifier when present.
      // GetContactIds here never returns null.
      ArrayList myIdentifiers = new ArrayList();
      // Get all of the Contact Identifiers (if present)
      myIdentifiers.AddRange(GetContactIds());

      // Add opportunity identifier (if present)
      String opportunityObjectId = GetOpportunityId();
      if (!string.IsNullOrEmpty(opportunityObjectId))
      {
        myIdentifiers.Add(opportunityObjectId);
      }

      return myIdentifiers;
    }
    public static bool IsTypeIsContact(string objectType)
    {
      // "Person" is not in this set, so Person relations, although allowed as parents, are not
      // counted as contact ids.
      return "Contact".Equals(objectType) || "Account".Equals(objectType) || "Lead".Equals(objectType);
    }

    public override ArrayList GetContactIds()
    {
      // Collects contact-type identifiers from Who, What and every relation, whether parent or
      // attendee. The HashSet drops duplicates, so the order of the returned list is not defined.
      HashSet<string> contactIdentifiers = new HashSet<string>();

      ArrayList keys = new ArrayList();
      keys.Add(SharedConstants.FIELD_DATA_WHOID_VELRIRIX);
      keys.Add(SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
      foreach (string item in keys)
      {
        if (this.GetReferenceFieldValue(item) != null)
        {
          ReferenceObject referenceObject = this.GetReferenceFieldValue(item);
          String referenceObjectType = referenceObject?.GetReferenceObjectType();
          String identifier = referenceObject?.GetIdentifier();
          if (!string.IsNullOrEmpty(identifier) && IsTypeIsContact(referenceObjectType))
          {
            contactIdentifiers.Add(identifier);
          }
        }
      }
      if (this.GetSalesforceRelations() != null)
      {
        ArrayList relations = this.GetSalesforceRelations();
        foreach (EventRelation relation in relations)
        {
          var eventRelationType = relation.GetEventRelationType();
          var identifier = relation.GetIdentifier();
          if (!string.IsNullOrEmpty(identifier) && IsTypeIsContact(eventRelationType))
          {
            contactIdentifiers.Add(identifier);
          }
        }
      }
      return new ArrayList(contactIdentifiers.ToArray());
    }

    public override string GetOpportunityId() // Route through WhatId
    {
      // Only an Opportunity What with a non-empty identifier counts; every other case returns
      // null.
      if (this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX) != null)
      {
        var referenceObject = this.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
        String referenceObjectType = referenceObject.GetReferenceObjectType();
        String ident = referenceObject.GetIdentifier();
        if (!String.IsNullOrEmpty(ident) && "Opportunity".Equals(referenceObjectType))
        {
          return ident;
        }
      }
      return null;
    }

    public bool IsLocalEvent()
    {
      // True when either platform's full set of local keys is present.
      return this.IsAndroidLocalEvent() || this.IsIOSLocalEvent();
    }

    protected bool IsAndroidLocalEvent()
    {
      var android_calendar_name = this.GetFieldValue("android:CalendarName")?.ToString();
      var android_account_name = this.GetFieldValue("android:AccountName")?.ToString();
      var android_account_type = this.GetFieldValue("android:AccountType")?.ToString();
      var android_row_id = this.GetFieldValue("android:RowId")?.ToString();
      var android_local_identifier = this.GetFieldValue("android:LocalIdentifier")?.ToString();

      // All five values must be non-empty. UpdateFromDataJson never reads android:RowId, so an
      // event loaded only through it is not Android-local unless RowId was set by some other
      // means.
      return (!String.IsNullOrEmpty(android_calendar_name) &&
        !String.IsNullOrEmpty(android_account_name) &&
        !String.IsNullOrEmpty(android_account_type) &&
        !String.IsNullOrEmpty(android_row_id) &&
        !String.IsNullOrEmpty(android_local_identifier));
    }

    protected bool IsIOSLocalEvent()
    {
      var ios_external = this.GetFieldValue("ios:external_identifier")?.ToString();
      var ios_local = this.GetFieldValue("ios:local_identifier")?.ToString();
      var ios_calendar = this.GetFieldValue("ios:calendar_identifier")?.ToString();
      var ios_calendar_name = this.GetFieldValue("ios:calendar_name")?.ToString();

      // All four iOS identifiers must be non-empty; the date keys are not required.
      return (!String.IsNullOrEmpty(ios_external) &&
        !String.IsNullOrEmpty(ios_local) &&
        !String.IsNullOrEmpty(ios_calendar) &&
        !String.IsNullOrEmpty(ios_calendar_name));
    }

    public virtual bool IsMaster()
    {
      // Returns false by default; subclasses can override it.
      return false;
    }

    public override bool IsActivity()
    {
      // Non-Salesforce items are always activities. A Salesforce item is one only when it is not
      // recurring and its owner identifier exactly matches the current user's Id, using ordinal,
      // case-sensitive string equality. Without a logged-in user the result is false.
      if (!this.IsSalesforce())
      {
        return true; // non-Salesforce items are always activities -- tasks are only salesforce
      }

      // If this event has been explicitly marked as a recurring event
      if (this.IsSalesforceRecurring())
      {
        return false;
      }

      // Otherwise, it's an activity only if its OwnerId value matches the logged in user
      CxUser currentUser = ServiceInteractions.AmoRuntime.CurrentUser;
      if (currentUser == null)
      {
        return false;
      }

      var owner_id = this.GetReferenceFieldValue(SharedConstants.FIELD_OWNERID_VELRIRIX);

      return !string.IsNullOrEmpty(owner_id?.GetIdentifier()) && currentUser.Id == owner_id.GetIdentifier();
    }

    protected bool GetManyWhoEnabled()
    {
      // A missing Salesforce source or missing settings make eventActivitySharing null, and
      // GetValueOrDefault turns that into false.
      bool? eventActivitySharing = SourceProvider.GetSourceByType("salesforce")?.Settings?.EventActivitySharing;
      return eventActivitySharing.GetValueOrDefault();
    }
    private EventRelation ConvertObjectToEventRelation(Object item, bool isParent, bool isAttendee)
    {
      // Any input that is not a ReferenceObject leaves the relation unfilled. The method returns
      // null whenever the built relation lacks an identifier or a type, and SetValue drops those
      // results.
      EventRelation newEventRelation = new EventRelation();
      if (item is ReferenceObject)
      {
        newEventRelation.RelationWithIdentifier(((ReferenceObject)item).GetIdentifier(),
          ((ReferenceObject)item).GetReferenceObjectType(), isParent, isAttendee);
      }

      if (String.IsNullOrEmpty(newEventRelation.GetIdentifier()) ||
          String.IsNullOrEmpty(newEventRelation.GetEventRelationType()))
      {
        return null;
      }

      return newEventRelation;
    }
  }

}
