/*
 * Reshapes downloaded Salesforce object metadata in place so the desktop client can use it,
 * returning the same Metadata instance. ApplyVelririxCustomization goes through each object's
 * field dictionary and record-type layouts. Supported custom objects and seven named standard
 * objects go to their own routines, which move owner, audit and lookup fields to suffixed keys.
 * Each of those routines builds two maps, old-to-new layout keys and partial layout overrides, and
 * hands them to UpdateLayoutFields, which merges them into every record type's layout through
 * OverrideLayoutField. For those same objects two shared passes then run on the renamed keys:
 * ModifyRecordTypeId turns RecordTypeId into a sorted picklist, and CreateVelririxReferenceFields
 * prunes reference targets and adds suffixed copies of reference fields, guarded so a repeat run
 * adds no duplicates. All state lives in the dictionaries passed in; the class holds no fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared;
using Shared.Constants;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    // This happens after the web service returns metadata but before the data is consumed. It makes data custom/necessary changed to the metadata returned from Salesforce for use in VelririxDesktop.
    public class VelririxMetadataCustomizer
    {
        /// <summary>
        /// Entry point: changes the given metadata in place and returns that same instance, running
        /// the per-object routine first and the two shared passes after it.
        /// </summary>
        public static Metadata ApplyVelririxCustomization(Metadata metadata, DbConfig dbConfig)
        {
            var log = Logger.Create(typeof(VelririxMetadataCustomizer));
            log.Info("Customizing Metadata", "ApplyVelririxCustomization");

            // When either argument is null it only logs and returns metadata as given, so a null
            // metadata comes back as null and nothing is changed.
            if (dbConfig == null || metadata == null)
            {
                log.Info("DbConfig or metadata is null", "ApplyVelririxCustomization");
                return metadata;
            }

            // Only the inner field and record-type dictionaries are changed inside this loop,
            // never FieldMetadata itself, so enumerating its keys directly stays valid.
            foreach (var objName in metadata.FieldMetadata.Keys)
            {
                var fields = metadata.FieldMetadata[objName].Fields;
                var recordTypes = metadata.FieldMetadata[objName].RecordTypes;

                // Supported custom object types are tested first, so a name dbConfig accepts never
                // reaches the switch, and all such objects share one routine.
                if (dbConfig.IsSupportedCustomObjectType(objName))
                {
                    CustomizeCustomObjectMetadata(fields, recordTypes);
                }
                else
                {
                    switch (objName)
                    {
                        case "Task":
                            CustomizeTaskMetadata(fields, recordTypes);
                            break;
                        case "Note":
                            CustomizeNoteMetadata(fields, recordTypes);
                            break;
                        case "Event":
                            CustomizeEventMetadata(fields, recordTypes);
                            break;
                        case "Contact":
                            CustomizeContactMetadata(fields, recordTypes);
                            break;
                        case "Opportunity":
                            CustomizeOpportunityMetadata(fields, recordTypes);
                            break;
                        case "Account":
                            CustomizeAccountMetadata(fields, recordTypes);
                            break;
                        case "Lead":
                            CustomizeLeadMetadata(fields, recordTypes);
                            break;
                        // Objects that are neither supported custom types nor one of the seven
                        // listed names skip the record-type and reference-field passes entirely
                        // through continue.
                        default:
                            continue;
                    }
                }

                // These passes run after the per-object routine, so they see the renamed field
                // keys and the layouts it produced.
                ModifyRecordTypeId(objName, fields, recordTypes, dbConfig);
                CreateVelririxReferenceFields(fields, recordTypes, dbConfig);
            }

            return metadata;
        }

        /// <summary>
        /// Turns the RecordTypeId field into a picklist of the object's selectable record types and
        /// places it at a fixed spot in each eligible layout; the object name selects the
        /// OpportunityContactRole and Event/Task special cases.
        /// </summary>
        private static void ModifyRecordTypeId(string objectName, Dictionary<string, FieldInfo> dicFields, Dictionary<string, RecordType> dicRecordTypes, DbConfig dbConfigProvider)
        {
            // This runs before any early return, so no layout keeps a plain RecordTypeId element
            // unless the dropdown is re-added at the end of this method.
            foreach (var entry in dicRecordTypes)
            {
                entry.Value.Layout.Remove("RecordTypeId"); // currently, we don't use RecordTypeId in layout. Remove it to make sure we don't match it with a textbox. This said, we do have dropdown RecordTypeId field below in the logic.
            }

            if (objectName.Equals("OpportunityContactRole", StringComparison.OrdinalIgnoreCase)) // contactrole still has layout id, which doesn't exist in meta.
            {
                // Gives OpportunityContactRole a placeholder record type keyed and identified as
                // SalesforceDefault, with only RecordTypeId set here; Dictionary.Add throws if
                // that key is already present.
                dicRecordTypes.Add("SalesforceDefault", new RecordType {RecordTypeId = "SalesforceDefault"});
                return;
            }

            // Objects whose field metadata has no RecordTypeId keep their layouts without it.
            if (!dicFields.ContainsKey("RecordTypeId"))
            {
                return;
            }

            var items = new List<PicklistItem>();
            foreach (var recType in dicRecordTypes)
            {
                // Only available, non-master record types become choices; for example master plus
                // available A and B gives two items, while master plus one available type gives
                // one.
                if (recType.Value.Available && !recType.Value.Master)
                {
                    // Each item uses the record type id as value and its name as label, and is
                    // marked active whatever the source says.
                    items.Add(new PicklistItem { Value = recType.Value.RecordTypeId, Label = recType.Value.Name, IsDefault = recType.Value.IsDefault, Active = true });
                }
            }

            // With zero or one choice there is nothing to pick, so the field keeps its original
            // definition and no layout gets a RecordTypeId element.
            if (items.Count <= 1)
            {
                return;
            }

            // Choices are ordered by label ignoring case, so beta, Alpha, gamma come out as Alpha,
            // beta, gamma.
            items.Sort(delegate(PicklistItem f, PicklistItem s) { return string.Compare(f.Label, s.Label, StringComparison.OrdinalIgnoreCase); });

            // Past the count check at least two items remain, so the settings below leave the
            // field non-nillable and updateable with the sorted list as its values.
            var info = dicFields["RecordTypeId"];
            info.Name = "RecordTypeId";
            info.DataType = "picklist";
            info.Label = LocalizedString.GetLocalizedString("StrRecordType");
            info.PicklistValues = items;
            info.Nillable = items.Count == 0;
            info.Updateable = items.Count > 0; // this only is used for dropdown field, which only for Lead Activity edit, so enabled/disable based on late/personal is fine.

            // For Event and Task an available master record type also gets the dropdown; for other
            // objects only available non-master types do, and all qualifying layouts share the
            // same item list.
            foreach (var dicRecordType in dicRecordTypes.Values)
            {
                // Event and Task are combined -- even though sf still has recordtypes for tasks? and for events, master doesn't count.
                var objectCanHaveHamRecordType = string.Equals(objectName, "Event", StringComparison.OrdinalIgnoreCase) || string.Equals(objectName, "Task", StringComparison.OrdinalIgnoreCase);
                if (dicRecordType.Available && (!dicRecordType.Master || objectCanHaveHamRecordType))
                {
                    // SectionOrder -1 and TabOrder 2 fix where the dropdown sits; Required and
                    // Editable come out true because items is non-empty here.
                    dicRecordType.Layout["RecordTypeId"] = new LayoutElement { Required = items.Count > 0, Editable = items.Count > 0, SectionOrder = -1, TabOrder = 2, Label = LocalizedString.GetLocalizedString("StrRecordType"), PicklistValues = items };
                }
            }
        }

        /// <summary>
        /// Prunes each reference field's target types, drops fields left with no target, adds a
        /// copy of each remaining one under its name plus _velririx, then rewrites every record
        /// type's layout to match. The original reference field stays in the field dictionary
        /// beside its copy.
        /// </summary>
        private static void CreateVelririxReferenceFields(Dictionary<string, FieldInfo> dicFieldInfos, Dictionary<string, RecordType> dicRecordTypes, DbConfig dbConfigProvider)
        {
            // backMap maps an original field name to its suffixed copy; fieldRemove records
            // dropped fields, using the name as both key and value.
            var lstVelririxReferenceFields = new List<FieldInfo>();
            var backMap = new Dictionary<string, string>();
            var fieldRemove = new Dictionary<string, string>();

            // Keys are snapshotted with ToList because fields are removed from the dictionary
            // inside the loop, which would otherwise break the enumeration.
            foreach (var fieldName in dicFieldInfos.Keys.ToList())
            {
                var fieldInfo = dicFieldInfos[fieldName];
                // Only reference fields are processed; the data type test ignores case.
                if (!fieldInfo.DataType.Equals("reference", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // if our references to object types are not in whitelist
                // we need to remove the reference.
                foreach (var refType in fieldInfo.ReferenceTo.ToList())
                {
                    // ReferenceTo is snapshotted too because targets are removed while iterating.
                    // A target stays if it is in either standard list or is a supported custom
                    // object; for example targets [X, Y] with only X accepted leave [X].
                    if (!ModelConstants.STANDARD_SF_AMO_META_TYPES.Contains(refType) && !ModelConstants.STANDARD_SF_ACTIVITY_META_TYPES.Contains(refType)
                        && !dbConfigProvider.IsSupportedCustomObjectType(refType))
                    {
                        fieldInfo.ReferenceTo.Remove(refType);
                    }
                }

                if (fieldInfo.ReferenceTo.Count == 0) // all references are not supported, so remove this field, otherwise, will crash
                {
                    // The field leaves the dictionary and is recorded so its layout elements can
                    // be removed in the layout phase below.
                    dicFieldInfos.Remove(fieldName);
                    fieldRemove.Add(fieldName, fieldName);
                }
                else if (!fieldName.EndsWith("_velririx") && !dicFieldInfos.ContainsKey(fieldName + "_velririx")) // have to have "!dicFieldInfos.ContainsKey(fieldName + "_velririx" because we will run this everytime we download metadata.
                {
                    // Example: a surviving reference field Foo gets a copy named Foo_velririx; the
                    // two checks above keep a repeat run from copying Foo_velririx itself or
                    // adding Foo_velririx twice.
                    var name = fieldName + "_velririx";
                    // The copy is built from the already-pruned field through the FieldInfo
                    // constructor that takes a field, then given the suffixed name.
                    var newF = new FieldInfo(dicFieldInfos[fieldName]) {Name = name};
                    lstVelririxReferenceFields.Add(newF);
                    backMap.Add(fieldName, newF.Name);
                }
            }

            // Copies join the dictionary only after the scan, once every name has been decided.
            foreach (var newField in lstVelririxReferenceFields)
            {
                dicFieldInfos.Add(newField.Name, newField);
            }

            // Per record type, dropped fields leave the layout first, then each remaining layout
            // key that has a copy is moved to the suffixed key with the same layout element.
            foreach (var recordType in dicRecordTypes)
            {
                foreach (var oldName in recordType.Value.Layout.Keys.ToList())
                {
                    if (fieldRemove.ContainsKey(oldName))
                    {
                        recordType.Value.Layout.Remove(oldName);
                    }
                }

                // Moving elements under new keys needs a fresh key snapshot; Layout.Add throws if
                // the suffixed key is already in that layout.
                foreach (var oldName in recordType.Value.Layout.Keys.ToList())
                {
                    if (backMap.ContainsKey(oldName))
                    {
                        recordType.Value.Layout.Add(backMap[oldName], recordType.Value.Layout[oldName]);
                        recordType.Value.Layout.Remove(oldName);
                    }
                }
            }
        }

        /// <summary>
        /// Applied to every supported custom object: moves the owner, creator and last-modifier
        /// fields to suffixed keys, makes the owner non-nillable and required in layouts, and
        /// relabels those plus the two date audit fields. Renames go into layoutFieldOverride (old
        /// layout key to new) and label or flag changes into layoutFields, both applied by
        /// UpdateLayoutFields at the end.
        /// </summary>
        private static void CustomizeCustomObjectMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            var name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                // The field is moved rather than duplicated: removed under the old key and added
                // under the new one, so fields.Add throws if the suffixed key already exists.
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                var info = f;
                info.Nillable = false;
                info.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable { Required = true, Label = LocalizedString.GetLocalizedString("StrOwner") });
            }

            // Customize the audit fields
            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrCreatedBy") });
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrLastModifiedBy") });
            }

            // Date audit fields keep their names and only get a label, so they go into
            // layoutFields without an override entry.
            name = SharedConstants.FIELD_CREATED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrDateCreated") });
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrLastModified") });
            }

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
        }

        /// <summary>
        /// Shapes Task metadata: moves the who, what, owner, creator and last-modifier fields to
        /// suffixed keys, requires ActivityDate and Subject, replaces the CallType picklist, marks
        /// the three call fields editable, relabels audit fields and strips two recurrence fields
        /// from fields and layouts.
        /// </summary>
        private static void CustomizeTaskMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            var name = SharedConstants.FIELD_DATA_WHOID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_DATA_WHOID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName,
                    new LayoutElementNullable
                    {
                        Label = LocalizedString.GetLocalizedString("StrName")
                    }); // see task_layout_update.xlsx (originially it is name, </ panel label= "name">   <ccolumn     <layoutItem         label = "Contact Name" >
            }

            name = SharedConstants.FIELD_DATA_WHATID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_DATA_WHATID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName,
                    new LayoutElementNullable
                    {
                        Label = LocalizedString.GetLocalizedString("StrRelatedTo")
                    }); // see task_layout_update.xlsx (originially it is what)
            }

            // ActivityDate gets a TODAY() default formula and becomes non-nillable, but its layout
            // override only changes the label.
            name = "ActivityDate";
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                f.DefaultValueFormula = "TODAY()";
                f.Nillable = false;
                layoutFields.Add(name, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrDueDate") }); // see task_layout_update.xlsx (originially it is due date)
            }

            // Subject becomes non-nillable and required in layouts but keeps its layout label.
            name = SharedConstants.FIELD_SUBJECT;
            if (fields.ContainsKey(name))
            {
                fields[name].Nillable = false;
                layoutFields.Add(name, new LayoutElementNullable { Required = true });
            }

            // CallType's picklist is replaced by a fixed three-item list with Internal as default;
            // labels are localized while stored values stay Internal, Inbound and Outbound.
            name = "CallType";
            if (fields.ContainsKey(name))
            {
                var items = new List<PicklistItem>
                {
                    new PicklistItem {IsDefault = true, Value = "Internal", Label = LocalizedString.GetLocalizedString("StrInternal")},
                    new PicklistItem {IsDefault = false, Value = "Inbound", Label = LocalizedString.GetLocalizedString("StrInbound")},
                    new PicklistItem {IsDefault = false, Value = "Outbound", Label = LocalizedString.GetLocalizedString("StrOutbound")}
                };

                fields[name].PicklistValues = items;
                layoutFields.Add(name, new LayoutElementNullable { Editable = true, PicklistValues = items });
            }

            // The call fields are only made editable in layouts; their field definitions are left
            // as they are.
            name = "CallObject";
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable { Editable = true });
            }

            name = "CallDurationInSeconds";
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable { Editable = true });
            }

            // Owner moves to its suffixed key as elsewhere but, unlike on custom objects, is not
            // made non-nillable or required; its label becomes Assigned To.
            name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName,
                    new LayoutElementNullable
                    {
                        Label = LocalizedString.GetLocalizedString("StrAssignedTo")
                    }); // to keep label logical, that is, "assigned to, owner" is not so good as "assigned to"
            }

            // Customize the audit fields
            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrCreatedBy") });
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrLastModifiedBy") });
            }

            name = SharedConstants.FIELD_CREATED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrDateCreated") });
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable { Label = LocalizedString.GetLocalizedString("StrLastModified") });
            }

            // define in layout but not as fields in meta.
            name = "RecurrenceRegeneratedType";
            // Dictionary.Remove on a missing key returns false without throwing, so these removals
            // run unconditionally; the null override later removes the matching layout elements.
            fields.Remove(name);
            layoutFieldOverride.Add(name, null);

            name = "RecurrenceInterval";
            fields.Remove(name);
            layoutFieldOverride.Add(name, null);

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
        }

        /// <summary>
        /// Shapes Note metadata: Title becomes an 80-character required string under the subject
        /// key, Body a nillable textarea under the key body, the parent id a suffixed reference
        /// field, owner and audit ids move to suffixed keys, and IsPrivate is dropped from fields
        /// and layouts.
        /// </summary>
        private static void CustomizeNoteMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            var name = "Title";
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_DATA_SUBJECT;
                f.Name = newName;
                f.DataType = "string";
                f.Length = 80;
                f.Nillable = false;

                // Unlike the other renames, Title is added under the subject key only when that
                // key is free; if a subject field already exists it is kept and Title's entry is
                // just removed, yet the layout override still maps Title to the subject key.
                if (!fields.ContainsKey(newName))
                {
                    fields.Add(newName, f);
                }

                layoutFieldOverride.Add(name, newName);
                // Section 1 with tab order 2; together with the parent at 1 and body at 3 below, a
                // layout holding all three shows them as parent, title, body.
                layoutFields.Add(newName, new LayoutElementNullable {Editable = true, Label = LocalizedString.GetLocalizedString("StrTitle"), SectionOrder = 1, Required = true, TabOrder = 2});
            }

            name = "Body";
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = "body";
                f.Name = newName;
                // Body keeps its content but is forced to the textarea type, nillable, and
                // optional in layouts.
                f.DataType = "textarea";
                f.Nillable = true;

                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Editable = true, Label = LocalizedString.GetLocalizedString("StrBody"), SectionOrder = 1, Required = false, TabOrder = 3});
            }

            name = SharedConstants.FIELD_PARENTID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_PARENTID_VELRIRIX;
                f.Name = newName;
                // The parent id is forced to the reference type and nillable as a field, while its
                // layout element is required and first in tab order.
                f.DataType = "reference";
                f.Nillable = true;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName,
                    new LayoutElementNullable {Editable = true, Label = LocalizedString.GetLocalizedString("StrRelatedTo"), SectionOrder = 1, Required = true, TabOrder = 1});
            }

            // Customize the audit fields
            name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName,
                    new LayoutElementNullable
                    {
                        Label = LocalizedString.GetLocalizedString("StrOwner")
                    }); // see note_layout_update.xlsx ( original is "name")
            }

            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrCreatedBy")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModifiedBy")});
            }

            // IsPrivate is removed unconditionally; its null override drops it from every record
            // type's layout.
            name = "IsPrivate";
            fields.Remove(name);
            layoutFieldOverride.Add(name, null);

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
        }

        /// <summary>
        /// Shapes Event metadata like Task for who, what, owner, subject and audit fields, without
        /// the call, due-date or recurrence changes, then places EndDateTime right after
        /// StartDateTime in each layout's tab order.
        /// </summary>
        private static void CustomizeEventMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            var name = SharedConstants.FIELD_DATA_WHOID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_DATA_WHOID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrName")});
            }

            name = SharedConstants.FIELD_DATA_WHATID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_DATA_WHATID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrRelatedTo")});
            }

            // As on Task, the owner keeps its nillability and layout requirement and is only
            // relabeled Assigned To.
            name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName,
                    new LayoutElementNullable
                    {
                        Label = LocalizedString.GetLocalizedString("StrAssignedTo")
                    });
            }

            name = SharedConstants.FIELD_SUBJECT;
            if (fields.ContainsKey(name))
            {
                fields[name].Nillable = false;
                layoutFields.Add(name, new LayoutElementNullable {Required = true});
            }

            name = SharedConstants.FIELD_CREATED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrDateCreated")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModified")});
            }

            // Customize the audit fields
            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrCreatedBy")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModifiedBy")});
            }

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
            // The tab-order fix works on the layouts as UpdateLayoutFields left them.
            ModifyEventEndDateTabOrder(dicRecordTypes);
        }

        /// <summary>
        /// Moves EndDateTime to the tab slot right after StartDateTime in every layout holding
        /// both, shifting up by one the elements of the start field's section between them.
        /// Example: start 3, end 6 moves elements at 4 and 5 to 5 and 6 and end to 4; start 5, end
        /// 2 moves every element above 5 up one and end to 6.
        /// </summary>
        private static void ModifyEventEndDateTabOrder(Dictionary<string, RecordType> dicRecordTypes)
        {
            foreach (var recordType in dicRecordTypes.Values)
            {
                if (recordType.Layout.ContainsKey("StartDateTime") && recordType.Layout.ContainsKey("EndDateTime"))
                {
                    var startDateTabOrder = recordType.Layout["StartDateTime"].TabOrder;
                    var endDateTabOrder = recordType.Layout["EndDateTime"].TabOrder;
                    // Layouts where end already directly follows start are left alone.
                    if (endDateTabOrder != startDateTabOrder + 1)
                    {
                        // Only elements in StartDateTime's section shift; EndDateTime itself is
                        // excluded by the strict bounds, and is then set to start plus one
                        // whatever its section.
                        var startDateSection = recordType.Layout["StartDateTime"].SectionOrder;
                        var layouts = endDateTabOrder > startDateTabOrder
                            ? recordType.Layout.Where(le => le.Value.SectionOrder == startDateSection && le.Value.TabOrder > startDateTabOrder && le.Value.TabOrder < endDateTabOrder)
                            : recordType.Layout.Where(le => le.Value.SectionOrder == startDateSection && le.Value.TabOrder > startDateTabOrder);

                        // Each element is tested once as the query runs, before its own TabOrder
                        // is raised, and only element properties change, not the dictionary, so
                        // enumeration stays valid.
                        foreach (var l in layouts)
                        {
                            var le = l.Value;
                            le.TabOrder = le.TabOrder + 1;
                        }

                        recordType.Layout["EndDateTime"].TabOrder = startDateTabOrder + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Shapes Contact metadata: the owner becomes non-nillable and required under its suffixed
        /// key, creator, last-modifier and account ids move to suffixed keys, and audit and account
        /// fields get localized labels.
        /// </summary>
        private static void CustomizeContactMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            // Customize for the Contact
            var name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                var info = f;
                info.Nillable = false;
                info.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Required = true, Label = LocalizedString.GetLocalizedString("StrOwner")});
            }

            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrCreatedBy")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModifiedBy")});
            }

            name = SharedConstants.FIELD_ACCOUNTID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_ACCOUNTID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrContactAccount")}); // see contact_layout_update.xlsx. original is account name
            }

            name = SharedConstants.FIELD_CREATED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrDateCreated")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModified")});
            }

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
        }

        /// <summary>
        /// Same pattern as Contact, with the account lookup labeled as account name and Probability
        /// made non-nillable.
        /// </summary>
        private static void CustomizeOpportunityMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            // Customize for the Opportunity
            var name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                var info = f;
                info.Nillable = false;
                info.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Required = true, Label = LocalizedString.GetLocalizedString("StrOwner")});
            }

            name = SharedConstants.FIELD_ACCOUNTID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_ACCOUNTID_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrAccountName")});
            }

            // Probability becomes non-nillable; its layout override sets no values, so merging it
            // leaves the layout element as it was.
            name = "Probability";
            if (fields.ContainsKey(name))
            {
                fields[name].Nillable = false;
                layoutFields.Add(name, new LayoutElementNullable());
            }

            // Customize the audit fields
            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrCreatedBy")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModifiedBy")});
            }

            name = SharedConstants.FIELD_CREATED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrDateCreated")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModified")});
            }

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
        }

        /// <summary>
        /// Same pattern for Account: the owner is required under its suffixed key, creator and
        /// last-modifier move to suffixed keys, and the four audit fields are relabeled; no lookup
        /// field is renamed here.
        /// </summary>
        private static void CustomizeAccountMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            // Customize for the Account
            var name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                var info = f;
                info.Nillable = false;
                info.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Required = true, Label = LocalizedString.GetLocalizedString("StrOwner")});
            }

            // Customize the audit fields
            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrCreatedBy")});
            }

            name = SharedConstants.FIELD_CREATED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrDateCreated")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModifiedBy")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModified")});
            }

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
        }

        /// <summary>
        /// Same owner and audit handling as Account, applied to Lead.
        /// </summary>
        private static void CustomizeLeadMetadata(Dictionary<string, FieldInfo> fields, Dictionary<string, RecordType> dicRecordTypes)
        {
            var layoutFields = new Dictionary<string, LayoutElementNullable>();
            var layoutFieldOverride = new Dictionary<string, string>();

            // Customize for the Lead
            var name = SharedConstants.FIELD_OWNERID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_OWNERID_VELRIRIX;
                var info = f;
                info.Nillable = false;
                info.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Required = true, Label = LocalizedString.GetLocalizedString("StrOwner")});
            }

            // Customize the audit fields
            name = SharedConstants.FIELD_CREATED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_CREATED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrCreatedBy")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_BY_ID;
            if (fields.ContainsKey(name))
            {
                var f = fields[name];
                fields.Remove(name);
                var newName = SharedConstants.FIELD_LAST_MODIFIED_BY_VELRIRIX;
                f.Name = newName;
                fields.Add(newName, f);
                layoutFieldOverride.Add(name, newName);
                layoutFields.Add(newName, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModifiedBy")});
            }

            name = SharedConstants.FIELD_CREATED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrDateCreated")});
            }

            name = SharedConstants.FIELD_LAST_MODIFIED_DATE;
            if (fields.ContainsKey(name))
            {
                layoutFields.Add(name, new LayoutElementNullable {Label = LocalizedString.GetLocalizedString("StrLastModified")});
            }

            UpdateLayoutFields(layoutFieldOverride, layoutFields, dicRecordTypes);
        }

        /// <summary>
        /// Applies one object's renames and overrides to each record type's layout in two passes:
        /// first renames, or removes for a null target, layout keys and merges the new key's
        /// override; then merges the remaining overrides into keys the layout already has. Keys
        /// missing from a layout are skipped, so no elements are ever added.
        /// </summary>
        private static void UpdateLayoutFields(Dictionary<string, string> layoutFieldsOverride, IDictionary<string, LayoutElementNullable> layoutFields,
            Dictionary<string, RecordType> dicRecordTypes)
        {
            foreach (var recordType in dicRecordTypes.Values)
            {
                var layout = recordType.Layout;
                // Each record type gets its own copy of the overrides, because entries used in the
                // rename pass are removed and the next record type needs all of them again.
                var localLayoutFields = new Dictionary<string, LayoutElementNullable>(layoutFields);

                foreach (var element in layoutFieldsOverride)
                {
                    // A null target marks a field dropped from the metadata, so its layout element
                    // goes away.
                    if (element.Value == null)
                    {
                        layout.Remove(element.Key);
                    }
                    else if (layout.ContainsKey(element.Key) && localLayoutFields.ContainsKey(element.Value))
                    {
                        // Renames happen only when the layout has the old key and an override
                        // exists for the new key; Layout.Add throws if the new key is already
                        // present. Removing the override from the local copy stops the second pass
                        // merging it again.
                        layout.Add(element.Value, OverrideLayoutField(layout[element.Key], localLayoutFields[element.Value]));
                        layout.Remove(element.Key);
                        localLayoutFields.Remove(element.Value);
                    }
                }

                // update layout for the new field name only
                foreach (var element in localLayoutFields)
                {
                    // Covers fields that keep their name, such as the date audit fields, and
                    // renamed keys whose old key was missing from this layout but whose new key is
                    // already there.
                    if (layout.ContainsKey(element.Key))
                    {
                        layout[element.Key] = OverrideLayoutField(layout[element.Key], element.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Merges a partial override into a layout element and returns that element: nullable flags
        /// and orders are copied only when set, Label and SectionHeading only when non-empty.
        /// Example: { Required = true } on an element labeled Owner keeps the label and sets
        /// Required.
        /// </summary>
        private static LayoutElement OverrideLayoutField(LayoutElement originalLayout, LayoutElementNullable newLayout)
        {
            // A null override returns the original element untouched.
            if (newLayout == null)
            {
                return originalLayout;
            }

            if (newLayout.Editable != null)
            {
                originalLayout.Editable = newLayout.Editable.Value;
            }

            if (!string.IsNullOrEmpty(newLayout.Label))
            {
                originalLayout.Label = newLayout.Label;
            }

            if (newLayout.Required != null)
            {
                originalLayout.Required = newLayout.Required.Value;
            }

            if (!string.IsNullOrEmpty(newLayout.SectionHeading))
            {
                originalLayout.SectionHeading = newLayout.SectionHeading;
            }

            if (newLayout.SectionOrder != null)
            {
                originalLayout.SectionOrder = newLayout.SectionOrder.Value;
            }

            if (newLayout.TabOrder != null)
            {
                originalLayout.TabOrder = newLayout.TabOrder.Value;
            }

            return originalLayout;
        }

        /// <summary>
        /// True when the name is in the standard AMO type list or dbConfigProvider accepts it as a
        /// supported custom object; unlike the reference-field filter above, the activity type list
        /// is not consulted.
        /// </summary>
        public static bool IsSupportedAmoType(string objectName, DbConfig dbConfigProvider)
        {
            return ModelConstants.STANDARD_SF_AMO_META_TYPES.Contains(objectName) || dbConfigProvider.IsSupportedCustomObjectType(objectName);
        }
    }
}
