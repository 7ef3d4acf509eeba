/*
 * Static helpers that turn metadata field definitions and record values into formula engine
 * results. ResolveRecursively walks an accessor path one component per call: each non-final
 * component names a relation whose value is loaded as the next object and whose target metadata is
 * fetched, and the final component is read as a value. When an object or relation value is
 * missing, the metadata walkers still produce field metadata for the path alongside a null value.
 * The data-type switches at the end supply the type, blank rule and digit counts in every
 * FieldMetadata built here.
 */
using System;
using System.Linq;
using FormulaEngine.Engine;
using Newtonsoft.Json.Linq;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;

namespace Shared.Formula
{
    public static class FormulaUtil
    {
        #region Helper methods

        /// <summary>
        /// Components before startIndex are never read, and the default of 1 skips the first. With
        /// components [c0, "Account", "Name"] and startIndex 1, Length - 1 = 2 &gt; 1, so Account
        /// is treated as a relation and the call recurses with startIndex 2. There 2 &gt; 2 fails,
        /// so Name is read from the loaded Account object.
        /// </summary>
        public static Result ResolveRecursively(IVelririxObject velririxObject, IServiceInteractions serviceInteractions, MetadataObject metadataObject, AccessorComponent[] components, int startIndex = 1)
        {
            // With no object to read, the result pairs a null value with the field metadata found
            // by walking the remaining components.
            if (velririxObject == null)
            {
                var md = GetMetadataForGlobalAccessor(serviceInteractions, metadataObject, components, startIndex);
                return Result.FromValue(null, md);
            }

            // True while at least two components remain from startIndex, so the current one is a
            // relation to follow rather than the final field.
            if (components.Length - 1 > startIndex)
            {
                var accessor = components[startIndex].Accessor;
                var modelType = components[startIndex].ModelType;
                // Falls back to a plain field named with the _velririx suffix when the accessor is
                // not a relation field definition. If neither exists, the result has a null value
                // and null metadata, because the relation walker looks up the same relation
                // definition and stops on it.
                var relationFieldInfo = metadataObject.GetRelationFieldDef(accessor) ?? metadataObject.GetFieldDef(accessor + "_velririx");
                if (relationFieldInfo == null)
                    return Result.FromValue(null, GetMetadataForRelationAccessor(serviceInteractions, metadataObject, components, startIndex));

                var value = velririxObject.GetValue(relationFieldInfo.Name, relationFieldInfo.DataType);
                if (value is AmoReference engineRef)
                {
                    velririxObject = serviceInteractions.AmoRuntime.ResolveUnCached(engineRef).Result;
                }
                else if (value is JObject item)
                {
                    var amoReference = item.ToObject<AmoReference>();
                    velririxObject = serviceInteractions.AmoRuntime.ResolveUnCached(amoReference).Result;
                }
                else if (value is ReferenceObject referenceObject)
                {
                    // ReferenceObject goes through its JSON form, so the AmoReference, JObject and
                    // ReferenceObject branches all end in the same ResolveUnCached call.
                    var refObjectAmoReference = referenceObject.ToJson().ToObject<AmoReference>();
                    velririxObject = serviceInteractions.AmoRuntime.ResolveUnCached(refObjectAmoReference).Result;
                }
                else if (value is IVelririxObject item1)
                {
                    velririxObject = item1;
                }
                else if (value == null)
                {
                    var md = GetMetadataForGlobalAccessor(serviceInteractions, metadataObject, components, startIndex);
                    return Result.FromValue(null, md);
                }
                // A model type on the component overrides the relation's first declared target, so
                // a relation with several targets can be read as a specific one.
                var referenceTo = modelType ?? relationFieldInfo.ReferenceTo.First();
                var referenceMetadata = serviceInteractions.MetadataProvider.GetObjectMetadata(referenceTo);
                return ResolveRecursively(velririxObject, serviceInteractions, referenceMetadata, components, startIndex + 1);
            }

            // Final component: if valueField is null, GetValue receives a null data type and the
            // result's metadata is null.
            var baseAccessor = components[startIndex].Accessor;
            var valueField = metadataObject.GetFieldDef(baseAccessor);
            return Result.FromValue(velririxObject.GetValue(baseAccessor, valueField?.DataType), FieldInfoToFieldMetadata(valueField));
        }

