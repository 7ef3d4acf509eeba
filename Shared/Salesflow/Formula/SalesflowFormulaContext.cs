/*
 * Connects the formula engine to salesflow data. Field and accessor lookups read the nearest model
 * object found through the context's PreviousContext chain, together with its metadata and record
 * type. Global accessors add the current user and organization, setup metadata and values held in
 * a VelririxRepository. Resolve is the main entry: it handles function roots, global accessors, a
 * reserved source-type accessor, plain and calculated fields, and then relation fields, whose
 * targets are loaded and walked with FormulaUtil.ResolveRecursively. Instances come only from
 * From, which sets the services, the repository and the field definition that the precision and
 * blank-handling properties read.
 */
using FormulaEngine;
using FormulaEngine.Engine;
using Mode = FormulaEngine.Mode;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using System;
using System.Threading.Tasks;

namespace Shared.Salesflow.Formula
{
    public class SalesflowFormulaContext : IFormulaContext, IAccessorResolver
    {
        /// <summary>
        /// Backing fields for the lazily computed properties below; because they are filled with
        /// ??=, a null result is not cached and is computed again on the next access.
        /// </summary>
        private MetadataObject _metadataObject;
        private RecordType _recordType;
        private IVelririxObject _salesflowActionObject;
        private IVelririxObject _salesflowModelObject;

        private SalesflowFormulaContext(SalesflowContext context)
        {
            SalesflowContext = context;
        }
        public SalesflowContext SalesflowContext { get; }
        public IServiceInteractions ServiceInteractions { get; private set; }
        public VelririxRepository VelririxRepository { get; private set; }
        private IVelririxObject SalesflowModelObject => _salesflowModelObject ??= GetSalesflowObject();
        /// <summary>
        /// Taken from the repository's ActionObject on the first non-null read; once this holds a
        /// value, a later change to the repository's ActionObject is not seen.
        /// </summary>
        public IVelririxObject SalesflowActionObject => _salesflowActionObject ??= VelririxRepository.ActionObject;
        public string ActionObjectModelType => VelririxRepository.ActionObjectModelType;
        private MetadataObject MetadataObject => _metadataObject ??= GetMetadataObject();
        private RecordType RecordType => _recordType ??= GetRecordType();
        public IMetadataProvider MetadataProvider => ServiceInteractions.MetadataProvider;

        /// <summary>
        /// Reads RecordTypeId from the nearest model object and looks it up in that object type's
        /// metadata record types; a missing id or an unknown key gives null.
        /// </summary>
        private RecordType GetRecordType()
        {
            var recordTypeId = SalesflowModelObject?.GetValue("RecordTypeId")?.ToString();

            if (recordTypeId is not null && MetadataObject.RecordTypes.TryGetValue(recordTypeId, out var rt))
            {
                return rt;
            }

            return null;
        }

        /// <summary>
        /// Returns the VelririxObject of the nearest context that carries a model object, starting
        /// with SalesflowContext itself and moving back through PreviousContext.
        /// </summary>
        private IVelririxObject GetSalesflowObject()
        {
            var current = SalesflowContext;
            while (current != null)
            {
                if (current.SalesflowModelObject != null)
                {
                    return current.SalesflowModelObject.VelririxObject;
                }

                current = current.PreviousContext;
            }

            return null;
        }

        /// <summary>
        /// Metadata for the nearest model object's type, or null when there is no model object, no
        /// services or no provider.
        /// </summary>
        private MetadataObject GetMetadataObject()
        {
            var modelType = SalesflowModelObject?.ModelType;
            if (modelType == null)
            {
                return null;
            }

            return ServiceInteractions?.MetadataProvider?.GetObjectMetadata(modelType);
        }

        /// <summary>
        /// Uses the action's declared model type, not the type of the matched model object.
        /// </summary>
        public MetadataObject GetSalesflowActionObjectMetadata()
        {
            var modelType = ActionObjectModelType;

            if (modelType == null)
            {
                return null;
            }

            return ServiceInteractions?.MetadataProvider?.GetObjectMetadata(modelType);
        }

