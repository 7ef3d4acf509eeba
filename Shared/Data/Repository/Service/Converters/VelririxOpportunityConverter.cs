/*
 * Maps between the Opportunity model and the ZOPPORTUNITY SQLite row in three ways:
 * ConvertItemToDb builds a new row, ConvertDbToItem builds a model from a row, and UpdateItem
 * overwrites an existing row in place. The private helpers set the column encodings. Nullable
 * flags become 0/1 integers, sync error field names become one comma-joined text column, and the
 * sync status enum is stored as its name. The close date is counted in seconds from a fixed
 * reference instant, while the modified and visited dates use plain Unix seconds. ConvertItemToDb
 * and UpdateItem write the same set of columns, and ConvertDbToItem reads them back.
 */
using static Shared.Models.CoreModel.Enums;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utils;
    using Models.Model;

    /// <summary>
    /// Converter for converting Sqlite ZOPPORTUNITY to and from Opportunity item
    /// </summary>
    public static class VelririxOpportunityConverter
    {
        /// <summary>
        /// Milliseconds between the Unix epoch and 2001-01-01
        /// </summary>
        private const long ReferenceDateOffsetMilliseconds = 978307200000L;

        /// <summary>
        /// Milliseconds in one second
        /// </summary>
        private const long MillisecondsPerSecond = 1000L;

        /// <summary>
        /// Collapses a nullable flag to the 0/1 column form: only true gives 1, so false and null
        /// both give 0. A null flag therefore reads back as false through IntToBool.
        /// </summary>
        private static int BoolToInt(bool? x)
        {
            return x.HasValue && x.Value ? 1 : 0;
        }

        /// <summary>
        /// Joins sync error field names with commas for a single text column. An empty sequence
        /// gives null rather than an empty string, and CvsToList turns that null back into an empty
        /// list.
        /// </summary>
        private static string ToCsv(IEnumerable<string> data)
        {
            // Uses the input directly when it is already an array, otherwise copies it once, so
            // Any and Join do not enumerate a lazy sequence twice.
            var stringEnumeratedData = data as string[] ?? data.ToArray();
            return stringEnumeratedData.Any() ? string.Join(",", stringEnumeratedData) : null;
        }

        /// <summary>
        /// Inverse of BoolToInt for columns that may be null: null stays null, 1 gives true, and
        /// any other value, such as 0 or 2, gives false.
        /// </summary>
        private static bool? IntToBool(int? x)
        {
            return x == null ? (bool?) null : x == 1;
        }

        /// <summary>
        /// Splits the text written by ToCsv. Null or empty text yields an empty list, and a field
        /// name that itself contained a comma comes back as two entries.
        /// </summary>
        private static List<string> CvsToList(string data)
        {
            return string.IsNullOrEmpty(data) ? new List<string>() : data.Split(',').ToList();
        }

        /// <summary>
        /// Reverses the enum name written to ZSYNCSTATUS by comparing the text against each listed
        /// status name with case-sensitive string equality.
        /// </summary>
        private static RecordSyncStatus ParseRecordSyncStatus(string data)
        {
            // Null or empty column text maps to None without scanning the list.
            if (string.IsNullOrEmpty(data))
            {
                return RecordSyncStatus.None;
            }

            foreach (RecordSyncStatus status in new RecordSyncStatus[]
            {
                RecordSyncStatus.Error,
                RecordSyncStatus.Invalid,
                RecordSyncStatus.None,
                RecordSyncStatus.Pending,
                RecordSyncStatus.Success,
                RecordSyncStatus.Unknown,
            })
            {
                if (status.ToString() == data)
                {
                    return status;
                }
            }

            // Text that matches none of the listed names, including a listed name in different
            // case, also falls back to None.
            return RecordSyncStatus.None;
        }

        /// <summary>
        /// Function that converts opportunity to Sqlite opportunity
        /// </summary>
        /// <param name="item"> opportunity to convert into Sqlite opportunity </param>
        /// <returns> returns Sqlite specific opportunity record </returns>
        public static ZOPPORTUNITY ConvertItemToDb(Opportunity item)
        {
            // A null model yields a null row instead of throwing.
            if (item == null)
            {
                return null;
            }

            // The close date is stored as seconds from the reference instant rather than Unix
            // seconds. For example, a close date 86400000 ms past that instant is stored as 86400.
            // ZLOCALMODIFIEDDATE and ZVISITEDAT stay plain Unix seconds.
            return new ZOPPORTUNITY()
            {
                ZAMOUNT = item.Amount,
                ZCLOSEDATE = (DateUtils.DateTimeToUnixTimeMilliseconds(item.CloseDate) - ReferenceDateOffsetMilliseconds) / MillisecondsPerSecond,
                ZCOMPANY = item.CompanyRecordId,
                ZEXPECTEDREVENUE = item.ExpectedRevenue,
                ZFORECASTCATEGORY = item.ForecastCategory,
                ZIDENTIFIER = item.GetRecordId(),
                ZISCLOSED = BoolToInt(item.IsClosed),
                ZISINLIST1 = item.GetIsInList(1),
                ZISINLIST2 = item.GetIsInList(2),
                ZISINLIST3 = item.GetIsInList(3),
                ZISINLIST4 = item.GetIsInList(4),
                ZISINLIST5 = item.GetIsInList(5),
                ZISINLIST6 = item.GetIsInList(6),
                ZISINLIST7 = item.GetIsInList(7),
                ZISINLIST8 = item.GetIsInList(8),
                ZISINLIST9 = item.GetIsInList(9),
                ZISINLIST10 = item.GetIsInList(10),
                ZISTOMBSTONED = BoolToInt(item.IsTombstoned()),
                ZISWON = BoolToInt(item.IsWon),
                ZLEADSOURCE = item.LeadSource,
                ZLOCALMODIFIEDDATE = DateUtils.DateTimeToUnixTimeSeconds(item.GetLastModifiedDate()),
                ZNAME = item.Name,
                ZNEEDSYNC = BoolToInt(item.GetNeedsSync()),
                ZNEXTSTEP = item.NextStep,
                ZOPPORTUNITYDESCRIPTION = item.Description,
                ZPROBABILITY = item.Probability,
                ZQUANTITY = item.Quantity,
                ZRECORDTYPEID = item.GetRecordTypeId(),
                ZSOURCE = item.GetSourceId(),
                ZSTAGENAME = item.StageName,
                ZSYNCERRORCODE = item.GetSyncErrorCode(),
                ZSYNCERRORFIELDS = ToCsv(item.GetSyncErrorFields()),
                ZSYNCERRORMESSAGE = item.GetSyncErrorMessage(),
                ZSYNCSTATUS = item.GetRecordSyncStatus().ToString(),
                ZTYPE = item.OpportunityType,
                ZVERSION = item.GetVersion(),
                ZVISITEDAT = DateUtils.DateTimeToUnixTimeSeconds(item.VisitedAt),
            };
        }

        /// <summary>
        /// Function that converts Sqlite opportunity to opportunity
        /// </summary>
        /// <param name="oppty"> opportunity to convert to opportunity </param>
        /// <returns>opportunity</returns>
        public static Opportunity ConvertDbToItem(ZOPPORTUNITY oppty)
        {
            // A null row gives a null model, mirroring ConvertItemToDb.
            if (oppty == null)
            {
                return null;
            }

            // CloseDate reverses the stored formula: a stored 86400 becomes 86400 * 1000 +
            // 978307200000 = 978393600000 Unix milliseconds. IsClosed and IsWon keep null for null
            // columns.
            var output = new Opportunity
            {
                IsClosed = IntToBool(oppty.ZISCLOSED),
                IsWon = IntToBool(oppty.ZISWON),
                CloseDate = DateUtils.UnixTimeMillisecondsToDateTime((oppty.ZCLOSEDATE * MillisecondsPerSecond) + ReferenceDateOffsetMilliseconds),
                Amount = oppty.ZAMOUNT,
                ExpectedRevenue = oppty.ZEXPECTEDREVENUE,
                Probability = oppty.ZPROBABILITY,
                Quantity = oppty.ZQUANTITY,
                ForecastCategory = oppty.ZFORECASTCATEGORY,
                LeadSource = oppty.ZLEADSOURCE,
                Name = oppty.ZNAME,
                NextStep = oppty.ZNEXTSTEP,
                Description = oppty.ZOPPORTUNITYDESCRIPTION,
                StageName = oppty.ZSTAGENAME,
                OpportunityType = oppty.ZTYPE,
                CompanyRecordId = oppty.ZCOMPANY,
            };

            // Group Membership
            output.SetIsInList(1, oppty.ZISINLIST1);
            // List slots 1 to 10 map one to one onto ZISINLIST1 to ZISINLIST10, and their values
            // pass through with no 0/1 conversion.
            output.SetIsInList(2, oppty.ZISINLIST2);
            output.SetIsInList(3, oppty.ZISINLIST3);
            output.SetIsInList(4, oppty.ZISINLIST4);
            output.SetIsInList(5, oppty.ZISINLIST5);
            output.SetIsInList(6, oppty.ZISINLIST6);
            output.SetIsInList(7, oppty.ZISINLIST7);
            output.SetIsInList(8, oppty.ZISINLIST8);
            output.SetIsInList(9, oppty.ZISINLIST9);
            output.SetIsInList(10, oppty.ZISINLIST10);

            // Record Fields
            output.SetSourceId(oppty.ZSOURCE);
            output.SetRecordId(oppty.ZIDENTIFIER, false);
            output.SetRecordTypeId(oppty.ZRECORDTYPEID);
            output.SetVersion(oppty.ZVERSION);
            // Tombstoned and needs-sync keep null when the column is null, because IntToBool
            // preserves it.
            output.SetTombstoned(IntToBool(oppty.ZISTOMBSTONED));
            // The modified and visited columns are read as plain Unix seconds with no reference
            // offset, matching how both writers store them.
            output.SetLastModifiedDate(DateUtils.UnixTimeSecondsToDateTime(oppty.ZLOCALMODIFIEDDATE));
            output.SetNeedsSync(IntToBool(oppty.ZNEEDSYNC));
            output.SetSyncErrorCode(oppty.ZSYNCERRORCODE);
            output.SetSyncErrorFields(CvsToList(oppty.ZSYNCERRORFIELDS));
            output.SetSyncErrorMessage(oppty.ZSYNCERRORMESSAGE);
            // Restores the enum from the name text that both writers store through ToString.
            output.SetRecordSyncStatus(ParseRecordSyncStatus(oppty.ZSYNCSTATUS));
            output.VisitedAt = DateUtils.UnixTimeSecondsToDateTime(oppty.ZVISITEDAT);

            return output;
        }

        /// <summary>
        /// Function that updates an existing Sqlite opportunity with opportunity data
        /// </summary>
        /// <param name="current"> current Sqlite opportunity in database </param>
        /// <param name="item"> update data for Sqlite opportunity </param>
        public static void UpdateItem(ZOPPORTUNITY current, Opportunity item)
        {
            // Overwrites the tracked row in place with the same column set as ConvertItemToDb.
            // Neither current nor item is checked for null, so both must be non-null.
            current.ZISCLOSED = BoolToInt(item.IsClosed);
            current.ZISWON = BoolToInt(item.IsWon);
            current.ZCOMPANY = item.CompanyRecordId;
            current.ZSOURCE = item.GetSourceId();
            // Same close-date formula as ConvertItemToDb, so a row updated here reads back
            // identically to a freshly converted one.
            current.ZCLOSEDATE = (DateUtils.DateTimeToUnixTimeMilliseconds(item.CloseDate) - ReferenceDateOffsetMilliseconds) / MillisecondsPerSecond;

            // Group Membership
            current.ZISINLIST1 = item.GetIsInList(1);
            current.ZISINLIST2 = item.GetIsInList(2);
            current.ZISINLIST3 = item.GetIsInList(3);
            current.ZISINLIST4 = item.GetIsInList(4);
            current.ZISINLIST5 = item.GetIsInList(5);
            current.ZISINLIST6 = item.GetIsInList(6);
            current.ZISINLIST7 = item.GetIsInList(7);
            current.ZISINLIST8 = item.GetIsInList(8);
            current.ZISINLIST9 = item.GetIsInList(9);
            current.ZISINLIST10 = item.GetIsInList(10);

            // Native fields
            current.ZAMOUNT = item.Amount;
            current.ZEXPECTEDREVENUE = item.ExpectedRevenue;
            current.ZPROBABILITY = item.Probability;
            current.ZQUANTITY = item.Quantity;
            current.ZFORECASTCATEGORY = item.ForecastCategory;
            current.ZIDENTIFIER = item.GetRecordId();
            current.ZLEADSOURCE = item.LeadSource;
            current.ZNAME = item.Name;
            current.ZNEXTSTEP = item.NextStep;
            current.ZOPPORTUNITYDESCRIPTION = item.Description;
            current.ZRECORDTYPEID = item.GetRecordTypeId();
            current.ZSTAGENAME = item.StageName;
            current.ZTYPE = item.OpportunityType;

            // Record fields
            current.ZISTOMBSTONED = BoolToInt(item.IsTombstoned());
            current.ZLOCALMODIFIEDDATE = DateUtils.DateTimeToUnixTimeSeconds(item.GetLastModifiedDate());
            // A null needs-sync flag is written as 0, so after an update it reads back as false
            // rather than null.
            current.ZNEEDSYNC = BoolToInt(item.GetNeedsSync());
            current.ZSYNCERRORCODE = item.GetSyncErrorCode();
            current.ZSYNCERRORFIELDS = ToCsv(item.GetSyncErrorFields());
            current.ZSYNCERRORMESSAGE = item.GetSyncErrorMessage();
            // Stores the enum name, which ParseRecordSyncStatus matches on the way back.
            current.ZSYNCSTATUS = item.GetRecordSyncStatus().ToString();
            current.ZVERSION = item.GetVersion();
            current.ZVISITEDAT = DateUtils.DateTimeToUnixTimeSeconds(item.VisitedAt);
        }
    }
}