        /// <summary>
        /// Metadata-only counterpart of the relation step in ResolveRecursively. It follows
        /// relation definitions through the metadata provider without loading objects. It returns
        /// null as soon as an accessor is not a relation field definition, and it does not try the
        /// _velririx fallback.
        /// </summary>
        private static FormulaEngine.Engine.FieldMetadata GetMetadataForGlobalAccessor(IServiceInteractions serviceInteractions, MetadataObject metadataObject, System.Collections.Generic.IReadOnlyList<AccessorComponent> components, int startIndex)
        {
            if (components.Count - 1 > startIndex) // We don't want to check the last one because that should have a field definition we reference later.
            {
                var accessor = components[startIndex].Accessor;
                var relationFieldInfo = metadataObject.GetRelationFieldDef(accessor);
                if (relationFieldInfo == null)
                    return null;
                var referenceTo = components[startIndex].ModelType ?? relationFieldInfo.ReferenceTo.First();

                // We have a Lookup or Master-Detail relationship field, it will contain the id of another object. We want to get the metadata of the object it points to.
                var referenceMetadata = serviceInteractions.MetadataProvider.GetObjectMetadata(referenceTo);
                return GetMetadataForGlobalAccessor(serviceInteractions, referenceMetadata, components, startIndex + 1);
            }

            var baseAccessor = components[startIndex].Accessor;
            var valueField = metadataObject.GetFieldDef(baseAccessor);
            return FieldInfoToFieldMetadata(valueField);
        }

        /// <summary>
        /// Walks the same way as GetMetadataForGlobalAccessor, but is public, takes an array and
        /// defaults to a start of 1. After the first relation it continues in
        /// GetMetadataForGlobalAccessor.
        /// </summary>
        public static FormulaEngine.Engine.FieldMetadata GetMetadataForRelationAccessor(IServiceInteractions serviceInteractions, MetadataObject metadataObject, AccessorComponent[] components, int startIndex = 1)
        {
            if (components.Length - 1 > startIndex)
            {
                // We don't want to check the last one because that should have a field definition we reference later.
                var accessor = components[startIndex].Accessor;
                var relationFieldInfo = metadataObject.GetRelationFieldDef(accessor);
                if (relationFieldInfo == null)
                    return null;
                var referenceTo = components[startIndex].ModelType ?? relationFieldInfo.ReferenceTo.First();

                // We have a Lookup or Master-Detail relationship field, it will contain the id of another object. We want to get the metadata of the object it points to.
                var referenceMetadata = serviceInteractions.MetadataProvider.GetObjectMetadata(referenceTo);
                return GetMetadataForGlobalAccessor(serviceInteractions, referenceMetadata, components, startIndex + 1);
            }

            var baseAccessor = components[startIndex].Accessor;
            var valueField = metadataObject.GetFieldDef(baseAccessor);
            return FieldInfoToFieldMetadata(valueField);
        }

        /// <summary>
        /// Returns null itself, not a Result holding null, when the field has no stored value.
        /// </summary>
        public static Result GetSetupFieldValue(FieldInfo fieldInfo)
        {
            var name = fieldInfo.Name;
            var val = fieldInfo.Value;
            if (val == null) return null;

            // Re-hydrate the value as the correct type to try and match to what the user is used to seeing in IVelririxObject's.
            var propertyDataType = ModelConstants.FromFieldTypeToPropertyDataType(fieldInfo.DataType);
            return Result.FromValue(DataTypeConverter.AsType(name, val, propertyDataType), FieldInfoToFieldMetadata(fieldInfo));
        }

