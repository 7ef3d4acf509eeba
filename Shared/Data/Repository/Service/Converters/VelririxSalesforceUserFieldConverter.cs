using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    using Models.Model;

    /// <summary>
    /// Converter for converting Sqlite ZSALESFORCEUSERFIELD to and from SalesforceUserField
    /// </summary>
    public static class VelririxSalesforceUserFieldConverter
    {
        /// <summary>
        /// Function that converts Sqlite ZSALESFORCEUSERFIELD to SalesforceUserField
        /// </summary>
        /// <param name="field"> field to convert to SalesforceUserField </param>
        /// <returns> SalesforceUserField </returns>
        public static SalesforceUserField ConvertDbToItem(ZSALESFORCEUSERFIELD field)
        {
            // A null row yields null rather than an exception, so callers of this converter must
            // expect null results.
            if (field == null)
            {
                return null;
            }

            return new SalesforceUserField(field.ZUSER, field.ZKEY, field.ZVALUE);
        }

        /// <summary>
        /// Function that converts SalesforceUserField into Sqlite specific SalesforceUserField
        /// </summary>
        /// <param name="item"> SalesforceUserField to convert into Sqlite specific SalesforceUserField </param>
        /// <returns> returns Sqlite specifc SalesforceUserField record </returns>
        public static ZSALESFORCEUSERFIELD ConvertItemToDb(SalesforceUserField item)
        {
            // Mirrors the null handling of ConvertDbToItem: a null item gives a null row.
            if (item == null)
            {
                return null;
            }

            return new ZSALESFORCEUSERFIELD
            {
                ZUSER = item.User,
                ZKEY = item.Key,
                ZVALUE = item.Value,
            };
        }

        /// <summary>
        /// Function that updates an existing Sqlite ZSALESFORCEUSERFIELD with SalesforceUserField item data
        /// </summary>
        /// <param name="current"> current Sqlite ZSALESFORCEUSERFIELD in database </param>
        /// <param name="item"> update data for Sqlite ZSALESFORCEUSERFIELD </param>
        public static void UpdateItem(ZSALESFORCEUSERFIELD current, SalesforceUserField item)
        {
            // Neither argument is null-checked. All three columns are overwritten, including the
            // owning user, so an update can move the field to another user.
            current.ZUSER = item.User;
            current.ZKEY = item.Key;
            current.ZVALUE = item.Value;
        }
    }
}
