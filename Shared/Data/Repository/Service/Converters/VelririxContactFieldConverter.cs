/*
 * Copies contact field rows (ZCONTACTFIELD) to and from ModelField key/value entries, one column
 * per value: ZCONTACT to the parent record id, Z3_CONTACT to the merged id, and ZKEY and ZVALUE to
 * the key and value.
 */
using System.Data.Entity;
using Shared.Contact;
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    public static class VelririxContactFieldConverter
    {
        public static IModelField ConvertDbToItem(ZCONTACTFIELD field)
        {
            return new ModelField(field.ZCONTACT, field.Z3_CONTACT, field.ZKEY, field.ZVALUE);
        }

        public static ZCONTACTFIELD ConvertItemToDb(IModelField item)
        {
            return new ZCONTACTFIELD()
            {
                ZCONTACT = item.GetParentRecordId(),
                Z3_CONTACT = item.GetMergedId(),
                ZKEY = item.GetKey(),
                ZVALUE = item.GetValue()
            };
        }

        /// <summary>
        /// Overwrites all four columns of an existing row in place.
        /// </summary>
        public static void UpdateItem(ZCONTACTFIELD current, IModelField item)
        {
            current.ZCONTACT = item.GetParentRecordId();
            current.Z3_CONTACT = item.GetMergedId();
            current.ZKEY = item.GetKey();
            current.ZVALUE = item.GetValue();
        }
    }
}
