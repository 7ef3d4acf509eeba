/*
 * Defines the JSON-mapped field metadata. FieldInfoBase<T> holds the attributes of one field, and
 * FieldInfo fixes its picklist entries to PicklistItem and adds constructors. ReferenceFilterNode,
 * ValidationRule and FilteredLookupInfo model the nested parts. Deserialization fills these types
 * through their JsonProperty names, and the copy methods give a caller an independent snapshot.
 * FieldInfo's copy constructor calls ReferenceFilterNode.DeepCopy and PicklistItem.DeepCopy, so
 * lists, dictionaries and filter trees are rebuilt rather than shared, while plain object values
 * such as DefaultValue and Value keep the same reference.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Metadata
{
    /// <summary>
    /// One node of a tree stored per key in ReferenceFilterCondition; Children nests further nodes
    /// and is null for a node without any.
    /// </summary>
    public class ReferenceFilterNode {
        [JsonProperty("errorMessage")]
        public string ErrorMessage;

        [JsonProperty("leftValueFormula")]
        public string Left;

        /// <summary>
        /// Typed as object, so it accepts any JSON value; DeepCopy does not clone it, so the copy
        /// and the source share this reference.
        /// </summary>
        [JsonProperty("rightValueFormula")]
        public object Right;

        [JsonProperty("operator")]
        public string Operator;

        [JsonProperty("children")]
        public ReferenceFilterNode[] Children;

        /// <summary>
        /// MemberwiseClone copies every field, which is enough for the strings and leaves Right
        /// shared; only Children then needs rebuilding. It is rebuilt recursively, so a three-level
        /// tree yields three levels of new nodes, and a null Children stays null.
        /// </summary>
        public ReferenceFilterNode DeepCopy() {
            var node = this.MemberwiseClone() as ReferenceFilterNode;

            node.Children = this.Children?.Select(x => x.DeepCopy()).ToArray();

            return node;
        }
    }

    public class ValidationRule {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("errorDisplayField")]
        public string ErrorDisplayField { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("errorConditionFormula")]
        public string ErrorConditionFormula { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Builds a new instance from the five string properties; since strings are immutable, this
        /// gives a fully independent copy.
        /// </summary>
        public ValidationRule DeepCopy() {
            return new ValidationRule() {
                Id = this.Id,
                ErrorMessage = this.ErrorMessage,
                Name = this.Name,
                ErrorConditionFormula = this.ErrorConditionFormula,
                ErrorDisplayField = this.ErrorDisplayField,
            };
        }
    }

    public class FieldInfo : FieldInfoBase<PicklistItem>
    {
        /// <summary>
        /// Leaves every property at its default; Json.NET uses a public parameterless constructor
        /// like this one when deserializing.
        /// </summary>
        public FieldInfo() { }

        /// <summary>
        /// Creates a field from a name, label and type. Only the exact, case-sensitive type string
        /// "textarea" sets Length, to MaxTextareaLength (32000), so "TextArea" or "string" leave
        /// Length at 0.
        /// </summary>
        public FieldInfo(string name, string label, string dataType) {
            Name = name;
            Label = label;
            DataType = dataType;
            if ("textarea".Equals(dataType))
            {
                Length = MaxTextareaLength;
            }
        }

        /// <summary>
        /// Copy constructor used for deep copies, for example by MetadataObject.GetDeepCopy; a null
        /// source yields a field with every property at its default instead of throwing.
        /// </summary>
        public FieldInfo(FieldInfo src)
        {
            if(src == null)
            {
                return;
            }

            // Value-type and string properties are copied directly; the object-typed DefaultValue
            // and InlineHelpText, and FilteredLookupInfo, are assigned by reference, so they stay
            // shared with the source.
            AutoNumber = src.AutoNumber;
            ByteLength = src.ByteLength;
            Calculated = src.Calculated;
            CalculatedFormula = src.CalculatedFormula;
            CascadeDelete = src.CascadeDelete;
            CaseSensitive = src.CaseSensitive;
            CompoundFieldName = src.CompoundFieldName;
            ControllerName = src.ControllerName;
            Createable = src.Createable;
            Custom = src.Custom;
            DefaultedOnCreate = src.DefaultedOnCreate;
            DefaultValue = src.DefaultValue;
            DefaultValueFormula = src.DefaultValueFormula;
            DependentPicklist = src.DependentPicklist;
            DeprecatedAndHidden = src.DeprecatedAndHidden;
            Digits = src.Digits;
            Encrypted = src.Encrypted;
            ExternalId = src.ExternalId;
            ExtraTypeInfo = src.ExtraTypeInfo;
            Filterable = src.Filterable;
            FilteredLookupInfo = src.FilteredLookupInfo;
            Groupable = src.Groupable;
            HtmlFormatted = src.HtmlFormatted;
            IdLookup = src.IdLookup;
            InlineHelpText = src.InlineHelpText;
            Label = src.Label;
            Length = src.Length;
            Name = src.Name;
            NameField = src.NameField;
            NamePointing = src.NamePointing;
            Nillable = src.Nillable;
            Permissionable = src.Permissionable;
            Precision = src.Precision;
            PolymorphicForeignKey = src.PolymorphicForeignKey;
            ReferenceTargetField = src.ReferenceTargetField;
            RelationshipName = src.RelationshipName;
            RestrictedDelete = src.RestrictedDelete;
            RestrictedPicklist = src.RestrictedPicklist;
            Scale = src.Scale;
            SearchPrefilterable = src.SearchPrefilterable;
            SoapType = src.SoapType;
            Sortable = src.Sortable;
            DataType = src.DataType;
            Unique = src.Unique;
            UsedBy = src.UsedBy;
            Updateable = src.Updateable;
            WriteRequiresMasterRead = src.WriteRequiresMasterRead;

            // A new list, so adding to or removing from the copy's ReferenceTo leaves the source
            // untouched; null stays null.
            ReferenceTo = src.ReferenceTo?.Select(x => x.ToString()).ToList();

            // New dictionary with each filter tree deep-copied and null entries kept; it is built
            // with the default key comparer, whatever comparer the source dictionary used.
            ReferenceFilterCondition = src.ReferenceFilterCondition?.ToDictionary(x => x.Key, x => x.Value?.DeepCopy());

            // Each PicklistItem is copied through its DeepCopy, with null entries kept as null.
            PicklistValues = src.PicklistValues?.Select(x => x?.DeepCopy()).ToList();

            Value = src.Value;
        }
    }

    /// <summary>
    /// Property set for one field, generic over the picklist entry type T; FieldInfo binds T to
    /// PicklistItem.
    /// </summary>
    public class FieldInfoBase<T>
    {
        /// <summary>
        /// Length given to textarea fields by FieldInfo's three-argument constructor.
        /// </summary>
        protected const int MaxTextareaLength = 32000;

        [JsonProperty("defaultValue")]
        public object DefaultValue { get; set; }

        [JsonProperty("defaultedOnCreate")]
        public bool DefaultedOnCreate { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("picklistValues")]
        public List<T> PicklistValues { get; set; }

        [JsonProperty("usedBy")]
        public string UsedBy { get; set; }

        [JsonProperty("autoNumber")]
        public bool AutoNumber { get; set; }

        [JsonProperty("calculated")]
        public bool Calculated { get; set; }

        [JsonProperty("controllerName")]
        public string ControllerName { get; set; }

        [JsonProperty("createable")]
        public bool Createable { get; set; }

        [JsonProperty("custom")]
        public bool Custom { get; set; }

        [JsonProperty("defaultValueFormula")]
        public string DefaultValueFormula { get; set; }

        [JsonProperty("dependentPicklist")]
        public bool DependentPicklist { get; set; }

        [JsonProperty("digits")]
        public int Digits { get; set; }

        [JsonProperty("extraTypeInfo")]
        public string ExtraTypeInfo { get; set; }

        [JsonProperty("htmlFormatted")]
        public bool HtmlFormatted { get; set; }

        [JsonProperty("length")]
        public int Length { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nillable")]
        public bool Nillable { get; set; }

        [JsonProperty("precision")]
        public int Precision { get; set; }

        [JsonProperty("referenceTo")]
        public List<string> ReferenceTo { get; set; }

        [JsonProperty("referenceFilterCondition")]
        public Dictionary<string, ReferenceFilterNode> ReferenceFilterCondition{ get; set; }

        [JsonProperty("scale")]
        public int Scale { get; set; }

        /// <summary>
        /// Read from the JSON key "type"; FieldInfo's constructor compares it with "textarea".
        /// </summary>
        [JsonProperty("type")]
        public string DataType { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("unique")]
        public bool Unique { get; set; }

        [JsonProperty("updateable")]
        public bool Updateable { get; set; }

        [JsonProperty("calculatedFormula")]
        public string CalculatedFormula { get; set; }

        [JsonProperty("cascadeDelete")]
        public bool CascadeDelete { get; set; }

        [JsonProperty("caseSensitive")]
        public bool CaseSensitive { get; set; }

        [JsonProperty("deprecatedAndHidden")]
        public bool DeprecatedAndHidden { get; set; }

        [JsonProperty("externalId")]
        public bool ExternalId { get; set; }

        [JsonProperty("filterable")]
        public bool Filterable { get; set; }

        [JsonProperty("groupable")]
        public bool Groupable { get; set; }

        [JsonProperty("idLookup")]
        public bool IdLookup { get; set; }

        [JsonProperty("inlineHelpText")]
        public object InlineHelpText { get; set; }

        [JsonProperty("nameField")]
        public bool NameField { get; set; }

        [JsonProperty("namePointing")]
        public bool NamePointing { get; set; }

        [JsonProperty("relationshipName")]
        public string RelationshipName { get; set; }

        [JsonProperty("restrictedPicklist")]
        public bool RestrictedPicklist { get; set; }

        [JsonProperty("soapType")]
        public string SoapType { get; set; }

        [JsonProperty("sortable")]
        public bool Sortable { get; set; }

        [JsonProperty("writeRequiresMasterRead")]
        public bool WriteRequiresMasterRead { get; set; }

        [JsonProperty("byteLength")]
        public int ByteLength { get; set; }

        [JsonProperty("polymorphicForeignKey")]
        public bool PolymorphicForeignKey { get; set; }

        [JsonProperty("referenceTargetField")]
        public string ReferenceTargetField { get; set; }

        [JsonProperty("permissionable")]
        public bool Permissionable { get; set; }

        [JsonProperty("encrypted")]
        public bool Encrypted { get; set; }

        [JsonProperty("searchPrefilterable")]
        public bool SearchPrefilterable { get; set; }

        [JsonProperty("compoundFieldName")]
        public string CompoundFieldName { get; set; }

        [JsonProperty("restrictedDelete")]
        public bool RestrictedDelete { get; set; }

        // Some Json come serialized as a empty Dispatcher object "{}". Using "dynamic" as property
        // type will break the serialization process; we use a custom type as a replacement. 
        [JsonProperty("filteredLookupInfo")]
        public FilteredLookupInfo FilteredLookupInfo { get; set; }
    }

    /// <summary>
    /// An empty JSON object deserializes to an instance with null ControllingFields and both flags
    /// false.
    /// </summary>
    public class FilteredLookupInfo {
        [JsonProperty("controllingFields")]
        public List<string> ControllingFields { get; set; }
         
        [JsonProperty("dependent")]
        public bool Dependent { get; set; }

        [JsonProperty("optionalFilter")]
        public bool OptionalFilter { get; set; }
    }
}
