/*
 * Enumerates field kinds and layout elements. Most value types carry a LocalizeKey naming their
 * display text; grouping and section members mostly have none. No member sets a value, so values
 * count up from 0 in declaration order, and inserting a member shifts the value of every later
 * one.
 */
using Shared;

namespace ViewModel.Models.MetaData
{
    public enum EnumFieldType
    {
        [LocalizeKey("FIELD_TYPE_STRING")] 
        String,
        
        [LocalizeKey("FIELD_TYPE_TEXTAREA")]
        TextArea,
        
        [LocalizeKey("FIELD_TYPE_EMAIL")] 
        Email, 
        
        [LocalizeKey("FIELD_TYPE_URL")] 
        Url,
        
        [LocalizeKey("FIELD_TYPE_PHONE")] 
        Phone,
        
        [LocalizeKey("FIELD_TYPE_INT")] 
        Int,
        
        [LocalizeKey("FIELD_TYPE_CURRENCY")] 
        Currency,
        
        [LocalizeKey("FIELD_TYPE_PERCENT")] 
        Percent,
        
        [LocalizeKey("FIELD_TYPE_DOUBLE")] 
        Double,
        
        [LocalizeKey("FIELD_TYPE_BOOLEAN")]
        Boolean,

        /// <summary>
        /// Reuses the Boolean key, so both members show the same localized name.
        /// </summary>
        [LocalizeKey("FIELD_TYPE_BOOLEAN")]
        CheckBox,

        [LocalizeKey("FIELD_TYPE_TIME")] 
        Time,
        
        [LocalizeKey("FIELD_TYPE_DATE")] 
        Date,
        
        [LocalizeKey("FIELD_TYPE_DATETIME")] 
        DateTime,
        
        [LocalizeKey("FIELD_TYPE_COMBOBOX")]
        ComboBox,
    
        [LocalizeKey("FIELD_TYPE_PICKLIST")]
        PickList,
        
        [LocalizeKey("FIELD_TYPE_MULTIPICKLIST")] 
        MultiPickList,
        
        [LocalizeKey("FIELD_TYPE_REFERENCE")]
        Reference,
        
        [LocalizeKey("FIELD_TYPE_REFERENCEMULTIPLE")] 
        ReferenceMultiple,

        [LocalizeKey("FIELD_TYPE_LOCATION")] 
        Location,

        #region UserDefined Fields that are accepted by the metadata
        /// <summary>
        /// Members in this region each carry a LocalizeKey of their own.
        /// </summary>
        [LocalizeKey("FIELD_TYPE_ENCRYPTED_STRING")]
        EncryptedString,

        [LocalizeKey("FIELD_TYPE_SFEVENTDETAILLINK")]
        SfEventDetailLink,
        #endregion

        #region fieldTypes to support fields and sections 
        /// <summary>
        /// From here on, SingleClickView is the only member with a LocalizeKey, so code that reads
        /// the attribute must allow for its absence.
        /// </summary>
        Blank,

        /// <summary>
        /// The key name differs from the member name, so searching for one will not find the other.
        /// </summary>
        [LocalizeKey("FIELD_TYPE_ACTIONINGVIEW")]
        SingleClickView,
        ContactPhone,
        ContactEmail,

        // addresses of type UsA has two fields, we need special handling
        ContactAddress,

        EmailGroup,
        PhoneGroup,
        FieldGroup,
        SectionView,

        // has items that need to be clicked on to show different views
        PhGroupItem,
        EmailGroupItem,
        Section,

        SalesforceObject,

        // For SF event/task "other attendees"... allows user to enter multiple arbitrary emails for one field
        UserCreatedEmailList,

        // For SF event Attendees
        SalesforceAttendeesList,
        #endregion


    }
}
