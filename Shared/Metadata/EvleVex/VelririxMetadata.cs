/*
 * Converts deserialized object metadata into the application's Metadata model. ToAppMetadata maps
 * each object to a MetadataObject: every field becomes a FieldInfo, and a single default Master
 * record type carries one layout. That layout comes from the object's first non-compact layout or,
 * if there is none, from all fields in declaration order. One division map is shared across every
 * object and field and gives each division name a bit position the first time it is seen. Each
 * field's UsedBy string marks its divisions by those positions, and the same map is returned as
 * DivisionMap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Metadata.EvleVex
{
    public class VelririxMetadata : ICrmMetadata
    {
        public string LastUpdated { get; set; }

        /// <summary>
        /// Keys become the keys of FieldMetadata unchanged.
        /// </summary>
        public Dictionary<string, VelririxMetadataObject> Objects { get; set; }

        public Metadata ToAppMetadata()
        {
            // Lives for one call and is shared by all objects, so division indexes depend on the
            // order in which objects and fields are visited.
            var divisionMap = new Dictionary<string, int>();
            return new Metadata
            {
                LastUpdated = LastUpdated,
                FieldMetadata = Objects.ToDictionary(x => x.Key, y =>
                {
                    var objectMetadata = y.Value;
                    // The match is case-insensitive; layout stays null when Layouts is null or
                    // every name contains "compact".
                    var layout = objectMetadata.Layouts?.FirstOrDefault(x => !x.Name.ToLowerInvariant().Contains("compact"));
                    // Keyed by FieldName, so two fields with the same name make ToDictionary
                    // throw.
                    var fields = objectMetadata.Fields.ToDictionary(x => x.FieldName, fy =>
                    {
                        // Stays null when the field lists no divisions.
                        string hexString = null;
                        if(fy.UsedBy != null)
                        {
                            // Sized to all divisions known so far, so bits for divisions this
                            // field does not use read as 0.
                            var divisionMask = new BitArray(divisionMap.Count);
                            foreach (var division in fy.UsedBy)
                            {
                                int index;
                                if (!divisionMap.TryGetValue(division, out index))
                                {
                                    // A new division takes the next index, which is the map's size
                                    // before insertion; the mask then grows by one so that index
                                    // fits.
                                    index = divisionMap.Count;
                                    divisionMap[division] = index;
                                    divisionMask.Length = divisionMap.Count;
                                }

                                divisionMask[index] = true;
                            }
                            // Turns the mask into one '0' or '1' character per division, in index
                            // order. Example: field A uses x and y and gives "11"; a later field B
                            // uses y and z, which adds z as index 2, and gives "011"; fields seen
                            // before z keep their shorter strings.
                            var result = new bool[divisionMask.Length];
                            divisionMask.CopyTo(result, 0);
                            hexString = String.Join(string.Empty, result.Select(x => x ? 1 : 0));
                        }

                        // Required inverts to Nillable, missing numeric values become 0, and a
                        // non-empty controller marks a dependent picklist.
                        return new FieldInfo
                        {
                            Name = fy.FieldName,
                            Label = fy.Label,
                            DataType = fy.Type,
                            DefaultValue = fy.DefaultValue,
                            DefaultValueFormula = fy.DefaultValueFormula,
                            Createable = fy.Createable,
                            Updateable = fy.Editable,
                            Unique = fy.Unique,
                            ReferenceTo = fy.ReferenceTo?.ToList(),
                            Nillable = !fy.Required,
                            Length = fy.MaxLength ?? default(int),
                            Scale = fy.Scale ?? default(int),
                            Precision = fy.Precision ?? default(int),
                            Digits = fy.Precision ?? default(int),
                            UsedBy = hexString,
                            ControllerName = fy.FieldAttrs?.Controller,
                            DependentPicklist = !String.IsNullOrEmpty(fy.FieldAttrs?.Controller),
                            PicklistValues = fy.PicklistItemValues?.Select(x => new PicklistItem
                            {
                                Value = x.Value,
                                Label = x.Label,
                                IsDefault = x.IsDefault,
                                Active = x.Active,
                                ValidFor = x.ControllingValues,
                                IsClosed = x.AuxiliaryValues?.IsClosed ?? default(bool),
                                IsWon = x.AuxiliaryValues?.IsWon ?? default(bool),
                                DefaultProbability = x.AuxiliaryValues?.Probability ?? default(double),
                                ForecastCategory = x.AuxiliaryValues?.ForecastCategory,
                                ForecastCategoryName = x.AuxiliaryValues?.ForecastCategoryName,
                                IsDefaultClosed = x.AuxiliaryValues?.IsDefaultClosed ?? default(bool)
                            }).ToList()
                        };
                    });

                    // New GUIDs are made on every call; the layout id is replaced by the layout's
                    // name when a layout exists.
                    var recordTypeId = Guid.NewGuid().ToString();
                    var layoutId = Guid.NewGuid().ToString();

                    Dictionary<string, int> tabOrder;
                    Dictionary<string, LayoutElement> layoutElements;

                    if (layout == null)
                    {
                        // Without a layout, every field gets an element in section 1 whose tab
                        // order is its position in Fields.
                        tabOrder = objectMetadata.Fields.Select((x, index) => (x.FieldName, index)).ToDictionary(x => x.FieldName, v => v.index);
                        layoutElements = objectMetadata.Fields.ToDictionary(x => x.FieldName, fy => {
                            return new LayoutElement
                            {
                                Label = fy.Label,
                                Required = fy.Required,
                                SectionOrder = 1,
                                DefaultValue = fy.DefaultValue,
                                Editable = fy.Editable,
                                TabOrder = tabOrder[fy.FieldName],
                                PicklistValues = fields[fy.FieldName].PicklistValues
                            };
                        });
                    }
                    else
                    {
                        layoutId = layout.Name;
                        layoutElements = new Dictionary<string, LayoutElement>();
                        // Counts across all sections, so tab order runs on from one section to the
                        // next: two fields in section 1 and one in section 2 get 0, 1 and 2.
                        var tabIndex = 0;
                        foreach(var section in layout.Sections.OrderBy(x => x.SectionOrder))
                        {
                            foreach(var layoutField in section.LayoutFields.OrderBy(x => x.RowOrder))
                            {
                                FieldInfo fieldInfo;
                                // Layout entries that name no known field are skipped and use no
                                // tab index; fields absent from the layout get no element.
                                if (fields.TryGetValue(layoutField.Name, out fieldInfo))
                                {
                                    // A null override falls back to the field's own flag;
                                    // Creatable stays null unless it is overridden.
                                    var required = layoutField.Overrides?.Required ?? !fieldInfo.Nillable;
                                    var editable = layoutField.Overrides?.Editable ?? fieldInfo.Updateable;
                                    var creatable = layoutField.Overrides?.Creatable;
                                    layoutElements[layoutField.Name] = new LayoutElement
                                    {
                                        Label = fieldInfo.Label,
                                        Required = required,
                                        SectionOrder = section.SectionOrder,
                                        SectionHeading = section.Label,
                                        DefaultValue = fieldInfo.DefaultValue,
                                        Editable = editable,
                                        Creatable = creatable,
                                        TabOrder = tabIndex,
                                        PicklistValues = fieldInfo.PicklistValues
                                    };
                                    tabIndex++;
                                }
                            }
                        }
                    }

                    // IsCustom is always false, and the one Master record type is keyed by its own
                    // id.
                    return new MetadataObject
                    {
                        IsCustom = false,
                        KeyPrefix = objectMetadata.Prefix,
                        Fields = fields,
                        ValidationRules = objectMetadata.ValidationRules,
                        RecordTypes = new Dictionary<string, RecordType>
                    {
                        { recordTypeId, new RecordType
                        {
                            Name = "Master",
                            IsDefault = true,
                            RecordTypeId = recordTypeId,
                            Available = true,
                            Master = true,
                            LayoutId = layoutId,
                            Layout = layoutElements
                        } }
                    }
                    };
                }),
                DivisionMap = divisionMap
            };
        }
    }
}
