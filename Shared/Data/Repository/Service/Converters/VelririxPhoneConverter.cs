using System;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    using Models.Model;

    /// <summary>
    /// Converter for converting Sqlite ZPHONE to and from phone item
    /// </summary>
    public static class VelririxPhoneConverter
    {
        /// <summary>
        /// Function that converts Sqlite ZCONTACTPHONE to phone item
        /// </summary>
        /// <param name="phone"> phone to convert to phone item passed </param>
        /// <returns> phone item </returns>
        public static Phone ConvertDbToItem(ZCONTACTPHONE phone)
        {
            // A null row throws here, while ConvertItemToDb returns null for a null item. Callers
            // must handle both behaviours.
            if (phone == null)
            {
                throw new ArgumentNullException("phone");
            }

            // Only contact, user, key, label and number are read. The normalized number column is
            // not passed to the item.
            return new Phone(phone.ZCONTACT, phone.ZUSER, phone.ZKEY, phone.ZLABEL, phone.ZPHONENUMBER);
        }

        /// <summary>
        /// Function that converts phone into Sqlite specific ZCONTACTPHONE
        /// </summary>
        /// <param name="item"> phone to convert into Sqlite specific ZCONTACTPHONE </param>
        /// <returns> returns ZCONTACTPHONE Sqlite specific ZCONTACTPHONE record </returns>
        public static ZCONTACTPHONE ConvertItemToDb(Phone item)
        {
            if (item == null)
            {
                return null;
            }

            // Z3_CONTACT is always written as 0, whatever the item holds. The normalized number is
            // taken from GetPhoneNormNumber rather than derived here.
            return new ZCONTACTPHONE
            {
                ZCONTACT = item.GetPhoneContactId(),
                Z3_CONTACT = 0,
                ZUSER = item.GetPhoneUserId(),
                ZKEY = item.GetKey(),
                ZLABEL = item.GetLabel(),
                ZNORMALIZEDPHONENUMBER = item.GetPhoneNormNumber(),
                ZPHONENUMBER = item.GetPhoneNumber(),
            };
        }

        /// <summary>
        /// Function that updates an existing Sqlite ZCONTACTPHONE with phone item data
        /// </summary>
        /// <param name="current"> current Sqlite ZCONTACTPHONE in database </param>
        /// <param name="item"> update data for Sqlite ZCONTACTPHONE </param>
        public static void UpdateFromItem(ZCONTACTPHONE current, Phone item)
        {
            // Sets every column that ConvertItemToDb writes and again forces Z3_CONTACT to 0.
            // Neither argument is null-checked.
            current.ZCONTACT = item.GetPhoneContactId();
            current.Z3_CONTACT = 0;
            current.ZUSER = item.GetPhoneUserId();
            current.ZKEY = item.GetKey();
            current.ZLABEL = item.GetLabel();
            current.ZNORMALIZEDPHONENUMBER = item.GetPhoneNormNumber();
            current.ZPHONENUMBER = item.GetPhoneNumber();
        }
    }
}