        /// <summary>
        /// Resolves a formula using the provided service interactions, including retrieval of accessors as defined in the salesflow
        /// metadata and also AMO schema where possible. This allows one to access certain system objects within
        /// formula scripts as well as leveraging existing functionality to resolve accessors.
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public Result Resolve(params AccessorComponent[] components)
        {
            // Components must be non-empty; the first one decides which branch below handles the
            // path.
            var first = components[0];


            // A function result becomes the root: when it wraps an IVelririxObject, the whole
            // component path is resolved against it; otherwise the result is null.
            if (first.IsFunction)
            {
                return first.Value.Value is IVelririxObject velririxObject ? FormulaUtil.ResolveRecursively(velririxObject, ServiceInteractions,
                    MetadataProvider.GetObjectMetadata(velririxObject.ModelType), components) : Result.FromValue(null);
            }

            var firstAccessor = first.Accessor;

            // Global accessors do not need a model object, so they are handled before the
            // model-object check below.
            if (first.IsGlobal)
                switch (firstAccessor)
                {
                    case "RecordType":
                        if (RecordType == null)
                        {
                            return Result.FromError("RecordType not available.");
                        }

                        // RecordType needs a second component naming Id, Name or DeveloperName;
                        // any other name gives null typed as single-line text.
                        var recordTypeAccessor = components[1].Accessor;
                        var metadata = new FieldMetadata { Type = FormulaFieldType.SINGLELINETEXT };

                        switch (recordTypeAccessor)
                        {
                            case "Id":
                                // Returns only the first 15 characters of the record type id.
                                return Result.FromValue(RecordType.RecordTypeId.Substring(0, 15), metadata);
                            case "Name":
                                return Result.FromValue(RecordType.Name, metadata);
                            case "DeveloperName":
                                return Result.FromValue(RecordType.DeveloperName, metadata);
                            default:
                                return Result.FromValue(null, metadata);
                        }
                    case "Setup":
                        // Setup paths have the form Setup.Object.Field: the second component names
                        // the setup object whose metadata is loaded, and the third names the field
                        // whose definition supplies the value.
                        var accessor = components[1].Accessor;
                        var setup = MetadataProvider.GetObjectMetadata(accessor);
                        if (setup == null)
                        {
                            return Result.FromError(accessor + " setup object is not available.");
                        }

                        var fieldName = components[2].Accessor;
                        var fieldInfo = setup.GetFieldDef(fieldName);
                        return fieldInfo is not null ? FormulaUtil.GetSetupFieldValue(fieldInfo) : Result.FromError($"Couldn't find field {fieldName}");
                    case "User":
                        // User, Profile, UserRole and Organization all come from the current
                        // runtime and share ResolveSystemObject for any further path.
                        var user = ServiceInteractions.AmoRuntime.CurrentUser;
                        return ResolveSystemObject(user, components);
                    case "Profile":
                        var profile = ServiceInteractions.AmoRuntime.CurrentUser.Profile;
                        return ResolveSystemObject(profile, components);
                    case "UserRole":
                        var userRole = ServiceInteractions.AmoRuntime.CurrentUser.UserRole;
                        return ResolveSystemObject(userRole, components);
                    case "Organization":
                        var organization = ServiceInteractions.AmoRuntime.CurrentOrganization;
                        return ResolveSystemObject(organization, components);
                    case "Velririx":
                        // Velririx paths read a named repository value. With at least three
                        // components and a repository object that passes the optional model type
                        // filter, the rest of the path from index 2 is resolved against that
                        // object; otherwise the raw value is returned, even when more components
                        // were given.
                        var key = components[1].Accessor;
                        var filter = components[1].ModelType;
                        var obj = VelririxRepository.GetValue(key);
                        if (components.Length > 2)
                        {
                            if (obj is IVelririxObject repositoryObject)
                            {
                                if (filter == null || repositoryObject.ModelType == filter)
                                {
                                    return FormulaUtil.ResolveRecursively(repositoryObject, ServiceInteractions, MetadataProvider.GetObjectMetadata(repositoryObject.ModelType),
                                        components, 2);
                                }
                            }
                        }
                        return Result.FromValue(obj);

                    default:
                        return Result.FromValue(null);
                }

            // Every remaining accessor reads from the nearest model object, so one is required.
            if (SalesflowModelObject == null)
            {
                return Result.FromError($"Velririx object is not available. Can't resolve {first.Accessor}.");
            }

            // VelririxSyncToSourceType is a reserved accessor answered from the object's source
            // rather than from a field.
            if (firstAccessor == "VelririxSyncToSourceType")
            {
                var modelObject = SalesflowModelObject;

                switch (modelObject)
                {
                    case CruxObject cruxObject:
                        {
                            // A CruxObject's source id is mapped to a source type, and that type
                            // to its source, whose SourceType is returned.
                            var source = cruxObject.Source;
                            var sourceType = ServiceInteractions.SourcesProvider.GetSourceTypeById(source);
                            return Result.FromValue(ServiceInteractions.SourcesProvider.GetSourceByType(sourceType).SourceType);
                        }
                    case VelririxActivityItem activityItem:
                        return Result.FromValue(activityItem.GetSourceType());
                    case not null:
                        // Any other object falls back to its stored source_type value.
                        return Result.FromValue(modelObject.GetValue("source_type"));
                    default:
                        return Result.FromError("Couldn't resolve " + firstAccessor);
                }
            }

            // A plain field in the model object's metadata takes precedence over a relation field
            // with the same accessor.
            var fieldInfo2 = MetadataObject?.GetFieldDef(first.Accessor);
            if (fieldInfo2 != null)
            {
                var metadata = FormulaUtil.FieldInfoToFieldMetadata(fieldInfo2);

                // A calculated field is evaluated by running its own formula with a
                // FormulaFieldContext built over this context; an invalid or null outcome becomes
                // a null value that still carries the field's metadata.
                if (fieldInfo2.Calculated)
                {
                    var ops = new FormulaFieldContext(fieldInfo2, this);
                    var calculateFormula = VelririxFormula.From(fieldInfo2.CalculatedFormula);
                    var evaluate = calculateFormula.Evaluate(ops);
                    return Result.FromValue(evaluate.IsValidAndNotNull() ? evaluate.Value : null, metadata);
                }

                // Passing the field's DataType makes the stored value be read as that type.
                var fieldValue = SalesflowModelObject.GetValue(first.Accessor, fieldInfo2.DataType);
                return Result.FromValue(fieldValue, metadata);
            }

            //at this point the accessor might be reference
            var relationAccessor = first.Accessor;
            // Relation fields are checked only after the plain-field lookup fails; an unknown
            // relation or an empty value gives null with metadata derived from the relation path.
            fieldInfo2 = MetadataObject?.GetRelationFieldDef(relationAccessor);
            if (fieldInfo2 == null)
            {
                return Result.FromValue(null, FormulaUtil.GetMetadataForRelationAccessor(ServiceInteractions, MetadataObject, components, 0));
            }

            var value = SalesflowModelObject.GetValue(fieldInfo2.Name);
            if (value == null)
            {
                return Result.FromValue(null, FormulaUtil.GetMetadataForRelationAccessor(ServiceInteractions, MetadataObject, components, 0));
            }

            switch (value)
            {
                case ReferenceObject link:
                    {
                        //use the id, and not the title data !
                        var toUnCachedReference = link.ToJson().ToObject<AmoReference>();

                        // The uncached lookup runs through Task.Run, and Wait blocks this
                        // synchronous method until the asynchronous resolve has finished.
                        CruxObject referencedObject = null;
                        Task.Run(async () =>
                        {
                            referencedObject = await ServiceInteractions.AmoRuntime.ResolveUnCached(toUnCachedReference).ConfigureAwait(false);
                        }).Wait();
                        return ResolveReference(components, first, referencedObject, fieldInfo2);
                    }
                // An AmoReference is resolved directly, without the JSON conversion.
                case AmoReference reference:
                    {
                        CruxObject referencedObject = null;
                        Task.Run(async () =>
                        {
                            referencedObject = await ServiceInteractions.AmoRuntime.ResolveUnCached(reference).ConfigureAwait(false);
                        }).Wait();
                        return ResolveReference(components, first, referencedObject, fieldInfo2);
                    }
                // An object already held in the field is used as is, without a lookup.
                case IVelririxObject referencedVelririxObject:
                    return ResolveReference(components, first, referencedVelririxObject, fieldInfo2);
                default:
                    return Result.FromValue(null);
            }
        }
        /// <summary>
        /// Turns the resolved target into a Result. A null target gives null with relation-path
        /// metadata. A ModelType on the first component that differs from the target's type gives
        /// null with the field's metadata. A single component returns the target object itself.
        /// Longer paths continue through ResolveRecursively using the target type's metadata.
        /// </summary>
        private Result ResolveReference(AccessorComponent[] components, AccessorComponent first,
            IVelririxObject velririxObject, FieldInfo fieldInfo)
        {
            if (velririxObject == null)
            {
                return Result.FromValue(null, FormulaUtil.GetMetadataForRelationAccessor(ServiceInteractions, MetadataObject, components, 0));
            }

            var modelType = first.ModelType;
            if (modelType is not null && modelType != velririxObject.ModelType)
            {
                return Result.FromValue(null, FormulaUtil.FieldInfoToFieldMetadata(fieldInfo));
            }
            var metadata = MetadataProvider.GetObjectMetadata(velririxObject.ModelType);
            return components.Length != 1 ? FormulaUtil.ResolveRecursively(velririxObject, ServiceInteractions, metadata, components) : Result.FromValue(velririxObject, FormulaUtil.FieldInfoToFieldMetadata(fieldInfo));
        }
        /// <summary>
        /// Resolves a runtime object, such as the current user, through the metadata named by its
        /// app metadata type; missing metadata is an error, and a one-component path returns the
        /// object itself.
        /// </summary>
        private Result ResolveSystemObject(CruxObject systemObject, AccessorComponent[] components)
        {
            if (systemObject == null)
            {
                return Result.FromError("Couldn't resolve " + components);
            }

            var metadataType = systemObject.GetAppMetadataType();
            var objectMetadata = MetadataProvider.GetObjectMetadata(metadataType);
            if (objectMetadata == null)
            {
                return Result.FromError("Couldn't retrieve metadata");
            }
            return components.Length != 1 ? FormulaUtil.ResolveRecursively(systemObject, ServiceInteractions, objectMetadata, components) : Result.FromValue(systemObject);
        }