        /// <summary>
        /// Null in, null out: this is how missing field definitions become null metadata throughout
        /// ResolveRecursively and the metadata walkers.
        /// </summary>
        public static FormulaEngine.Engine.FieldMetadata FieldInfoToFieldMetadata(FieldInfo fieldInfo)
        {
            if (fieldInfo == null) return null;
            return new FormulaEngine.Engine.FieldMetadata
            {
                Name = fieldInfo.Name,
                IsFormulaField = fieldInfo.Calculated,
                Type = GetFormulaFieldType(fieldInfo.DataType),
                DigitsBeforeDecimal = DigitsBeforeDecimal(fieldInfo),
                DigitsAfterDecimal = DigitsAfterDecimal(fieldInfo),
                BlankBehavior = BlankBehaviorForDataType(fieldInfo)
            };
        }

        /// <summary>
        /// Any data type not listed, including null, maps to FormulaFieldType.Null. Double and
        /// currency share Integer with int, so in FieldMetadata only the digit counts tell their
        /// decimals apart.
        /// </summary>
        internal static FormulaFieldType GetFormulaFieldType(string dataType)
        {
            switch (dataType)
            {
                case "int":
                case "double":
                case "currency":
                    return FormulaFieldType.Integer;
                case "percent":
                    return FormulaFieldType.Percent;
                case "boolean":
                case "checkbox":
                    return FormulaFieldType.Boolean;
                case "date":
                    return FormulaFieldType.Date;
                case "datetime":
                    return FormulaFieldType.DateTime;
                case "picklist":
                    return FormulaFieldType.Picklist;
                case "multipicklist":
                    return FormulaFieldType.MultiSelectPicklist;
                case "string":
                case "textarea":
                case "email":
                case "combobox":
                case "phone":
                case "url":
                case "contactPhone":
                case "contactEmail":
                case "location":
                case "encryptedstring":
                case "blank":
                case "emailgroup":
                case "phonegroup":
                    return FormulaFieldType.String;
                default:
                    return FormulaFieldType.Null;
            }
        }

        /// <summary>
        /// Only the five basic text types treat a blank as a value. Other text-like types such as
        /// combobox or location, which GetFormulaFieldType still calls String, fall to NotDefined,
        /// as do dates and picklists.
        /// </summary>
        public static BlankBehavior BlankBehaviorForDataType(FieldInfo fieldInfo)
        {
            switch (fieldInfo.DataType)
            {
                case "string":
                case "textarea":
                case "email":
                case "url":
                case "phone":
                    return BlankBehavior.BlankStringIsValue;
                case "int":
                case "double":
                case "currency":
                case "percent":
                    return BlankBehavior.BlankNumberIsZero;
                case "boolean":
                case "checkbox":
                    return BlankBehavior.BlankBooleanIsFalse;
                default:
                    return BlankBehavior.NotDefined;
            }
        }

        /// <summary>
        /// int uses the field's Digits directly. The decimal types use precision minus scale, so
        /// precision 18 with scale 2 gives 16. All other types get 9.
        /// </summary>
        public static int DigitsBeforeDecimal(FieldInfo fieldInfo)
        {
            switch (fieldInfo.DataType)
            {
                case "int":
                    return fieldInfo.Digits;
                case "double":
                case "currency":
                case "percent":
                    return fieldInfo.Precision - fieldInfo.Scale;
                default:
                    return 9;
            }
        }

        /// <summary>
        /// Pairs with DigitsBeforeDecimal: for precision 18 and scale 2 this returns 2, int always
        /// returns 0, and other types again get 9.
        /// </summary>
        public static int DigitsAfterDecimal(FieldInfo fieldInfo)
        {
            switch (fieldInfo.DataType)
            {
                case "int":
                    return 0;
                case "double":
                case "currency":
                case "percent":
                    return fieldInfo.Scale;
                default:
                    return 9;
            }
        }

        #endregion
    }
}
