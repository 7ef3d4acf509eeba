/*
 * Converts object metadata read from JSON into the app's Metadata model. ToAppMetadata maps record
 * types through MapRecordTypes and fields through a JSON round trip that replaces picklistValues.
 * For dependent picklists, MapDependantPicklist and IsValidForIndex decode each base64 validFor
 * bitmap into an array of controlling values; other picklists lose validFor through
 * RemoveValidFors. When a dependency can't be resolved, the source field objects are changed in
 * place, and because record types are mapped first, this also steers how that object's fields are
 * mapped. Setup metadata keeps only name, type and value per field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Metadata.Salesforce
{
    public class SfMetadata : ICrmMetadata
    {
        public string LastUpdated { get; set; }
        [JsonProperty("setup")]
        public Dictionary<string, SfMetadataObject> SetupMetadata { get; set; }
        [JsonProperty("objects")]
        public Dictionary<string, SfMetadataObject> FieldMetadata { get; set; }

        /// <summary>
        /// FieldMetadata must be set, since it is mapped without a null check; a null SetupMetadata
        /// yields an empty dictionary. Fields pass through JObject into FieldInfo, so only JSON
        /// property names shared by both types carry over.
        /// </summary>
        public Metadata ToAppMetadata()
        {
            return new Metadata()
            {
                LastUpdated = LastUpdated,
                FieldMetadata = FieldMetadata.ToDictionary(x => x.Key, y =>
                {
                    var sfMetadataObject = y.Value;
                    // RecordTypes is assigned before Fields in this initializer, so any
                    // DependentPicklist or Createable flags that MapRecordTypes clears are already
                    // seen when Fields is built.
                    return new MetadataObject()
                    {
                        RecordTypes = sfMetadataObject.RecordTypes == null ? null : MapRecordTypes(sfMetadataObject),
                        IsCustom = sfMetadataObject.IsCustom,
                        KeyPrefix = sfMetadataObject.KeyPrefix,
                        ValidationRules = sfMetadataObject.ValidationRules,
                        Fields = sfMetadataObject.Fields?.ToDictionary(x => x.Key, f =>
                        {
                            var sfFieldInfo = f.Value;
                            var field = JObject.FromObject(sfFieldInfo);

                            // Controlling values come from the object-level field named by
                            // ControllerName. MapDependantPicklist is lazy, so JArray.FromObject
                            // enumerates it inside the try, and a missing controller, a null
                            // ControllerName or bad base64 all land in the catch.
                            if (sfFieldInfo.PicklistValues != null && sfFieldInfo.DependentPicklist)
                            {
                                try
                                {
                                    var controllerName = sfFieldInfo.ControllerName;
                                    var controllerFieldInfo = sfMetadataObject.Fields[controllerName];
                                    field["picklistValues"] = JArray.FromObject(MapDependantPicklist(sfFieldInfo.PicklistValues, controllerFieldInfo.DataType, controllerFieldInfo.PicklistValues));
                                }
                                catch (Exception)
                                {
                                    // The catch changes the source SfFieldInfo, so the field stays
                                    // non-dependent on later calls; it becomes creatable only if
                                    // not nillable, and is serialized again so those flags reach
                                    // the result.
                                    sfFieldInfo.DependentPicklist = false;
                                    sfFieldInfo.Createable = !sfFieldInfo.Nillable;
                                    field = JObject.FromObject(sfFieldInfo);
                                    field["picklistValues"] = RemoveValidFors(sfFieldInfo.PicklistValues);
                                }
                            }
                            else if (sfFieldInfo.PicklistValues?.Count > 0 && !sfFieldInfo.DependentPicklist)
                            {
                                // Non-dependent picklists with values lose their raw validFor
                                // strings; a null or empty list keeps the serialized
                                // picklistValues as they are.
                                field["picklistValues"] = RemoveValidFors(sfFieldInfo.PicklistValues);
                            }

                            return field.ToObject<FieldInfo>();
                        }),
                    };
                }),
                SetupMetadata = SetupMetadata?.ToDictionary(x => x.Key, so =>
                {
                    var sfMetadataObject = so.Value;
                    return new MetadataObject()
                    {
                        Fields = sfMetadataObject.Fields?.ToDictionary(x => x.Key, y =>
                        {
                            // Only the dictionary key and the serialized type and value survive;
                            // all other field properties are dropped.
                            var f = JObject.FromObject(y.Value);
                            return new FieldInfo()
                            {
                                Name = y.Key,
                                DataType = f["type"]?.ToString(),
                                Value = f["value"]?.ToObject<object>()
                            };
                        }
                        ),
                    };
                }) ?? new Dictionary<string, MetadataObject>()
            };
        }

        private static Dictionary<string, RecordType> MapRecordTypes(SfMetadataObject objectMetadata)
        {
            var recordTypes = objectMetadata.RecordTypes;
            if (recordTypes == null) return null;
            // Layout is mapped without a null check, so each record type needs one.
            return recordTypes.ToDictionary(x => x.Key, y =>
            {
                var sfRecordType = y.Value;
                return new RecordType()
                {
                    Name = sfRecordType.Name,
                    DeveloperName = sfRecordType.DeveloperName,
                    IsDefault = sfRecordType.IsDefault,
                    RecordTypeId = sfRecordType.RecordTypeId,
                    Available = sfRecordType.Available,
                    LayoutId = sfRecordType.LayoutId,
                    Master = sfRecordType.Master,
                    PicklistsForRecordType = sfRecordType.PicklistsForRecordType?.Select(p =>
                    {
                        var item = JObject.FromObject(p);
                        item["validFor"] = null;
                        return item.ToObject<PicklistItem>();
                    }).ToArray(),
                    Layout = sfRecordType.Layout.ToDictionary(lx => lx.Key, ly =>
                    {
                        var layoutItem = ly.Value;
                        var layout = JObject.FromObject(layoutItem);
                        // Only layout items that have picklist values and match an object field by
                        // key are rewritten; others pass through as serialized.
                        if (layoutItem.PicklistValues != null && objectMetadata.Fields.TryGetValue(ly.Key, out var fieldInfo))
                        {
                            if (fieldInfo.DependentPicklist)
                            {
                                try
                                {
                                    var controllerName = fieldInfo.ControllerName;
                                    var controllerFieldInfo = objectMetadata.Fields[controllerName];
                                    // Unlike the field-level mapping, the controlling values come
                                    // from this record type's own layout entry for the controller,
                                    // so bit positions are read against that list; a controller
                                    // absent from the layout also falls to the catch.
                                    layout["picklistValues"] = JArray.FromObject(MapDependantPicklist(layoutItem.PicklistValues, controllerFieldInfo.DataType, sfRecordType.Layout[controllerName].PicklistValues));
                                }
                                catch (Exception)
                                {
                                    // Clearing DependentPicklist changes the shared field
                                    // metadata, which ToAppMetadata then maps as a plain picklist;
                                    // the layout item becomes read-only.
                                    fieldInfo.DependentPicklist = false;
                                    layout["editable"] = false;
                                    layout["picklistValues"] = RemoveValidFors(layoutItem.PicklistValues);
                                    if (objectMetadata.Fields.TryGetValue(fieldInfo.Name, out var actualFieldMetadataInfo))
                                    {
                                        // A missing or unparsable required value counts as false.
                                        // Example: Nillable true and required absent, so
                                        // Createable becomes false.
                                        bool.TryParse(layout["required"]?.ToString(), out bool clientRequired);
                                        if (actualFieldMetadataInfo.Nillable && !clientRequired)
                                        {
                                            actualFieldMetadataInfo.Createable = false;
                                        }
                                    }
                                }
                            }
                            else if (layoutItem.PicklistValues.Any(x => !string.IsNullOrEmpty(x.ValidFor)))
                            {
                                // A non-dependent picklist keeps its serialized values unless some
                                // item has a validFor string, in which case all items are
                                // stripped.
                                layout["picklistValues"] = RemoveValidFors(layoutItem.PicklistValues);
                            }
                        }

                        return layout.ToObject<LayoutElement>();
                    })
                };
            });
        }

        private static JArray RemoveValidFors(List<SfPicklistItem> picklistItems)
        {
            if (picklistItems == null) return null;
            // validFor is cleared in the JSON and on the result, so the raw base64 string is never
            // read into the app item's ValidFor, which MapDependantPicklist fills with an array of
            // parent values.
            return JArray.FromObject(picklistItems.Select(p =>
            {
                var item = JObject.FromObject(p);
                item["validFor"] = null;
                var picklistItem = item.ToObject<PicklistItem>();
                picklistItem.ValidFor = null;
                return picklistItem;
            }).ToArray());
        }

        private static IEnumerable<Shared.Metadata.PicklistItem> MapDependantPicklist(IEnumerable<SfPicklistItem> picklistItems, string parentDatatype, IEnumerable<SfPicklistItem> parentItems)
        {
            // A controller that isn't a picklist is treated as a two-entry list, "false" at index
            // 0 and "true" at index 1, so bit 0 means valid for false and bit 1 for true.
            if (parentDatatype != "picklist")
            {
                parentItems = new List<SfPicklistItem> { new SfPicklistItem { Value = false.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() }, new SfPicklistItem { Value = true.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() } };
            }

            // The result is lazy: decoding and bit checks run on each enumeration, and base64
            // errors surface only then.
            return picklistItems.Select(picklistItem =>
            {
                var isEmpty = string.IsNullOrEmpty(picklistItem.ValidFor);
                var validIndices = isEmpty ? null : Convert.FromBase64String(picklistItem.ValidFor);

                // An item with no validFor gets an empty ValidFor array, not null, since the Where
                // keeps no parents.
                var validParents = parentItems.Where((_, index) => !isEmpty && IsValidForIndex(index, validIndices)).Select(pp => pp.Value).ToArray();

                return new Shared.Metadata.PicklistItem()
                {
                    Value = picklistItem.Value,
                    IsClosed = picklistItem.IsClosed,
                    Label = picklistItem.Label,
                    IsWon = picklistItem.IsWon,
                    IsDefault = picklistItem.IsDefault,
                    ForecastCategory = picklistItem.ForecastCategory,
                    ValidFor = validParents,
                    DefaultProbability = picklistItem.DefaultProbability,
                    ForecastCategoryName = picklistItem.ForecastCategoryName,
                    IsDefaultClosed = picklistItem.IsDefaultClosed,
                    Active = picklistItem.Active
                };
            });
        }

        /// <summary>
        /// A bit operation to truncate a valid index in a picklist of n to a single element (for searching on (dependent values).
        /// </summary>
        /// <param name="parentIndex"></param>
        /// <param name="validIndices"></param>
        /// <returns></returns>
        private static bool IsValidForIndex(int parentIndex, byte[] validIndices)
        {
            // Indices past the end of the bitmap count as not valid, so a short bitmap simply
            // excludes later parents.
            if ((parentIndex / 8) >= validIndices.Length) return false;
            // Bits are read most significant first: index 10 reads byte 1 with mask 0x80 >> 2 =
            // 0x20, so bytes {0x00, 0x20} make parent 10 valid.
            return (validIndices[parentIndex >> 3] & (0x80 >> (parentIndex % 8))) != 0;
        }
    }
}