        /// <summary>
        /// The only way to create this context. Building the new VelririxRepository from the action
        /// and context evaluates the action's variables at once, and fieldInfo is kept for the
        /// precision and blank-handling properties.
        /// </summary>
        public static SalesflowFormulaContext From(SalesflowContext context, IServiceInteractions serviceInteractions, SalesflowAction action = null, FieldInfo fieldInfo = null)
        {
            return new SalesflowFormulaContext(context)
            {
                ServiceInteractions = serviceInteractions,
                VelririxRepository = new VelririxRepository(action, context),
                FieldInfo = fieldInfo
            };
        }

        private FieldInfo FieldInfo { get; set; }
        public bool IsCalculated => FieldInfo?.Calculated == true;
        /// <summary>
        /// Without a field definition, both digit counts default to 18.
        /// </summary>
        public int NumberOfDigitsBeforeDecimal => FieldInfo == null ? 18 : FormulaUtil.DigitsBeforeDecimal(FieldInfo);
        public int NumberOfDigitsAfterDecimal => FieldInfo == null ? 18 : FormulaUtil.DigitsAfterDecimal(FieldInfo);
        public Mode Mode => Mode.SIMPLE;
        public FormulaFieldType FieldType => FormulaFieldType.FORMULA;
        public BlankBehavior BlankBehavior => FieldInfo == null ? BlankBehavior.BLANK : FormulaUtil.BlankBehaviorForDataType(FieldInfo);

