/*
 * Builds fixed, localized field and layout descriptions (standard metadata) for Task, Log, Note,
 * Account, Contact and Event/MasterEvent objects, and attaches tailored copies of them to a
 * MetadataObject. GetObjectStdMetaData builds each template on its first request, under one lock,
 * and keeps it in a field per object type. GetStdMetaData hands out deep copies, so callers never
 * hold the cached template. CreateAndCustomize is the main entry: it attaches such a copy, then
 * for some object types moves reference targets, reference filters and status defaults between the
 * object's own metadata and the copy. Each builder pairs a FieldInfo with a LayoutElement under
 * the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Constants;
using Shared.Metadata;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    /// <summary>
    /// Holds one cached template per object type; an instance starts with no templates and fills
    /// each slot only when that type is first requested. The templates stay inside the class: the
    /// public members return or attach deep copies, so callers can edit what they get without
    /// changing later results.
    /// </summary>
    public sealed class StdMetaDataCreator
    {
        /// <summary>
        /// One lock guards every cache slot. Two threads asking for the same type at the same
        /// moment therefore cannot both run its builder and end up holding different template
        /// instances.
        /// </summary>
        private readonly object _getMetaDataLock = new object();

        /// <summary>
        /// These names are used as keys both in the standard templates and in the object's own
        /// Fields and Layout dictionaries. The Log customization in CreateAndCustomize looks up the
        /// object's Status field under the same key the Log builder uses.
        /// </summary>
        public const string FieldNameStatus = "Status";
        public const string FieldNameActivityDate = "ActivityDate";
        public const string FieldNameDescription = "Description";

        /// <summary>
        /// Task template; set only at the end of CreateTaskOrLogMetaData(true), after every field
        /// has been added.
        /// </summary>
        private StandardMetadataObject _taskMetaData;

        /// <summary>
        /// Log template; built by the same method as the Task template but with a Status picklist
        /// and a different tab order. It is set only after the Status field has been added.
        /// </summary>
        private StandardMetadataObject _logMetaData;

        /// <summary>
        /// Note template, set as the last step of CreateNoteMetaData.
        /// </summary>
        private StandardMetadataObject _noteMetaData;

        /// <summary>
        /// Account template, set as the last step of CreateAccountMetaData.
        /// </summary>
        private StandardMetadataObject _accountMetaData;

        /// <summary>
        /// Contact template, set as the last step of CreateContactMetaData.
        /// </summary>
        private StandardMetadataObject _contactMetaData;

        /// <summary>
        /// One template serves both the "Event" and "MasterEvent" names, so whichever name is asked
        /// for first builds it and the other reuses it.
        /// </summary>
        private StandardMetadataObject _eventMetaData;

        /// <summary>
        /// Attaches a fresh copy of the standard template to the object, then adjusts it by type,
        /// going from the object's own Fields and record types to the copy. For Task and Note the
        /// copy's reference field gets its targets from the object's field. For Contact, Task, Log
        /// and Note, filter conditions are cloned into the copy. For Log only, the object's own
        /// Status and IsClosed defaults are also rewritten. Account and Event objects get only the
        /// plain copy.
        /// </summary>
        public void CreateAndCustomize(MetadataObject metadataObject, string objectName)
        {
            // The copy is a deep copy, so the changes made below stay with this object and do not
            // reach the cached template. For a name with no builder this stores null.
            metadataObject.StandardMetadata = GetStdMetaData(objectName);

            // Short alias for the object's own field dictionary. It is tested with ContainsKey
            // before each write below, except where the Log Status loop indexes record layouts
            // directly.
            var metaDataFields = metadataObject.Fields;

            // Each name handled here has a builder in GetObjectStdMetaData, so StandardMetadata is
            // non-null inside every case. Names without a case, including Account, Event,
            // MasterEvent and unknown names, end right after the assignment above.
            switch (objectName)
            {
                case "Contact":
                    // Only the account reference needs changes for Contact. If the object's field
                    // has a filter condition, it is deep-copied onto the template's account field;
                    // otherwise the template's field is left as built.
                    CloneFilters(metadataObject, SharedConstants.FIELD_ACCOUNTID_VELRIRIX);
                    break;
                case "Task":
                    // Both dictionaries must hold the WhatId key before anything is written. If
                    // either lacks it, the copy's field keeps no ReferenceTo at all, because
                    // CreateTaskOrLogMetaData builds that field without targets.
                    if (metaDataFields.ContainsKey(SharedConstants.FIELD_DATA_WHATID_VELRIRIX)
                        && metadataObject.StandardMetadata.Fields.ContainsKey(SharedConstants.FIELD_DATA_WHATID_VELRIRIX))
                    {
                        // The template's WhatId field is built with no target list, so the copy
                        // takes the ReferenceTo assigned on the object's own WhatId field. Only
                        // Task does this; the Log case below leaves the copy's WhatId without
                        // targets.
                        metadataObject.StandardMetadata.Fields[SharedConstants.FIELD_DATA_WHATID_VELRIRIX].ReferenceTo = metaDataFields[SharedConstants.FIELD_DATA_WHATID_VELRIRIX].ReferenceTo;
                    }
                    // Both Task reference fields can carry filters. Each call acts on its own, so
                    // a field with no filter on the object's side is skipped while the other is
                    // still cloned.
                    CloneFilters(metadataObject, SharedConstants.FIELD_DATA_WHOID_VELRIRIX);
                    CloneFilters(metadataObject, SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
                    break;
                case "Log":
                    // Runs only when the object itself has a Status field. The loop then indexes
                    // Layout[Status] in every record type, so each record type's layout is
                    // expected to contain that key.
                    if (metaDataFields.ContainsKey(FieldNameStatus))
                    {
                        // Works through the object's own record types, not the standard copy. Each
                        // record type's Status picklist is rewritten, and its closed default is
                        // written into the shared field.
                        foreach(KeyValuePair<string,RecordType> rec in metadataObject.RecordTypes)
                        {
                            // Makes the closed default the default choice. For example, if a
                            // picklist has Not Started (IsDefaultClosed false) and Completed
                            // (IsDefaultClosed true), afterwards Completed has IsDefault true and
                            // Not Started has IsDefault false. If no item is marked
                            // closed-default, every item ends with IsDefault false.
                            foreach (var item in rec.Value.Layout[FieldNameStatus].PicklistValues)
                            {
                                item.IsDefault = item.IsDefaultClosed;
                            }
                            // Takes the Value of the first item marked closed-default, in list
                            // order. With two such items, both got IsDefault true above, but only
                            // the first one's Value is used here. The result is null when the list
                            // is null or has no such item.
                            var defaultValue = rec.Value.Layout[FieldNameStatus].PicklistValues?.FirstOrDefault(x => x.IsDefaultClosed)?.Value;
                            // When there is no closed default, the field and layout keep whatever
                            // DefaultValue they already had.
                            if (!String.IsNullOrEmpty(defaultValue))
                            {
                                // The object's single Status field is written once per record
                                // type. With several record types whose closed defaults differ,
                                // the last record type processed decides the field's DefaultValue,
                                // while each layout keeps its own.
                                metadataObject.Fields[FieldNameStatus].DefaultValue = defaultValue;
                                rec.Value.Layout[FieldNameStatus].DefaultValue = defaultValue;
                            }
                        }
                    }

                    // If the object has an IsClosed field, its default is forced to true, matching
                    // the closed status default chosen above.
                    if (metaDataFields.ContainsKey("IsClosed"))
                    {
                        metadataObject.Fields["IsClosed"].DefaultValue = true;
                    }

                    // This is the only case that checks StandardMetadata and its Fields for null
                    // before calling CloneFilters. If they are null, both clones are skipped and
                    // the object's own changes above still stand.
                    if (metadataObject.StandardMetadata?.Fields != null)
                    {
                        CloneFilters(metadataObject, SharedConstants.FIELD_DATA_WHOID_VELRIRIX);
                        CloneFilters(metadataObject, SharedConstants.FIELD_DATA_WHATID_VELRIRIX);
                    }
                    break;
                case "Note":
                    // Same pattern as the Task WhatId case. The template's ParentId field is built
                    // with no targets, so it gets ReferenceTo only when both the object and the
                    // copy hold that key.
                    if (metaDataFields.ContainsKey(SharedConstants.FIELD_PARENTID_VELRIRIX)
                        && metadataObject.StandardMetadata.Fields.ContainsKey(SharedConstants.FIELD_PARENTID_VELRIRIX))
                    {
                        metadataObject.StandardMetadata.Fields[SharedConstants.FIELD_PARENTID_VELRIRIX].ReferenceTo = metaDataFields[SharedConstants.FIELD_PARENTID_VELRIRIX].ReferenceTo;
                    }
                    // Clones any filter condition on the object's ParentId field into the copy's
                    // ParentId field.
                    CloneFilters(metadataObject, SharedConstants.FIELD_PARENTID_VELRIRIX);
                    break;
            }
        }

        /// <summary>
        /// Public way to get a template; it returns a deep copy, or null for a name with no
        /// builder. Each call makes a new copy, so two callers never share one instance and may
        /// each change theirs.
        /// </summary>
        public StandardMetadataObject GetStdMetaData(string objectName)
        {
            // The copy is made after the lock is released. This relies on cached templates being
            // complete once stored: each builder assigns its cache field only as its last step,
            // and nothing here modifies a cached template afterwards.
            return GetObjectStdMetaData(objectName)?.GetDeepCopy();
        }

        /// <summary>
        /// Returns the cached template for a name, building and caching it on first use. Names are
        /// matched exactly and case-sensitively, so "task" or "event" fall through to null.
        /// </summary>
        private StandardMetadataObject GetObjectStdMetaData(string objectName)
        {
            // Covers both the null check and the build, so only one thread can find a slot empty
            // and fill it at a time. Returning from inside the lock block still releases the lock.
            lock (_getMetaDataLock)
            {
                switch (objectName)
                {
                    case "Task":
                        // Task and Log share a builder; the flag picks the tab order, the required
                        // and nillable settings of the reference fields, and whether a Status
                        // picklist is added.
                        return _taskMetaData ?? CreateTaskOrLogMetaData(true);
                    case "Log":
                        return _logMetaData ?? CreateTaskOrLogMetaData(false);
                    case "Note":
                        return _noteMetaData ?? CreateNoteMetaData();
                    case "Account":
                        return _accountMetaData ?? CreateAccountMetaData();
                    case "Contact":
                        return _contactMetaData ?? CreateContactMetaData();
                    case "Event":
                    // Both names fall into the same case and share one cache slot, so an Event and
                    // a MasterEvent get copies of the same template.
                    case "MasterEvent":
                        return _eventMetaData ?? CreateEventMetaData();
                }
            }

            // Reached only for names that no case matches. GetStdMetaData passes this null on
            // through its null-conditional copy, and CreateAndCustomize then stores null as the
            // object's standard metadata.
            return null;
        }

        /// <summary>
        /// Builds the Account template: a required Name in section 1, a phone group in section 3,
        /// an email group in section 4, shipping address fields in section 5 and billing address
        /// fields in section 6. The address fields use tab orders 1 to 5 within their section.
        /// Every field is createable and updatable.
        /// </summary>
        private StandardMetadataObject CreateAccountMetaData()
        {
            // Gets a blank standard object from the shared factory. Its Fields and
            // RecordType.Layout dictionaries must already exist, because every Add below writes
            // into them.
            var metadataObj = CreateStdMetadataObject();

            //Create Metadata for Name field
            var fieldName = "Name";
            // Name is the only Account field that is both non-nillable and marked Required in its
            // layout, so a record cannot be saved without it.
            var fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            // Labels and section headings are looked up through LocalizedString when the template
            // is built. A template cached once keeps the strings that were current at that moment.
            var layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrName"),
                Editable = true,
                SectionOrder = 1,
                Required = true,
                SectionHeading = LocalizedString.GetLocalizedString("StrAccountInformation"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for phone number field
            fieldName = "PhoneNumbers";
            // A group field with no Length; its layout carries PicklistLabels instead of
            // PicklistValues, and these are the localized labels offered for each number entry.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "phonegroup",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            // PicklistLabels hold display strings only, while PicklistValues stays null. The seven
            // phone kinds appear in the order listed here.
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrAddPhoneNumber"),
                Editable = true,
                SectionOrder = 3,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionPhoneNumbers"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null,
                PicklistLabels = new List<string>()
            {
                  LocalizedString.GetLocalizedString("StrMobile"),
                  LocalizedString.GetLocalizedString("StrHome"),
                  LocalizedString.GetLocalizedString("StrWork"),
                  LocalizedString.GetLocalizedString("StrWorkFax"),
                  LocalizedString.GetLocalizedString("StrHomeFax"),
                  LocalizedString.GetLocalizedString("StrOther"),
                  LocalizedString.GetLocalizedString("StrCustom")
            }
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for emails field
            fieldName = "Emails";
            // The email group uses the same pattern as the phone group, with four label choices
            // (work, home, other, custom) and section 4.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "emailgroup",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrAddEmail"),
                Editable = true,
                SectionOrder = 4,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionEmails"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null,
                PicklistLabels = new List<string>()
            {
                  LocalizedString.GetLocalizedString("StrWork"),
                  LocalizedString.GetLocalizedString("StrHome"),
                  LocalizedString.GetLocalizedString("StrOther"),
                  LocalizedString.GetLocalizedString("StrCustom")
            }
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Shipping Address group
            fieldName = "ShippingStreet";
            // The shipping address is spread over five string fields that share section 5 and its
            // heading; TabOrder 1 to 5 sets street, city, state, postal code and country in that
            // order.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrShippingStreet"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionShippingAddress"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "ShippingCity";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrShippingCity"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionShippingAddress"),
                TabOrder = 2,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "ShippingState";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrShippingState"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionShippingAddress"),
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "ShippingPostalCode";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrShippingPostalCode"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionShippingAddress"),
                TabOrder = 4,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "ShippingCountry";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrShippingCountry"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionShippingAddress"),
                TabOrder = 5,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Billing Address group
            fieldName = "BillingStreet";
            // The billing address repeats the shipping layout in section 6, again with tab orders
            // 1 to 5.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrBillingStreet"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionBillingAddress"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "BillingCity";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrBillingCity"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionBillingAddress"),
                TabOrder = 2,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "BillingState";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrBillingState"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionBillingAddress"),
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "BillingPostalCode";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrBillingPostalCode"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionBillingAddress"),
                TabOrder = 4,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "BillingCountry";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrBillingCountry"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionBillingAddress"),
                TabOrder = 5,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            // The template is stored only now that all thirteen fields are in place, so a copy
            // taken outside the lock never sees a half-built Account template.
            _accountMetaData = metadataObj;

            return metadataObj;
        }

        /// <summary>
        /// Builds the Contact template across nine sections: contact details (2), phones (3),
        /// emails (4), mailing address (5), other address (6), name parts (7), birthdate (8) and
        /// description (9). LastName is the only required field. The account reference is the only
        /// field that CreateAndCustomize later changes, by cloning filters into it.
        /// </summary>
        private StandardMetadataObject CreateContactMetaData()
        {
            var metadataObj = CreateStdMetadataObject();

            //Create Metadata for Account field
            var fieldName = SharedConstants.FIELD_ACCOUNTID_VELRIRIX;
            // A reference field whose targets are fixed here to Account, unlike the Task and Note
            // reference fields, which get their targets from the object's own metadata in
            // CreateAndCustomize.
            var fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "reference",
                ReferenceTo = new List<string>() { "Account" },
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            var layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactAccount"),
                Editable = true,
                SectionOrder = 2,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionContactInformation"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for First Name field
            fieldName = "FirstName";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 40,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrFirstName"),
                Editable = true,
                SectionOrder = 2,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionContactInformation"),
                TabOrder = 2,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Last Name field
            fieldName = "LastName";
            // Non-nillable and Required, with an 80-character limit against FirstName's 40.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 80,
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLastName"),
                Editable = true,
                SectionOrder = 2,
                Required = true,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionContactInformation"),
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Company field
            fieldName = "Company";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 80,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            // Company is createable and updatable at field level, yet its layout has Editable
            // false, so it shows as read-only in this layout. It shares TabOrder 3 with LastName.
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactCompany"),
                Editable = false,
                SectionOrder = 2,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionContactInformation"),
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Title field
            fieldName = "Title";
            // Title allows 128 characters, longer than the other name and department fields.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 128,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrJobTitle"),
                Editable = true,
                SectionOrder = 2,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionContactInformation"),
                TabOrder = 4,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Department field
            fieldName = "Department";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 80,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactDepartment"),
                Editable = true,
                SectionOrder = 2,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionContactInformation"),
                TabOrder = 5,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for phone number field
            fieldName = "PhoneNumbers";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "phonegroup",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrAddPhoneNumber"),
                Editable = true,
                SectionOrder = 3,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionPhoneNumbers"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null,
                PicklistLabels = new List<string>()
            {
                  LocalizedString.GetLocalizedString("StrMobile"),
                  LocalizedString.GetLocalizedString("StrHome"),
                  LocalizedString.GetLocalizedString("StrWork"),
                  LocalizedString.GetLocalizedString("StrWorkFax"),
                  LocalizedString.GetLocalizedString("StrHomeFax"),
                  LocalizedString.GetLocalizedString("StrOther"),
                  LocalizedString.GetLocalizedString("StrCustom")
            }
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for emails field
            fieldName = "Emails";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "emailgroup",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrAddEmail"),
                Editable = true,
                SectionOrder = 4,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionEmails"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null,
                PicklistLabels = new List<string>()
            {
                  LocalizedString.GetLocalizedString("StrWork"),
                  LocalizedString.GetLocalizedString("StrHome"),
                  LocalizedString.GetLocalizedString("StrOther"),
                  LocalizedString.GetLocalizedString("StrCustom")
            }
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for mailing street field
            fieldName = "MailingStreet";
            // The mailing address fills section 5 with five 255-character string fields, ordered
            // street, city, state, postal code, country.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrMailingStreet"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionMailingAddress"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for mailing city field
            fieldName = "MailingCity";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrMailingCity"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionMailingAddress"),
                TabOrder = 2,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for mailing state field
            fieldName = "MailingState";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrMailingState"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionMailingAddress"),
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "MailingPostalCode";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrMailingPostalCode"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionMailingAddress"),
                TabOrder = 4,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for mailing country field
            fieldName = "MailingCountry";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrMailingCountry"),
                Editable = true,
                SectionOrder = 5,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionMailingAddress"),
                TabOrder = 5,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for mailing Other Street field
            fieldName = "OtherStreet";
            // The other address mirrors the mailing address in section 6, with tab orders 1 to 5.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrOtherStreet"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionOtherAddress"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for mailing Other City field
            fieldName = "OtherCity";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrOtherCity"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionOtherAddress"),
                TabOrder = 2,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Other State field
            fieldName = "OtherState";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrOtherState"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionOtherAddress"),
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Other Postal Code field
            fieldName = "OtherPostalCode";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrOtherPostalCode"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionOtherAddress"),
                TabOrder = 4,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Other Country field
            fieldName = "OtherCountry";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrOtherCountry"),
                Editable = true,
                SectionOrder = 6,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionOtherAddress"),
                TabOrder = 5,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Salutation field
            fieldName = "Salutation";
            // Salutation, MiddleName and Suffix form section 7, each limited to 40 characters.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 40,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactSalutation"),
                Editable = true,
                SectionOrder = 7,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionFullName"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Middle Name field
            fieldName = "MiddleName";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 40,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactMiddleName"),
                Editable = true,
                SectionOrder = 7,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionFullName"),
                TabOrder = 2,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Suffix field
            fieldName = "Suffix";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 40,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactSuffix"),
                Editable = true,
                SectionOrder = 7,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionFullName"),
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Birthdate field
            fieldName = "Birthdate";
            // A date field with no Length, alone in section 8.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "date",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactBirthdate"),
                Editable = true,
                SectionOrder = 8,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionAdditionalInformation"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Description field
            fieldName = FieldNameDescription;
            // Uses the shared Description key, the same one the Task and Log templates use, as a
            // textarea with no length limit set.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "textarea",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrContactDescription"),
                Editable = true,
                SectionOrder = 9,
                Required = false,
                SectionHeading = LocalizedString.GetLocalizedString("StrSectionDescriptionInformation"),
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            // Stored only after all twenty Contact fields have been added.
            _contactMetaData = metadataObj;

            return metadataObj;
        }

        /// <summary>
        /// Builds the template used for both Event and MasterEvent: eight fields, all in section 1
        /// under an empty heading, with tab orders 1 to 8. Only the subject is Required in the
        /// layout. CreateAndCustomize applies no further changes to it.
        /// </summary>
        private StandardMetadataObject CreateEventMetaData()
        {
            var metadataObj = CreateStdMetadataObject();

            //Create Metadata for Subject field
            var fieldName = "VelririxSubject";
            var fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            var layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventSubject"),
                Editable = true,
                SectionOrder = 1,
                Required = true,
                SectionHeading = string.Empty,
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);


            //Create Metadata for All Day Event field
            fieldName = "VelririxIsAllDayEvent";
            // The only field here that is defaulted on create, to false. It is non-nillable, so it
            // always has a value even though the layout does not require it.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "boolean",
                Length = 255,
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventAllDay"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 2,
                DefaultedOnCreate = true,
                DefaultValue = false,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "VelririxStartDateTime";
            // Start and end are datetime fields at tabs 3 and 4. Neither is required, and nothing
            // here checks that the end comes after the start.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "datetime",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventStart"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "VelririxEndDateTime";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "datetime",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventEnd"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 4,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "CalendarName";
            // Non-nillable at field level but not Required in the layout; Organizer below is set
            // up the same way.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventCalendarName"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 5,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "Organizer";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventOrganizer"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 6,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            fieldName = "LocalInvitees";
            // A list-style field with its own data type, userCreatedEmailList; a Length of 255 is
            // set on it as on the other fields.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "userCreatedEmailList",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventInvitees"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 7,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            // Unlike the Contact description, this is a 255-character string rather than a
            // textarea.
            fieldName = "VelririxDescription";
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLocalEventDescription"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 8,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            // Published only once all eight fields are present.
            _eventMetaData = metadataObj;

            return metadataObj;
        }

        /// <summary>
        /// Builds either the Task or the Log template. Both share Subject, ActivityDate, WhoId,
        /// WhatId and Description, and only Log adds the Status picklist. The flag makes the
        /// references optional for Task and required for Log, and it picks the tab order. The
        /// finished template goes into the cache slot that matches the flag.
        /// </summary>
        private StandardMetadataObject CreateTaskOrLogMetaData(bool isTask)
        {
            var metadataObj = CreateStdMetadataObject();

            // TabOrder for each field is its position in this list, found with IndexOf. The blank
            // entry at position 0 makes the first real field get 1. For a Task, Subject is 1 and
            // Description 5; for a Log, WhoId is 1 and Status 6.
            IList<string> fieldsOrder = null;
            if (isTask)
            {
                // Task order puts Subject and the due date first, then the two references, then
                // the description.
                fieldsOrder = new List<string>()
                {
                    string.Empty,
                    SharedConstants.FIELD_SUBJECT,
                    FieldNameActivityDate,
                    SharedConstants.FIELD_DATA_WHOID_VELRIRIX,
                    SharedConstants.FIELD_DATA_WHATID_VELRIRIX,
                    FieldNameDescription
                };
            }
            else
            {
                // Log order puts the references and description first, then subject, date and
                // Status. Only Log adds a Status field, so only this list needs that name.
                fieldsOrder = new List<string>()
                {
                    string.Empty,
                    SharedConstants.FIELD_DATA_WHOID_VELRIRIX,
                    SharedConstants.FIELD_DATA_WHATID_VELRIRIX,
                    FieldNameDescription,
                    SharedConstants.FIELD_SUBJECT,
                    FieldNameActivityDate,
                    FieldNameStatus
                };
            }

            //Create Metadata for Subject field
            var fieldName = SharedConstants.FIELD_SUBJECT;
            // Required, non-nillable subject of up to 255 characters, labeled with the StrTitle
            // string that the Note title also uses.
            var fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 255,
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            var layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrTitle"),
                Editable = true,
                SectionOrder = 1,
                Required = true,
                SectionHeading = string.Empty,
                TabOrder = fieldsOrder.IndexOf(fieldName),
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Due Date field
            fieldName = FieldNameActivityDate;
            // A date field that is never null and defaults through the TODAY() formula, while its
            // layout DefaultValue stays null.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "date",
                DefaultValueFormula = "TODAY()",
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrDueDate"),
                Editable = true,
                SectionOrder = 1,
                Required = true,
                SectionHeading = string.Empty,
                TabOrder = fieldsOrder.IndexOf(fieldName),
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Name field
            fieldName = SharedConstants.FIELD_DATA_WHOID_VELRIRIX;
            // Targets are fixed to Contact and Lead. With isTask true the field is nillable and
            // not required; for a Log it is non-nillable and required, so a log must name a
            // person.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "reference",
                ReferenceTo = new List<string>() { "Contact", "Lead" },
                Nillable = isTask,
                Createable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrName"),
                Editable = true,
                SectionOrder = 1,
                Required = !isTask,
                SectionHeading = string.Empty,
                TabOrder = fieldsOrder.IndexOf(fieldName),
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Related To field
            fieldName = SharedConstants.FIELD_DATA_WHATID_VELRIRIX;
            // No ReferenceTo is set here. For Task, CreateAndCustomize copies the object's own
            // WhatId targets onto the copy; for Log the copy's WhatId keeps none.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "reference",
                Nillable = isTask,
                Createable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrRelatedTo"),
                Editable = true,
                SectionOrder = 1,
                Required = !isTask,
                SectionHeading = string.Empty,
                TabOrder = fieldsOrder.IndexOf(fieldName),
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Description field
            fieldName = FieldNameDescription;
            // Nillable for Task and non-nillable for Log, but the layout never marks it Required
            // in either case.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "textarea",
                Nillable = isTask,
                Createable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrLogDescriptionText"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = fieldsOrder.IndexOf(fieldName),
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            // Task stops here and caches its template; only Log continues on to add a Status field
            // before it is cached.
            if (isTask)
            {
                _taskMetaData = metadataObj;
            }
            else
            {
                // Five fixed status choices. Only Completed is the default and the closed default,
                // and it is also the only closed one. CreateAndCustomize later rewrites IsDefault
                // from IsDefaultClosed, but it does so on the object's own picklists, not on this
                // one.
                var stdPicklist = new List<PicklistItem>()
                {
                    new PicklistItem()
                    {
                        IsDefault = false,
                        Value = "Not Started",
                        Label =LocalizedString.GetLocalizedString("StrStatusNotStarted")
                    },
                    new PicklistItem()
                    {
                        IsDefault = false,
                        Value = "In Progress",
                        Label =LocalizedString.GetLocalizedString("StrStatusInProgress")
                    },
                    new PicklistItem()
                    {
                        IsDefault = true,
                        Value = "Completed",
                        Label =LocalizedString.GetLocalizedString("StrStatusCompleted"),
                        IsClosed = true,
                        IsDefaultClosed = true
                    },
                    new PicklistItem()
                    {
                        IsDefault = false,
                        Value = "Waiting on someone else",
                        Label =LocalizedString.GetLocalizedString("StrStatusWaitingOnSomeoneElse")
                    },
                    new PicklistItem()
                    {
                        IsDefault = false,
                        Value = "Deferred",
                        Label =LocalizedString.GetLocalizedString("StrStatusDeferred")
                    }
                };


                //Create Metadata for Status field
                fieldName = FieldNameStatus;
                // A picklist field that is never null and is marked Required in the layout.
                fieldInfo = new FieldInfo()
                {
                    Name = fieldName,
                    DataType = "picklist",
                    ReferenceTo = null,
                    Nillable = false,
                    Createable = true,
                    Updateable = true,
                };
                // The choices live on the layout element, not the field, so each record type
                // layout can carry its own list.
                layoutElement = new LayoutElement()
                {
                    Label = LocalizedString.GetLocalizedString("StrStatus"),
                    Editable = true,
                    SectionOrder = 1,
                    Required = true,
                    SectionHeading = string.Empty,
                    TabOrder = fieldsOrder.IndexOf(fieldName),
                    DefaultedOnCreate = false,
                    DefaultValue = null,
                    PicklistValues = stdPicklist
                };
                metadataObj.Fields.Add(fieldName, fieldInfo);
                metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

                // Cached only after Status has been added, so a Log copy always contains all six
                // fields.
                _logMetaData = metadataObj;
            }

            // The same instance that was just cached; GetStdMetaData copies it before any caller
            // sees it.
            return metadataObj;
        }

        /// <summary>
        /// Builds the Note template: a parent reference with no fixed targets, a required
        /// 80-character title and a textarea body, in tab order 1 to 3. The body is keyed as
        /// lowercase "body", so lookups for it must use that exact spelling.
        /// </summary>
        private StandardMetadataObject CreateNoteMetaData()
        {
            var metadataObj = CreateStdMetadataObject();

            //Create Metadata for Related to field
            var fieldName = SharedConstants.FIELD_PARENTID_VELRIRIX;
            // Built without ReferenceTo, so the targets come from the object's own ParentId field
            // through CreateAndCustomize.
            var fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "reference",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            var layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrRelatedTo"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 1,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Title field
            fieldName = SharedConstants.FIELD_DATA_SUBJECT;
            // The title uses the FIELD_DATA_SUBJECT key, whereas Task and Log use FIELD_SUBJECT
            // for their subject.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "string",
                Length = 80,
                Createable = true,
                Nillable = false,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrTitle"),
                Editable = true,
                SectionOrder = 1,
                Required = true,
                SectionHeading = string.Empty,
                TabOrder = 2,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            //Create Metadata for Body field
            fieldName = "body";
            // Textarea body, nillable and not required.
            fieldInfo = new FieldInfo()
            {
                Name = fieldName,
                DataType = "textarea",
                Createable = true,
                Nillable = true,
                Updateable = true,
            };
            layoutElement = new LayoutElement()
            {
                Label = LocalizedString.GetLocalizedString("StrBody"),
                Editable = true,
                SectionOrder = 1,
                Required = false,
                SectionHeading = string.Empty,
                TabOrder = 3,
                DefaultedOnCreate = false,
                DefaultValue = null,
                PicklistValues = null
            };
            metadataObj.Fields.Add(fieldName, fieldInfo);
            metadataObj.RecordType.Layout.Add(fieldName, layoutElement);

            _noteMetaData = metadataObj;
            return metadataObj;
        }

        /// <summary>
        /// Copies the filter condition of one field from the object's own metadata onto the same
        /// field in its standard copy. All three conditions must hold: the object has the field,
        /// that field's filter is non-null, and the standard copy has the field. Otherwise nothing
        /// changes, and the standard field keeps whatever filter it already had.
        /// </summary>
        private static void CloneFilters(MetadataObject metadataObject, string fieldName)
        {
            if(metadataObject.Fields.TryGetValue(fieldName, out var accountNameField)
                && accountNameField.ReferenceFilterCondition != null
                && metadataObject.StandardMetadata.Fields.TryGetValue(fieldName, out var standardField))
            {
                // Makes a new dictionary with the same keys and deep-copies each value. Later
                // edits to either side's conditions therefore do not show up on the other, and any
                // filter already on the standard field is replaced.
                standardField.ReferenceFilterCondition = accountNameField.ReferenceFilterCondition.ToDictionary(x => x.Key, x => x.Value.DeepCopy());
            }
        }

        /// <summary>
        /// Every builder starts from this factory result, so each template begins as a new object
        /// with empty Fields and Layout dictionaries to fill.
        /// </summary>
        private static StandardMetadataObject CreateStdMetadataObject()
        {
            return StandardMetadataObject.CreateStdMetadataObject();
        }
    }
}
