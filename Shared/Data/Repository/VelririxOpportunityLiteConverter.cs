/*
 * Copies opportunity records between the stored row type ZOPPORTUNITY and the OpportunityLite
 * model in both directions. ConvertDbToItem reads a row into a fresh model, while UpdateDbItem
 * overwrites an existing row and CreateDbItem builds a new one, both from the same field mapping.
 * The close date is shifted by a fixed offset on the way out and shifted back on the way in, and
 * the sync error field list moves between a JSON array string and a string array.
 */
using System;
using System.Collections.Generic;
using Shared.Models.Model;
using NorvoRo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Data.Repository
{
    public static class VelririxOpportunityLiteConverter
    {
		 public static OpportunityLite ConvertDbToItem(ZOPPORTUNITY oppty)
        {
            if (oppty == null) return null;
            var item = OpportunityLite.CreateEmpty();

            // Tracking is turned off while fields are copied and cleared once copying ends, so the
            // returned item starts with no recorded modifications.
            item.TrackChanges(false);

            // Only a stored value of exactly 1 reads as true, and a null flag reads as false.
            item.IsClosed = oppty.ZISCLOSED.GetValueOrDefault() == 1;
            item.IsWon = oppty.ZISWON.GetValueOrDefault() == 1;
            // Adds 978307200 to the stored value: a stored 100 becomes (100000 + 978307200000) /
            // 1000 = 978307300. A null stored date stays null.
            item.CloseDate = oppty.ZCLOSEDATE.HasValue ? (long?)((oppty.ZCLOSEDATE.Value * 1000L) + 978307200000L) / 1000 : null;
            item.Amount = oppty.ZAMOUNT;
            item.ExpectedRevenue = oppty.ZEXPECTEDREVENUE;
            item.Probability = oppty.ZPROBABILITY;
            item.Quantity = oppty.ZQUANTITY;
            item.ForecastCategory = oppty.ZFORECASTCATEGORY;
            item.LeadSource = oppty.ZLEADSOURCE;
            item.Name = oppty.ZNAME;
            item.NextStep = oppty.ZNEXTSTEP;
            item.Description = oppty.ZOPPORTUNITYDESCRIPTION;
            item.StageName = oppty.ZSTAGENAME;
            item.OpportunityType = oppty.ZTYPE;
            item.CompanyRecordId = oppty.ZCOMPANY;
            item.Division = oppty.ZDIVISION;

            //CDM isn't presented in Lite on Demand API, will default to zero.
            item.Source = oppty.ZSOURCE.GetValueOrDefault();
            // A null stored version becomes 0.
            item.Version = oppty.ZVERSION.GetValueOrDefault();

            item.Id = oppty.ZIDENTIFIER;
            item.RecordTypeId = oppty.ZRECORDTYPEID;
            item.LastModifiedDate = oppty.ZLOCALMODIFIEDDATE;

            item.NeedsSync = oppty.ZNEEDSYNC.GetValueOrDefault();
            item.SyncErrorCode = oppty.ZSYNCERRORCODE;
            // A null or empty string gives an empty array; any other text must parse as a JSON
            // array, or JArray.Parse throws.
            item.SyncErrorFields = string.IsNullOrEmpty(oppty.ZSYNCERRORFIELDS) ? new string[] { } : JArray.Parse(oppty.ZSYNCERRORFIELDS).ToObject<string[]>();
            item.SyncErrorMessage = oppty.ZSYNCERRORMESSAGE;
            item.SyncStatus = oppty.ZSYNCSTATUS;

            item.TrackChanges(true);
            item.ClearModificationTracking();
            return item;
        }

        /// <summary>
        /// Does nothing if either argument is null, and leaves ZIDENTIFIER untouched, so the row
        /// keeps its identity.
        /// </summary>
        public static void UpdateDbItem(OpportunityLite source, ZOPPORTUNITY destination)
        {
            if (source == null || destination == null) return;

            destination.ZISCLOSED = source.IsClosed == true ? 1 : 0;
            destination.ZISWON = source.IsWon == true ? 1 : 0;
            // Reverses the offset used when reading, so 978307300 is stored as 100; a null
            // CloseDate stays null through the lifted subtraction.
            destination.ZCLOSEDATE = (long?)(source.CloseDate - 978307200L);

            destination.ZAMOUNT = source.Amount;
            destination.ZEXPECTEDREVENUE = source.ExpectedRevenue;
            // A null probability is stored as 0, so it reads back as 0 rather than null.
            destination.ZPROBABILITY = source.Probability.GetValueOrDefault();
            destination.ZQUANTITY = source.Quantity;
            destination.ZFORECASTCATEGORY = source.ForecastCategory;
            destination.ZLEADSOURCE = source.LeadSource;
            destination.ZNAME = source.Name;
            destination.ZNEXTSTEP = source.NextStep;
            destination.ZOPPORTUNITYDESCRIPTION = source.Description;
            destination.ZSTAGENAME = source.StageName;
            destination.ZTYPE = source.OpportunityType;
            destination.ZCOMPANY = source.CompanyRecordId;
            destination.ZDIVISION = source.Division;
            destination.ZSOURCE = source.Source;

            //Id cannot be overwritten.
            destination.ZRECORDTYPEID = source.RecordTypeId;
            destination.ZLOCALMODIFIEDDATE = source.LastModifiedDate;
            destination.ZVERSION = source.Version;
            destination.ZNEEDSYNC = source.NeedsSync;
            destination.ZSYNCERRORCODE = source.SyncErrorCode;
            // A null array is stored as null, while an empty array is stored as "[]"; both read
            // back as an empty array.
            destination.ZSYNCERRORFIELDS = source.SyncErrorFields == null ? null : JArray.FromObject(source.SyncErrorFields).ToString();
            destination.ZSYNCERRORMESSAGE = source.SyncErrorMessage;
            destination.ZSYNCSTATUS = source.SyncStatus;
        }

        /// <summary>
        /// Unlike the other two methods, a null source throws here instead of returning quietly.
        /// </summary>
        public static ZOPPORTUNITY CreateDbItem(OpportunityLite source)
        {
            if (source == null) throw new NullReferenceException("[source] cannot be null");
            // The identifier is written only when the row is created, because UpdateDbItem never
            // changes it.
            var destination = new ZOPPORTUNITY() { ZIDENTIFIER = source.Id };

            destination.ZISCLOSED = source.IsClosed == true ? 1 : 0;
            destination.ZISWON = source.IsWon == true ? 1 : 0;
            destination.ZCLOSEDATE = (long?)(source.CloseDate - 978307200L);

            destination.ZAMOUNT = source.Amount;
            destination.ZEXPECTEDREVENUE = source.ExpectedRevenue;
            destination.ZPROBABILITY = source.Probability.GetValueOrDefault();
            destination.ZQUANTITY = source.Quantity;
            destination.ZFORECASTCATEGORY = source.ForecastCategory;
            destination.ZLEADSOURCE = source.LeadSource;
            destination.ZNAME = source.Name;
            destination.ZNEXTSTEP = source.NextStep;
            destination.ZOPPORTUNITYDESCRIPTION = source.Description;
            destination.ZSTAGENAME = source.StageName;
            destination.ZTYPE = source.OpportunityType;
            destination.ZCOMPANY = source.CompanyRecordId;
            destination.ZDIVISION = source.Division;
            destination.ZSOURCE = source.Source;
            destination.ZVERSION = source.Version;
            destination.ZRECORDTYPEID = source.RecordTypeId;
            destination.ZLOCALMODIFIEDDATE = source.LastModifiedDate;

            // A new row starts with no pending sync and no sync error details, whatever the source
            // holds; only the sync status is copied.
            destination.ZNEEDSYNC = 0;
            destination.ZSYNCERRORCODE = null;
            destination.ZSYNCERRORFIELDS = null;
            destination.ZSYNCERRORMESSAGE = null;
            destination.ZSYNCSTATUS = source.SyncStatus;
            return destination;
        }

    }
}
