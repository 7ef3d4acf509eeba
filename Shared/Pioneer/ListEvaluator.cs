/*
 * Decides whether a record, given as a JObject of field values, passes a tree of filters.
 * EvaluateFilter walks the tree recursively, combining children for and, or and not, and sends
 * leaf rules to Equals or InRange. Equals uses the MetadataObject to find the field's name and
 * data type and compares by that type. The current user given to the constructor is read only when
 * a filter asks for records of the current user.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using System;
using System.Linq;

namespace Shared.Pioneer
{
    public class ListEvaluator
    {
        public ListEvaluator(AmoReference currentUser)
        {
            _currentUser = currentUser;
        }

        /// <summary>
        /// Evaluates a filter against record data and returns whether it passes
        /// </summary>
        /// <param name="filter">Filter to evaluate</param>
        /// <param name="metadata">Metadata describing the record's fields</param>
        /// <param name="data">Record data to evaluate against</param>
        /// <returns>True if the filter passes</returns>
        public bool EvaluateFilter(Filter filter, MetadataObject metadata, JObject data)
        {
            // Rule names are compared exactly, so "AND" or an unknown rule returns false. An
            // and-filter with no children passes and an or-filter with none fails, following All
            // and Any, which also stop at the first child that decides the result.
            switch (filter.Rule)
            {
                case FilterRules.AND:
                    return filter.Children.All(x => EvaluateFilter(x, metadata, data));

                case FilterRules.OR:
                    return filter.Children.Any(x => EvaluateFilter(x, metadata, data));

                case FilterRules.NOT:
                    return !EvaluateFilter(filter.Child, metadata, data);

                case FilterRules.EQUAL:
                    return Equals(filter, metadata, data);

                case FilterRules.RANGE:
                    return InRange(filter, metadata, data);
            }
            return false;
        }

        private bool Equals(Filter filter, MetadataObject metadata, JObject data)
        {
            if (filter.SpecialValue == "current_salesforce_user")
            {
                return IsCurrentUser(filter, data);
            }
            // A relation definition wins over a plain one when both exist; if neither is found,
            // field.Name throws NullReferenceException.
            var field = metadata.GetRelationFieldDef(filter.Field) ?? metadata.GetFieldDef(filter.Field);
            // A missing key gives null, which the empty checks below treat the same as an empty
            // string.
            var dataValue = data[field.Name]?.ToString();
            switch (filter.Value)
            {
                case bool booleanValue:
                    // Integer text is tried first and only 1 means true, so "2" compares as false.
                    // Otherwise "true" or "False" in any case parse as bools. Text that is neither
                    // gives null, which matches no filter value.
                    var isParsed = (int.TryParse(dataValue, out int intVal) ? (bool?)(intVal == 1) : null) ?? (bool.TryParse(dataValue, out bool boolVal) ? (bool?)boolVal : null);
                    return isParsed == booleanValue;

                case string strValue:
                    // An empty filter string asks for the field to be empty or missing.
                    if (string.IsNullOrEmpty(strValue))
                    {
                        return string.IsNullOrEmpty(dataValue);
                    }

                    switch (field.DataType)
                    {
                        case "reference":
                            {
                                if (string.IsNullOrEmpty(dataValue))
                                {
                                    return false;
                                }
                                // A reference matches only when the data holds a JSON object whose
                                // Identifier equals the filter text; a reference stored as plain
                                // text never matches.
                                var dataRef = data[field.Name] is JToken jOb && jOb.Type == JTokenType.Object ? jOb.ToObject<AmoReference>() : null;
                                return dataRef != null ? strValue == dataRef.Identifier : false;
                            }
                        case "currency":
                            {
                                if (string.IsNullOrEmpty(dataValue))
                                {
                                    return false;
                                }
                                if (decimal.TryParse(dataValue, out decimal dataDecimal) == false)
                                {
                                    return false; // data is corrupt/invalid value
                                }
                                if (decimal.TryParse(strValue, out decimal filterDecimal) == false)
                                {
                                    return false; // filter is corrupt/invalid value
                                }
                                // Decimal comparison ignores trailing zeros, so "10.50" equals
                                // "10.5". Both sides are parsed with the current culture.
                                return dataDecimal == filterDecimal;
                            }
                        case "percent":
                        case "double":
                        case "date":
                        case "datetime":
                        case "int":
                            {
                                if (string.IsNullOrEmpty(dataValue))
                                {
                                    return false;
                                }
                                if (double.TryParse(dataValue, out double dbDataValue) == false)
                                {
                                    return false;
                                }
                                if (double.TryParse(strValue, out double dbFilterValue) == false)
                                {
                                    return false;
                                }
                                // Dates are compared as numbers here, so both sides must be
                                // numeric text. Values within 0.0001 count as equal, so 3.00005
                                // matches 3.
                                return Math.Abs(dbDataValue - dbFilterValue) < 0.0001;
                            }
                        default:
                            {
                                if (string.IsNullOrEmpty(dataValue))
                                {
                                    return false;
                                }
                                // Plain text is compared exactly, case included.
                                return dataValue == strValue;
                            }
                    }

                // A null filter value matches an empty or missing field. Filter values of any
                // other type, such as numbers, fall through and fail.
                case null:
                    return string.IsNullOrEmpty(dataValue);
            }
            return false;
        }

        private bool IsCurrentUser(Filter filter, JObject data)
        {
            // Reads the field under its name plus "_velririx" and needs a JSON object there. It
            // passes when that object's Identifier equals the current user's.
            if (!data.TryGetValue(filter.Field + "_velririx", out var value))
            {
                return false;
            }
            if (value.Type == JTokenType.Object == false)
            {
                return false;
            }
            var r = value.ToObject<AmoReference>();
            return r?.Identifier == _currentUser?.Identifier;
        }

        /// <summary>
        /// Reads data[filter.Field] directly, without the metadata lookup Equals uses. A bound that
        /// is empty or not a number is ignored, so a filter with no usable bounds passes. With
        /// bounds 10 and 20, 25 is rejected and 15 accepted. Text data such as "abc" fails when a
        /// minimum is set but passes with only a maximum.
        /// </summary>
        private bool InRange(Filter filter, MetadataObject metadata, JObject data)
        {
            var parseFailed = !decimal.TryParse(data[filter.Field]?.ToString(), out decimal amoValue);
            if (!string.IsNullOrEmpty(filter.MinValue))
            {
                if (parseFailed) // Data is not a valid number -- range bounds only apply to numbers. Exit with false now because we don't support parsing ranges on strings.
                {
                    return false;
                }
                if (decimal.TryParse(filter.MinValue, out decimal minValue) && amoValue < minValue)
                {
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(filter.MaxValue) && parseFailed == false && decimal.TryParse(filter.MaxValue, out decimal maxValue) && amoValue > maxValue) // Data is not a valid number -- range bounds only apply to numbers.
            {
                return false;
            }
            return true;
        }

        public static class FilterRules
        {
            public const string AND = "and";
            public const string OR = "or";
            public const string NOT = "not";
            public const string EQUAL = "equal";
            public const string RANGE = "range";
        }

        private readonly AmoReference _currentUser;
    }
}
