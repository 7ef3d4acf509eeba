using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    using Models.Model;

    /// <summary>
    /// Converter for converting Sqlite ZCONTACTEMAIL to and from email item
    /// </summary>
    public static class VelririxEmailConverter
    {
        /// <summary>
        /// Function that converts Sqlite ZCONTACTEMAIL to email item
        /// </summary>
        /// <param name="email"> email to convert to email item passed </param>
        /// <returns>email item</returns>
        public static Email ConvertDbToItem(ZCONTACTEMAIL email)
        {
            // Builds a new item field by field from the row. The row is not null-checked, so a
            // null row throws NullReferenceException.
            var output = new Email();

            output.SetAllowsMatches(email.ZALLOWSMATCHES);
            output.SetEmailContactId(email.ZCONTACT);
            output.SetZ3Contact(email.Z3_CONTACT);
            output.SetEmailUserId(email.ZUSER);
            output.SetEmailValue(email.ZEMAIL);
            output.SetKey(email.ZKEY);
            output.SetEmailLabel(email.ZLABEL);
            output.SetNormalizedEmail(email.ZNORMALIZEDEMAIL);

            return output;
        }

        /// <summary>
        /// Function that converts email into Sqlite specific email
        /// </summary>
        /// <param name="item"> email to convert into Sqlite specific email </param>
        /// <returns> returns Sqlite specifc email record </returns>
        public static ZCONTACTEMAIL ConvertItemToDb(Email item)
        {
            // ZALLOWSMATCHES is collapsed to 0 or 1. A value of 1 stays 1, and any other value,
            // such as 2 or -1, is stored as 0.
            return new ZCONTACTEMAIL()
            {
                ZALLOWSMATCHES = item.GetAllowsMatches() == 1 ? 1 : 0,
                ZCONTACT = item.GetEmailContactId(),
                Z3_CONTACT = item.GetZ3Contact(),
                ZUSER = item.GetEmailUserId(),
                ZEMAIL = item.GetEmailValue(),
                ZKEY = item.GetKey(),
                ZLABEL = item.GetLabel(),
                ZNORMALIZEDEMAIL = item.GetNormalizedEmail(),
            };
        }

        /// <summary>
        /// Function that updates an existing Sqlite ZCONTACTEMAIL with email item data
        /// </summary>
        /// <param name="current"> current Sqlite ZCONTACTEMAIL in database </param>
        /// <param name="item"> update data for Sqlite ZCONTACTEMAIL </param>
        public static void UpdateItem(ZCONTACTEMAIL current, Email item)
        {
            // Unlike ConvertItemToDb, the allows-matches value is copied as is. A value other than
            // 0 or 1 therefore reaches the existing row unchanged.
            current.ZALLOWSMATCHES = item.GetAllowsMatches();
            current.ZCONTACT = item.GetEmailContactId();
            current.Z3_CONTACT = item.GetZ3Contact();
            current.ZUSER = item.GetEmailUserId();
            current.ZEMAIL = item.GetEmailValue();
            current.ZKEY = item.GetKey();
            current.ZLABEL = item.GetLabel();
            current.ZNORMALIZEDEMAIL = item.GetNormalizedEmail();
        }
    }
}
