/*
 * Resolves formula accessor paths, given as arrays of AccessorComponent, against model objects and
 * their metadata. The result is a Result paired with FieldMetadata that gives the field's formula
 * type, digit counts and blank behavior. Each ResolveRecursively overload walks the components
 * from startIndex. Every component except the last names a relation, which is followed to the
 * related object and its metadata. The last component names the field that is read. When an object
 * along the path is missing, a null value is returned, still typed by
 * GetMetadataForGlobalAccessor, which walks the same path using metadata alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormulaEngine.Engine;
using Shared;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using ViewModel.Api;
using DataTypeConverter = Shared.Models.DataTypeConverter;

namespace ViewModel.Formula
{
    public static class FormulaUtils
    {
        /// <summary>
        /// Maps the Id and RemoteId accessors to the keys the object's GetValue expects; all other
        /// field names pass through unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> AccessorMapping = new Dictionary<string, string>
        {
            {"Id", "id"},
            {"RemoteId", "remote_id"}
        };

        /// <summary>
        /// Reads only components[startIndex] from the provider and follows no later components, so
        /// for a path like A.B it returns the value of A.
        /// </summary>
        public static Result ResolveRecursively(this ViewModel.Models.Interface.IFieldValueProvider fieldValueProvider, AccessorComponent[] components, int startIndex)
        {
            return Result.FromValue(fieldValueProvider.GetValue(components[startIndex].Accessor));
        }

        /// <summary>
        /// Example: for components [Account, Name] and startIndex 0, the Account relation is looked
        /// up on metadataObject and the referenced object is loaded. Metadata for its model type is
        /// then fetched, and the method recurses with startIndex 1, where Name is read as a plain
        /// field.
        /// </summary>
        public static Result ResolveRecursively(AbstractModelObject amo, MetadataObject metadataObject, AccessorComponent[] components, int startIndex)
        {
            // A missing object still gets metadata, so the formula engine knows the type of the
            // null result.
            if (amo == null)
            {
                var metadata = GetMetadataForGlobalAccessor(metadataObject, components, startIndex);
                return Result.FromValue(null, metadata);
            }
            if (components.Length - 1 > startIndex)
            {
                var accessor = components[startIndex].Accessor;
                var modelType = components[startIndex].ModelType;
                var referenceFieldInfo = metadataObject.GetRelationFieldDef(accessor);
                // Blocks on the asynchronous reference lookup because this method is synchronous.
                var relationAmo = amo.GetReference(referenceFieldInfo.Name).GetAwaiter().GetResult();
                if (!(relationAmo is AbstractModelObject))
                {
                    var metadata = GetMetadataForGlobalAccessor(metadataObject, components, startIndex);
                    return Result.FromValue(null, metadata);
                }
                // An explicit ModelType on the component wins; otherwise the first model listed in
                // the relation's ReferenceTo is used.
                var modelName = modelType ?? referenceFieldInfo.ReferenceTo.First();
                var relationMetadataObject = MetaDataApi.Instance.MetaDataProvider.GetObjectMetadata(modelName);
                return ResolveRecursively(relationAmo as AbstractModelObject, relationMetadataObject, components, startIndex + 1);
            }
            var fieldName = components[startIndex].Accessor;
            var fieldInfo = metadataObject.GetFieldDef(fieldName);
            // An unknown field yields an error Result rather than a typed null.
            if (fieldInfo == null)
            {
                return Result.FromError("Couldn't find field " + fieldName);
            }
            var key = AccessorMapping.ContainsKey(fieldName) ? AccessorMapping[fieldName] : fieldName;
            return Result.FromValue(amo.GetValue(key, fieldInfo.DataType), FieldInfoToFieldMetadata(fieldInfo));

        }

        /// <summary>
        /// Follows the same walk as the AbstractModelObject overload. References are resolved
        /// through serviceInteractions.AmoRuntime, and metadata comes from
        /// serviceInteractions.MetadataProvider instead of MetaDataApi.Instance.
        /// </summary>
        public static Result ResolveRecursively(this CruxObject amo, IServiceInteractions serviceInteractions, MetadataObject metadataObject, AccessorComponent[] components, int startIndex)
        {
            if (amo == null)
            {
                var metadata = GetMetadataForGlobalAccessor(metadataObject, components, startIndex);
                return Result.FromValue(null, metadata);
            }
            if (components.Length - 1 > startIndex)
            {
                var accessor = components[startIndex].Accessor;
                var modelType = components[startIndex].ModelType;
                var referenceFieldInfo = metadataObject.GetRelationFieldDef(accessor);

                CruxObject relationAmo = null;
                // Runs the async resolution on the thread pool and waits for it; the lambda writes
                // to the captured relationAmo, which is read only after Wait returns.
                Task.Run(async () =>
                {
                    var reference = amo.GetValue(referenceFieldInfo.Name, "reference") as AmoReference;
                    relationAmo = await serviceInteractions.AmoRuntime.ResolveReference(reference);
                }).Wait();

                if (relationAmo == null)
                {
                    var metadata = GetMetadataForGlobalAccessor(metadataObject, components, startIndex);
                    return Result.FromValue(null, metadata);
                }
                var modelName = modelType ?? referenceFieldInfo.ReferenceTo.First();
                var relationMetadataObject = serviceInteractions.MetadataProvider.GetObjectMetadata(modelName);
                return ResolveRecursively(relationAmo, serviceInteractions, relationMetadataObject, components, startIndex + 1);
            }
            var fieldName = components[startIndex].Accessor;
            // Falls back to the field name with the "_velririx" suffix when the plain name has no
            // definition.
            var fieldInfo = metadataObject.GetFieldDef(fieldName) ?? metadataObject.GetFieldDef(fieldName+"_velririx");
            if (fieldInfo != null)
            {
                // A reference field at the end of the path yields the related object's Id, or null
                // if the reference does not resolve, rather than the reference itself.
                if (fieldInfo.DataType == "reference")
                {
                    CruxObject relationAmo = null;
                    Task.Run(async () =>
                    {
                        var reference = amo.GetValue(fieldInfo.Name, "reference") as AmoReference;
                        relationAmo = await serviceInteractions.AmoRuntime.ResolveReference(reference);
                    }).Wait();
                    var fieldMetadata = GetMetadataForGlobalAccessor(metadataObject, components, startIndex);
                    return Result.FromValue(relationAmo?.Id, fieldMetadata);
                }
                var key = AccessorMapping.ContainsKey(fieldName) ? AccessorMapping[fieldName] : fieldName;
                return Result.FromValue(amo.GetValue(key, fieldInfo.DataType), FieldInfoToFieldMetadata(fieldInfo));
            }
            return Result.FromError("Couldn't find field " + fieldName);
        }

        /// <summary>
        /// Uses metadata only, so it works when no object exists; relation hops fetch metadata
        /// through MetaDataApi.Instance. Returns null when the last field is found under neither
        /// its plain nor its suffixed name.
        /// </summary>
        public static FieldMetadata GetMetadataForGlobalAccessor(MetadataObject metadataObject, AccessorComponent[] components, int startIndex)
        {
            if (components.Length - 1 > startIndex)
            {
                var fieldName = components[startIndex].Accessor;

                var referenceFieldInfo = metadataObject.GetRelationFieldDef(fieldName);
                var modelName = components[startIndex].ModelType ?? referenceFieldInfo.ReferenceTo.First();
                return GetMetadataForGlobalAccessor(MetaDataApi.Instance.MetaDataProvider.GetObjectMetadata(modelName), components, startIndex + 1);
            }
            var accessor = components[startIndex].Accessor;
            return FieldInfoToFieldMetadata(metadataObject.GetFieldDef(accessor) ?? metadataObject.GetFieldDef(accessor+"_velririx"));
        }

        /// <summary>
        /// Handles the current component itself and then hands every later hop to
        /// GetMetadataForGlobalAccessor.
        /// </summary>
        public static FieldMetadata GetMetadataForRelationAccessor(this MetadataObject metadataObject, AccessorComponent[] components, int startIndex)
        {
            if (components.Length - 1 > startIndex)
            {
                var fieldName = components[startIndex].Accessor;

                var referenceFieldInfo = metadataObject.GetRelationFieldDef(fieldName);
                var modelName = components[startIndex].ModelType ?? referenceFieldInfo.ReferenceTo.First();
                return GetMetadataForGlobalAccessor(MetaDataApi.Instance.MetaDataProvider.GetObjectMetadata(modelName), components, startIndex + 1);
            }
            var accessor = components[startIndex].Accessor;
            return FieldInfoToFieldMetadata(metadataObject.GetFieldDef(accessor) ?? metadataObject.GetFieldDef(accessor+"_velririx"));
        }

        /// <summary>
        /// Returns null rather than a Result when the field has no value; otherwise converts the
        /// raw value to the property data type derived from the field type before wrapping it.
        /// </summary>
        public static Result GetSetupFieldValue(this FieldInfo fieldInfo)
        {
            var key = fieldInfo.Name;
            var value = fieldInfo.Value;
            if (value == null)
            {
                return null;
            }
            var propertyDataType = ModelConstants.FromFieldTypeToPropertyDataType(fieldInfo.DataType);
            var result = DataTypeConverter.AsType(key, value, propertyDataType);
            return Result.FromValue(result, FieldInfoToFieldMetadata(fieldInfo));
        }

        /// <summary>
        /// Text types treat a blank as an empty string, numeric types as zero and boolean types as
        /// false; all other types, such as date, keep null.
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
                    return BlankBehavior.NULLAsEmptyString;
                case "int":
                case "double":
                case "currency":
                case "percent":
                    return BlankBehavior.NULLAsZero;
                case "boolean":
                case "checkbox":
                    return BlankBehavior.NULLAsFalse;
                default:
                    return BlankBehavior.DefaultNull;
            }
        }

        /// <summary>
        /// Example: a currency field with Precision 18 and Scale 2 gives 16 digits before the
        /// decimal point; together with DigitsAfterDecimal that is 2 after. An int uses Digits
        /// before and 0 after.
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
                    return 9; // specify some default value
            }
        }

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
                    return 9; // specify some default value
            }
        }

        /// <summary>
        /// A null input gives null, so callers can pass a failed GetFieldDef lookup straight in.
        /// </summary>
        public static FieldMetadata FieldInfoToFieldMetadata(FieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                return null;
            }
            return new FieldMetadata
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
        /// Percent has its own type apart from the other numerics, combobox maps to String rather
        /// than Picklist, and any unlisted string maps to Invalid.
        /// </summary>
        private static FormulaFieldType GetFormulaFieldType(string dataType)
        {
            switch (dataType)
            {
                case "int":
                case "double":
                case "currency":
                    return FormulaFieldType.Numeric;
                case "percent":
                    return FormulaFieldType.Percent;
                case "boolean":
                case "checkbox":
                    return FormulaFieldType.Boolean;
                case "date":
                    return FormulaFieldType.Date;
                case "datetime":
                    return FormulaFieldType.DateTime;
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
                case "phonegroup":
                case "emailgroup":
                    return FormulaFieldType.String;
                case "picklist":
                    return FormulaFieldType.Picklist;
                case "multipicklist":
                    return FormulaFieldType.MultiPicklist;
                default:
                    return FormulaFieldType.Invalid;
            }
        }
    }
}
