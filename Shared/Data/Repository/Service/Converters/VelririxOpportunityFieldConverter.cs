using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    using Models.Model;
    using Models.CoreModel;

    /// <summary>
    /// Converter for converting Sqlite ZOPPORTUNITYFIELD to and from Field item
    /// </summary>
    public static class VelririxOpportunityFieldConverter
    {
        /// <summary>
        /// Function that converts Sqlite ZOPPORTUNITYFIELD to field item
        /// </summary>
        /// <param name="field"> field to convert to field item passed </param>
        /// <returns> field item </returns>
        public static IModelField ConvertDbToItem(ZOPPORTUNITYFIELD field)
        {
            // The entity type is always Opportunity here. The writers below store only the parent
            // id, key and value, so the type is not kept in the row.
            return new ModelField(field.ZOPPORTUNITY, EntityType.Opportunity, field.ZKEY, field.ZVALUE);
        }

        /// <summary>
        /// Function that converts opportunity field into Sqlite specific opportunity field
        /// </summary>
        /// <param name="item"> opportunity field to convert into Sqlite specific opportunity field </param>
        /// <returns> returns Sqlite specifc opportunity field record </returns>
        public static ZOPPORTUNITYFIELD ConvertItemToDb(IModelField item)
        {
            return new ZOPPORTUNITYFIELD()
            {
                ZOPPORTUNITY = item.GetParentRecordId(),
                ZKEY = item.GetKey(),
                ZVALUE = item.GetValue(),
            };
        }

        /// <summary>
        /// Function that updates an existing Sqlite ZOPPORTUNITYFIELD with field item data
        /// </summary>
        /// <param name="current"> current Sqlite ZOPPORTUNITYFIELD in database </param>
        /// <param name="item"> update data for Sqlite ZOPPORTUNITYFIELD </param>
        public static void UpdateItem(ZOPPORTUNITYFIELD current, IModelField item)
        {
            // Every mapped column is overwritten, including the parent id. Updating with an item
            // that has another parent moves the row to that opportunity.
            current.ZOPPORTUNITY = item.GetParentRecordId();
            current.ZKEY = item.GetKey();
            current.ZVALUE = item.GetValue();
        }
    }
}
