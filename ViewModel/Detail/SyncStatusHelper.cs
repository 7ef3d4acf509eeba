/*
 * Finds related objects whose sync status is error and turns sync failures into readable messages.
 * References from an object's reference fields, plus an opportunity's contact roles, or from an
 * activity item's related objects, seed a breadth-first walk. The walk resolves each reference
 * through AmoRuntime and then follows that object's own references. A growing set of seen
 * identifiers keeps each object from being queued twice. The message helpers format object names
 * and rewrite known CRM error codes using field labels from metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Shared;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Repos;

namespace ViewModel.Detail
{
    public static class SyncStatusHelper
    {
        public static async Task<(Dictionary<string, CruxObject> SyncErrorObjects, HashSet<string> CheckedIds)> FindChildrenWithSyncError(CruxObject amo, IServiceInteractions serviceInterface)
        {
            // The starting ignore set is empty, so every qualifying reference of the root object
            // is collected.
            var amoRefs = await GetAmoReferences(serviceInterface, amo, new HashSet<string>().ToImmutableHashSet());
            var allReferences = amoRefs.Keys.ToHashSet();
            // The root's id is added so that references back to it are not followed, then removed
            // before returning; e.g. A referring to B and C, with B referring to A and D, gives
            // CheckedIds {B, C, D}.
            allReferences.Add(amo.Id);
            var syncErrorObjects = await FindObjectWithSyncError(serviceInterface, allReferences, amoRefs);
            // we don't want to include source object in check list
            allReferences.Remove(amo.Id);
            return (syncErrorObjects, allReferences);
        }

        public static async Task<(Dictionary<string, CruxObject> SyncErrorObjects, HashSet<string> CheckedIds)> FindChildrenWithSyncError(VelririxCustomFieldsActivityItem activityItem, IServiceInteractions serviceInterface)
        {
            // No root id is added here, so only identifiers reached through the item's references
            // and the walk end up in CheckedIds.
            var amoRefs = await GetAmoReferences(activityItem);
            var allReferences = amoRefs.Keys.ToHashSet();
            var syncErrorObjects = await FindObjectWithSyncError(serviceInterface, allReferences, amoRefs);
            return (syncErrorObjects, allReferences);
        }

        private static async Task<Dictionary<string, CruxObject>> FindObjectWithSyncError(IServiceInteractions serviceInterface, HashSet<string> allReferences, Dictionary<string, AmoReference> amoRefs)
        {
            // allReferences is updated in place, and at the end it holds every identifier queued
            // during the walk, which the callers return as CheckedIds.
            var refQueue = new Queue<AmoReference>(amoRefs.Values);
            var syncErrorItems = new Dictionary<string, CruxObject>();
            while (refQueue.Count > 0)
            {
                AmoReference reference = refQueue.Dequeue();
                CruxObject amo = await serviceInterface.AmoRuntime.ResolveReference(reference);
                if ("Error".Equals(amo.SyncStatus, StringComparison.InvariantCultureIgnoreCase))
                {
                    syncErrorItems.Add(amo.Id, amo);
                }

                // The seen set is snapshotted for each object, so references already queued are
                // skipped and each identifier is enqueued at most once.
                var refs = await GetAmoReferences(serviceInterface, amo, allReferences.ToImmutableHashSet());
                foreach(var item in refs)
                {
                    refQueue.Enqueue(item.Value);
                    allReferences.Add(item.Key);
                }
            }

            return syncErrorItems;
        }

        private static async Task<Dictionary<string, AmoReference>> GetAmoReferences(IServiceInteractions serviceInterface, CruxObject amo, ImmutableHashSet<string> ignoreRefs)
        {
            var objMetadata = serviceInterface.MetadataProvider.GetObjectMetadata(amo.GetAppMetadataType());
            var fields = objMetadata.Fields;
            var divisionIndex = int.MaxValue; // max will make sure to use field.UsedBy[max] which is wont be "1", if the object is global then UsedBy is null or empty
            if (!string.IsNullOrEmpty(amo.Division))
            {
                serviceInterface.MetadataProvider.DivisionMap.TryGetValue(amo.Division, out divisionIndex);
            }

            // UsedBy holds one character per division index, and a field counts for the object's
            // division when that position is '1'; e.g. UsedBy "010" keeps the field for index 1
            // and drops it for index 0. Objects without a division and fields without UsedBy keep
            // every field. Of those, only reference-typed fields whose name ends in _velririx are
            // read.
            var fieldKeys = fields.Where(f => string.IsNullOrEmpty(amo.Division) ||
                                              string.IsNullOrEmpty(f.Value.UsedBy) ||  // for global object (empty UsedBy) always use those fields
                                              (f.Value.UsedBy.Length > divisionIndex && f.Value.UsedBy[divisionIndex] == '1'))
                .Where(f=>f.Value.Name.EndsWith("_velririx") && f.Value.DataType.Equals("reference", StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Key)
                .ToArray();

            var references = new Dictionary<string, AmoReference>();
            foreach (var fieldKey in fieldKeys)
            {
                // Null values are skipped, as are identifiers in ignoreRefs and identifiers
                // already collected from another field.
                var value = (AmoReference) amo.GetValue(fieldKey, "reference");
                if (value != null && !ignoreRefs.Contains(value.Identifier) && !references.ContainsKey(value.Identifier))
                {
                    references.Add(value.Identifier, value);
                }
            }

            // if the given amo is a opportunity then check if there are any contact in opportunity roles
            if (amo is CxOpportunity opp)
            {
                // Contacts named in opportunity roles are loaded from the contact repository and
                // added as references; roles whose contact is not found are skipped.
                foreach (var role in opp.ContactRoles)
                {
                    if (!ignoreRefs.Contains(role.ContactId) && !references.ContainsKey(role.ContactId))
                    {
                        var contact = await serviceInterface.AmoRuntime.ContactRepo.Get(role.ContactId);
                        if (contact != null)
                        {
                            references.Add(contact.Id, contact.ToAmoReference());
                        }
                    }
                }
            }

            return references;
        }

        private static async Task<Dictionary<string, AmoReference>> GetAmoReferences(VelririxCustomFieldsActivityItem activityItem)
        {
            // Activity items supply their references directly, and a duplicate identifier is kept
            // once, with the first occurrence winning.
            var refs = activityItem.GetAllRelatedReferenceObjects();

            var references = new Dictionary<string, AmoReference>();
            foreach (var r in refs)
            {
                if (!references.ContainsKey(r.GetIdentifier()))
                {
                    references.Add(r.GetIdentifier(), new AmoReference
                    {
                        Identifier = r.GetIdentifier(),
                        Type = r.GetVelririxType()
                    });
                }
            }
            
            return references;
        }

        public static string GenerateSyncErrorMessage(IEnumerable<CruxObject> syncErrorObjects)
        {
            // Falls back to a built-in format when the resource is missing; entries are joined
            // with commas, e.g. "error on X, error on Y".
            string errorMsg = Application.Current.Resources["StrErrorOn"]?.ToString() ?? "error on {0}";
            return string.Join(", ", syncErrorObjects.Select(x => string.Format(errorMsg, x.Display)));
        }

        public static string GenerateSyncErrorMessage(CruxObject syncErrorObject)
        {
            string errorMsg = Application.Current.Resources["StrErrorOn"]?.ToString() ?? "error on {0}";
            return string.Format(errorMsg, syncErrorObject.Display);
        }

        /// <summary>
        /// Without both field names and metadata fields, the message comes back unchanged.
        /// Otherwise, codes missing from the table keep their own text with four HTML entities
        /// decoded. Known codes instead swap in a template that is filled with field labels.
        /// </summary>
        public static string ReBuildSyncErrorMessage(string errorCode, string errorMsg, string[] errorFields, MetadataObject metadata, string company)
        {
            string DecodeCrmSpecialCharacters(string syncErrorMessage)
            {
                return syncErrorMessage.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">");
            }

            if (errorFields != null && metadata?.Fields != null)
            {
                ImmutableDictionary<string, string> customMsgErrCodes = new Dictionary<string, string>()
                {
                    { "STRING_TOO_LONG", "The value for {0} is too long" },
                    { "REQUIRED_FIELD_MISSING", "A value is required for {0}" },
                    { "MULTI_STRING_TOO_LONG", "The values for {0} are too long" },
                    { "MULTI_REQUIRED_FIELD_MISSING", "Values are required for {0}" },
                    { "ENTITY_IS_DELETED", "An entity on " + company + " is deleted" },
                    { "INSUFFICIENT_ACCESS_OR_READONLY", "Insufficient access rights for object" },
                    { "INSUFFICIENT_ACCESS_ON_CROSS_REFERENCE_ENTITY", "Insufficient access rights for cross reference" },
                    { "INVALID_CROSS_REFERENCE_KEY", "Invalid cross reference" },
                    { "REQUEST_LIMIT_EXCEEDED", company + " API limit exceeded. Please try again later" },
                }.ToImmutableDictionary();

                if (errorCode == null || !customMsgErrCodes.ContainsKey(errorCode))
                {
                    errorMsg = DecodeCrmSpecialCharacters(errorMsg);

                    // A custom validation failure on exactly one field is prefixed with that
                    // field's label, or with its raw name when the metadata has no entry for it.
                    if (errorFields.Length == 1 && "FIELD_CUSTOM_VALIDATION_EXCEPTION".Equals(errorCode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        errorMsg = (metadata.Fields.TryGetValue(errorFields[0], out var fieldInfo) ? fieldInfo.Label : errorFields[0]) + ": " + errorMsg;
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(errorCode))
                    {
                        // More than one field selects the MULTI_ entry; if that entry is not in
                        // the table, the incoming message is kept, e.g. ENTITY_IS_DELETED reported
                        // for two fields.
                        var errCodeKey = errorFields.Length > 1 ? "MULTI_" + errorCode : errorCode;
                        errorMsg = customMsgErrCodes.ContainsKey(errCodeKey) ? customMsgErrCodes[errCodeKey] : errorMsg;
                    }

                    // Field names map to metadata labels where available; three or more labels
                    // read "A, B & C", two read "A & B", one is used as is, and templates without
                    // {0} ignore them.
                    var fieldLabels = errorFields.Select(x => metadata.Fields.TryGetValue(x, out var fieldInfo) ? fieldInfo.Label : x).ToArray();
                    if (fieldLabels.Length > 2)
                    {
                        var sbFieldLabels = new StringBuilder();
                        var fieldLabelsLength = fieldLabels.Length;
                        for (int i = 0; i < fieldLabelsLength - 2; i++)
                        {
                            sbFieldLabels.Append(fieldLabels[i] + ", ");
                        }

                        sbFieldLabels.Append(fieldLabels[fieldLabelsLength - 2] + " & " + fieldLabels[fieldLabelsLength - 1]);
                        errorMsg = string.Format(errorMsg, sbFieldLabels);
                    }
                    else
                    {
                        errorMsg = string.Format(errorMsg, string.Join(" & ", fieldLabels));
                    }
                }

                return errorMsg;
            }

            return errorMsg;
        }
    }
}
