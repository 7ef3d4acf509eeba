/*
 * Maps contact relationship rows (ZCONTACTRELATIONSHIP) to and from ContactRelationship objects.
 * ZCONTACT holds the contact id, ZIDENTIFIER the id value, ZKEY the key and ZTYPE the Salesforce
 * type. Building a model, creating a row and updating a row all use this same four-column mapping.
 */
using Shared.Contact;
using NorvoRo;

namespace Shared.Data.Repository.Service.Converters
{
    public static class VelririxContactRelationshipConverter
    {
        public static ContactRelationship ConvertDbToItem(ZCONTACTRELATIONSHIP relation)
        {
            var item = new ContactRelationship();
            item.SetContactId(relation.ZCONTACT);
            item.SetIdValue(relation.ZIDENTIFIER);
            item.SetKey(relation.ZKEY);
            item.SetSalesforceType(relation.ZTYPE);
            return item;
        }

        public static ZCONTACTRELATIONSHIP ConvertItemToDb(ContactRelationship item)
        {
            // A null relationship yields a null row rather than an exception.
            if (item == null)
            {
                return null;
            }

            return new ZCONTACTRELATIONSHIP()
            {
                ZCONTACT = item.GetContactId(),
                ZIDENTIFIER = item.GetIdValue(),
                ZKEY = item.GetKey(),
                ZTYPE = item.GetSalesforceType()
            };
        }

        public static void UpdateItem(ZCONTACTRELATIONSHIP current, ContactRelationship item)
        {
            current.ZCONTACT = item.GetContactId();
            current.ZIDENTIFIER = item.GetIdValue();
            current.ZKEY = item.GetKey();
            current.ZTYPE = item.GetSalesforceType();
        }
    }
}
