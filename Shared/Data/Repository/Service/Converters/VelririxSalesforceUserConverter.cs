/*
 * Maps between the SalesforceUser model and the ZSALESFORCEUSER SQLite row. ConvertDbToItem builds
 * a model, ConvertItemToDb builds a new row, and UpdateItem overwrites an existing row. Flags are
 * stored as integers where only 1 reads back as true. Nullable model values collapse to 0, except
 * the needs-sync flag, which keeps null. All dates are Unix seconds.
 */
using System;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    using Models.Model;
    using Utils;

    /// <summary>
    /// Converter for converting Sqlite ZSALESFORCEUSER to and from SalesforceUser
    /// </summary>
    public static class VelririxSalesforceUserConverter
    {
        /// <summary>
        /// Function that converts Sqlite ZSALESFORCEUSER to SalesforceUser
        /// </summary>
        /// <param name="user"> user to convert to SalesforceUser </param>
        /// <returns> SalesforceUser </returns>
        public static SalesforceUser ConvertDbToItem(ZSALESFORCEUSER user)
        {
            // The row must be non-null, since its members are read without a null check.
            var output = new SalesforceUser();

            // Only a stored 1 reads as true; any other value reads as false.
            output.SetIsActive(user.ZISACTIVE == 1);
            output.SetCurrentSalesforceUser(user.ZISCURRENTUSER == 1);
            output.SetSourceId(user.ZSOURCE);
            output.SetDefaultISOCurrencyCode(user.ZDEFAULTCURRENCYISOCODE);
            output.SetCompanyName(user.ZCOMPANYNAME);
            output.SetVisitedAt(DateUtils.UnixTimeSecondsToDateTime(user.ZVISITEDAT));
            output.SetFirstName(user.ZFIRSTNAME);
            output.SetRecordId(user.ZIDENTIFIER, false);
            output.SetLanguageLocale(user.ZLANGUAGELOCALE);
            output.SetLastName(user.ZLASTNAME);
            output.SetPhotoUrl(user.ZPHOTOURL);
            output.SetSectionName(user.ZSECTIONNAME);
            output.SetSortKey(user.ZSORTKEY);

            // Record Fields
            output.SetTombstoned(user.ZISTOMBSTONED == 1);
            // ZNEEDSYNC is the only flag kept three-state, so a null column stays null on the
            // model and survives a round trip through ConvertItemToDb.
            output.SetNeedsSync(user.ZNEEDSYNC == null ? (bool?)null : user.ZNEEDSYNC == 1);
            output.SetLastModifiedDate(DateUtils.UnixTimeSecondsToDateTime(user.ZLOCALMODIFIEDDATE));

            // Division is set only for non-empty text, so a null or empty column leaves the
            // model's own default in place.
            if (!string.IsNullOrEmpty(user.ZDIVISION))
            {
                output.SetDivision(user.ZDIVISION);
            }

            return output;
        }

        /// <summary>
        /// Function that converts SalesforceUser into Sqlite SalesforceUser
        /// </summary>
        /// <param name="item"> SalesforceUser to convert into Sqlite specific SalesforceUser </param>
        /// <returns> returns Sqlite specifc SalesforceUser record </returns>
        public static ZSALESFORCEUSER ConvertItemToDb(SalesforceUser item)
        {
            // A null model yields a null row instead of throwing.
            if (item == null)
            {
                return null;
            }

            // Nullable values are read once into locals. Below, null active and tombstoned flags
            // are written as 0, the same as false, and a null source id also becomes 0.
            bool? isActive = item.IsActive();
            int? sourceId = item.GetSourceId();
            bool? needsSync = item.GetNeedsSync();
            bool? isTombstoned = item.IsTombstoned();

            // ZISCURRENTUSER is written here but not in UpdateItem, which leaves that column
            // unchanged on an existing row.
            return new ZSALESFORCEUSER
            {
                ZISACTIVE = isActive == null ? 0 : (isActive == true ? 1 : 0),
                ZISCURRENTUSER = item.IsCurrentSalesforceUser() ? 1 : 0,
                ZSOURCE = sourceId == null ? 0 : (int)sourceId,
                ZVISITEDAT = DateUtils.DateTimeToUnixTimeSeconds(item.GetVisitedAt()),
                ZCOMPANYNAME = item.GetCompanyName(),
                ZDEFAULTCURRENCYISOCODE = item.GetDefaultISOCurrencyCode(),
                ZFIRSTNAME = item.GetFirstName(),
                ZIDENTIFIER = item.GetRecordId(),
                ZLANGUAGELOCALE = item.GetLanguageLocale(),
                ZLASTNAME = item.GetLastName(),
                ZPHOTOURL = item.GetPhotoUrl(),
                ZSECTIONNAME = item.GetSectionName(),
                ZSORTKEY = item.GetSortKey(),
                ZISTOMBSTONED = isTombstoned == null ? 0 : (isTombstoned == true ? 1 : 0),
                ZNEEDSYNC = needsSync == null ? (int?)null : (needsSync == true ? 1 : 0),
                ZLOCALMODIFIEDDATE = DateUtils.DateTimeToUnixTimeSeconds(item.GetLastModifiedDate()),
                ZDIVISION = item.GetDivision(),
            };
        }

        /// <summary>
        /// Function that updates an existing Sqlite SalesforceUser with SalesforceUser data
        /// </summary>
        /// <param name="current"> current Sqlite ZSALESFORCEUSER in database </param>
        /// <param name="item"> update data for Sqlite SalesforceUser </param>
        public static void UpdateItem(ZSALESFORCEUSER current, SalesforceUser item)
        {
            // Applies the same mappings as ConvertItemToDb to an existing row in place; current
            // and item must both be non-null.
            bool? isActive = item.IsActive();
            int? sourceId = item.GetSourceId();
            bool? needsSync = item.GetNeedsSync();
            bool? isTombstoned = item.IsTombstoned();

            current.ZISACTIVE = isActive == null ? 0 : (isActive == true ? 1 : 0);
            current.ZSOURCE = sourceId == null ? 0 : (int) sourceId;
            current.ZVISITEDAT = DateUtils.DateTimeToUnixTimeSeconds(item.GetVisitedAt());
            current.ZCOMPANYNAME = item.GetCompanyName();
            current.ZDEFAULTCURRENCYISOCODE = item.GetDefaultISOCurrencyCode();
            current.ZFIRSTNAME = item.GetFirstName();
            current.ZIDENTIFIER = item.GetRecordId();
            current.ZLANGUAGELOCALE = item.GetLanguageLocale();
            current.ZLASTNAME = item.GetLastName();
            current.ZPHOTOURL = item.GetPhotoUrl();
            current.ZSECTIONNAME = item.GetSectionName();
            current.ZSORTKEY = item.GetSortKey();
            current.ZISTOMBSTONED = isTombstoned == null ? 0 : (isTombstoned == true ? 1 : 0);
            // Keeps null distinct from false: a null needsSync gives a null column, false gives 0,
            // and true gives 1.
            current.ZNEEDSYNC = needsSync == null ? (int?)null : (needsSync == true ? 1 : 0);
            current.ZLOCALMODIFIEDDATE = DateUtils.DateTimeToUnixTimeSeconds(item.GetLastModifiedDate());
            current.ZDIVISION = item.GetDivision();
        }
    }
}
