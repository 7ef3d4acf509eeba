using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    using Models.Model;

    /// <summary>
    /// Converter for converting Sqlite ZOPPORTUNITYROLE to and from OpportunityRole item
    /// </summary>
    public static class VelririxOpportunityRoleConverter
    {
        /// <summary>
        /// Function that converts Sqlite ZOPPORTUNITYROLE to OpportunityRole item
        /// </summary>
        /// <param name="role"> Role to convert to OpportunityRole item passed </param>
        /// <returns> OpportunityRole item </returns>
        public static OpportunityRole ConvertDbToItem(ZOPPORTUNITYROLE role)
        {
            // The fourth argument is always false. ZISPRIMARY counts as primary only when it
            // equals 1, and Z3_CONTACT is not read back even though both writers store
            // GetMergedId().
            return new OpportunityRole(role.ZOPPORTUNITY, role.ZCONTACT, role.ZROLE, false, role.ZISPRIMARY == 1);
        }

        /// <summary>
        /// Function that converts OpportunityRole into Sqlite specific ZOPPORTUNITYROLE
        /// </summary>
        /// <param name="item"> OpportunityRole to convert into Sqlite specific ZOPPORTUNITYROLE </param>
        /// <returns> returns ZOPPORTUNITYROLE Sqlite specifc ZOPPORTUNITYROLE record </returns>
        public static ZOPPORTUNITYROLE ConvertItemToDb(OpportunityRole item)
        {
            // IsPrimary is stored as 1 or 0, which matches the == 1 test used when reading.
            return new ZOPPORTUNITYROLE()
            {
                ZOPPORTUNITY = item.OpportunityId,
                ZCONTACT = item.ContactRecordId,
                ZROLE = item.Role,
                ZISPRIMARY = item.IsPrimary ? 1 : 0,
                Z3_CONTACT = item.GetMergedId(),
            };
        }

        /// <summary>
        /// Function that updates an existing Sqlite ZOPPORTUNITYROLE with OpportunityRole item data
        /// </summary>
        /// <param name="current"> current Sqlite ZOPPORTUNITYROLE in database </param>
        /// <param name="item"> updated data for Sqlite ZOPPORTUNITYROLE </param>
        public static void UpdateItem(ZOPPORTUNITYROLE current, OpportunityRole item)
        {
            // Writes the same five columns as ConvertItemToDb, so an updated row and a freshly
            // converted row hold identical values.
            current.ZCONTACT = item.ContactRecordId;
            current.ZOPPORTUNITY = item.OpportunityId;
            current.ZROLE = item.Role;
            current.ZISPRIMARY = item.IsPrimary ? 1 : 0;
            current.Z3_CONTACT = item.GetMergedId();
        }
    }
}