        public Mode GetMode()
        {
            return Mode.SIMPLE;
        }

        /// <summary>
        /// Previous values are never available here: a true isPreviousValue always returns an
        /// error, and GetPreviousValue relies on that. Unlike Resolve, this does not evaluate
        /// calculated fields; it returns the stored value with the field's metadata.
        /// </summary>
        public Result GetFieldValue(string fieldName, bool isPreviousValue)
        {
            if (isPreviousValue)
            {
                return Result.FromError($"Can't resolve previous value when mode is {GetMode()}");
            }
            if (SalesflowModelObject == null)
            {
                return Result.FromError($"Velririx object is not available. Can't resolve {fieldName}.");
            }
            var fieldInfo1 = MetadataObject?.GetFieldDef(fieldName);

            if (fieldInfo1 == null)
            {
                return Result.FromError("Couldn't find field " + fieldName);
            }

            var metadata = FormulaUtil.FieldInfoToFieldMetadata(fieldInfo1);
            return Result.FromValue(SalesflowModelObject.GetValue(fieldName), metadata);
        }

        /// <summary>
        /// Always reports no change, because only current values are tracked.
        /// </summary>
        public bool IsValueChanged(string fieldName)
        {
            return false;
        }

        public Result GetPreviousValue(string fieldName)
        {
            return GetFieldValue(fieldName, true);
        }
    }
}
