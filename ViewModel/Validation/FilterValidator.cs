using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FormulaEngine.Engine;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Repos;

namespace ViewModel.Validation
{
    /// <summary>
    /// Checks a record against a lookup filter: the same nodes that <see cref="CxQueryBuilder"/> turns into SQL
    /// for the reference picker (AND, OR, NOT and comparisons of a field of the record with a formula's value),
    /// evaluated on one record that is already loaded.
    /// </summary>
    public class FilterValidator
    {
        private readonly IServiceInteractions _serviceInteractions;
        private readonly ReferenceFilterNode _filter;

        /// <summary>
        /// Creates a validator for one lookup filter.
        /// </summary>
        /// <param name="serviceInteractions">The services; they name a record's source for the source filter.</param>
        /// <param name="filter">The filter's root node.</param>
        public FilterValidator(IServiceInteractions serviceInteractions, ReferenceFilterNode filter)
        {
            _serviceInteractions = serviceInteractions;
            _filter = filter;
        }

        /// <summary>
        /// Whether the record passes the filter. The right side of each comparison is a formula,
        /// evaluated in the context of the record that holds the lookup field.
        /// </summary>
        /// <param name="record">The record that the lookup points at; null passes.</param>
        /// <param name="formulaContext">The context of the lookup field.</param>
        public async Task<bool> IsValidFor(CruxObject record, IFormulaContext formulaContext)
        {
            // A null record or a null filter always passes.
            if (record == null || _filter == null)
            {
                return true;
            }

            return await Matches(_filter, key => GetRecordValue(record, key), formulaContext);
        }

        /// <summary>
        /// Whether the values that <paramref name="getValue"/> gives for the fields pass the filter node.
        /// </summary>
        internal static async Task<bool> Matches(ReferenceFilterNode node, Func<string, object> getValue, IFormulaContext formulaContext)
        {
            switch (node.Operator)
            {
                case "AND":
                    // AND checks its children left to right and stops at the first failure; AND
                    // with no children passes.
                    foreach (var child in node.Children ?? new ReferenceFilterNode[] { })
                    {
                        if (!await Matches(child, getValue, formulaContext))
                        {
                            return false;
                        }
                    }

                    return true;
                case "OR":
                    // OR stops at the first match; OR with no children fails.
                    foreach (var child in node.Children ?? new ReferenceFilterNode[] { })
                    {
                        if (await Matches(child, getValue, formulaContext))
                        {
                            return true;
                        }
                    }

                    return false;
                case "NOT":
                    // NOT uses only its first child; Children must be non-null and non-empty.
                    return !await Matches(node.Children[0], getValue, formulaContext);
                default:
                    // The right formula is evaluated again for every comparison node it appears
                    // in.
                    var right = await EvaluateRight(node.Right, formulaContext);
                    return Compare(node.Operator, getValue(node.Left), right);
            }
        }

        private static async Task<object> EvaluateRight(object right, IFormulaContext formulaContext)
        {
            var formula = right?.ToString();
            // An empty formula gives null, so EQUAL then tests whether the field is blank.
            if (string.IsNullOrEmpty(formula))
            {
                return null;
            }

            var result = await VelririxFormula.From(formula, false).EvaluateAsync(formulaContext);
            if (result.Error != null)
            {
                // A formula error throws instead of failing the match, so the caller sees the
                // exception.
                throw new Exception(result.Message());
            }

            // References and records in the result become identifiers, so they compare with the
            // record's identifier values.
            return result.IsNull() ? null : ToIdentifier(result.Value);
        }

        private object GetRecordValue(CruxObject record, string key)
        {
            // The source key compares with the type of the record's source, not the source id. It
            // is null if any provider along the way is missing.
            if (key == CxQueryBuilder.SourceKey)
            {
                return _serviceInteractions?.SourcesProvider?.GetSourceById(record.Source)?.SourceType;
            }

            return ToIdentifier(record.GetValue(key));
        }

        /// <summary>
        /// The identifier a record or reference value names; other values as they are.
        /// </summary>
        /// <param name="value">a field or formula value.</param>
        /// <returns>the identifier, or the value.</returns>
        internal static object ToIdentifier(object value)
        {
            switch (value)
            {
                case AmoReference reference:
                    return reference.Identifier;
                case CruxObject amo:
                    return amo.Id;
                case ReferenceObject referenceObject:
                    return referenceObject.GetIdentifier();
                case JValue jValue:
                    // JSON values are unwrapped to their plain value before comparison.
                    return jValue.Value;
                default:
                    return value;
            }
        }

        /// <summary>
        /// One comparison, as the SQL of the picker does it: text compares without case,
        /// a list of values (a multi-select picklist) passes when one of its values does.
        /// </summary>
        private static bool Compare(string op, object left, object right)
        {
            // Strings are excluded because a string is also IEnumerable of chars.
            if (left is IEnumerable values && !(left is string))
            {
                var items = values.Cast<object>().Select(ToIdentifier).ToArray();
                // NOTEQUAL needs every item to differ; the other operators need one item to match.
                if (op == "NOTEQUAL")
                {
                    return items.All(i => Compare(op, i, right));
                }

                // An empty list compares as null, so [] EQUAL "" is true.
                return items.Any(i => Compare(op, i, right)) || (items.Length == 0 && Compare(op, null, right));
            }

            switch (op)
            {
                case "EQUAL":
                    return AreEqual(left, right);
                case "NOTEQUAL":
                    return !AreEqual(left, right);
                case "CONTAINS":
                    return Text(left).IndexOf(Text(right), StringComparison.OrdinalIgnoreCase) >= 0;
                case "BEGINSWITH":
                    return Text(left).StartsWith(Text(right), StringComparison.OrdinalIgnoreCase);
                case "ENDSWITH":
                    return Text(left).EndsWith(Text(right), StringComparison.OrdinalIgnoreCase);
                case "GREATERTHAN":
                    return Order(left, right) is int g && g > 0;
                case "GREATERTHANOREQUAL":
                    return Order(left, right) is int ge && ge >= 0;
                case "LESSERTHAN":
                    return Order(left, right) is int l && l < 0;
                case "LESSERTHANOREQUAL":
                    return Order(left, right) is int le && le <= 0;
                default:
                    // An unknown operator passes.
                    return true;
            }
        }

        private static bool AreEqual(object left, object right)
        {
            // A blank right side means "is blank".
            if (IsBlank(right))
            {
                return IsBlank(left);
            }

            // A boolean right side compares truthiness: "1", "true" in any case, or a non-zero
            // number counts as true.
            if (right is bool b)
            {
                return ToBool(left) == b;
            }

            // 5 and "5.0" are equal as numbers. Without an order, the values are compared as text,
            // ignoring case.
            return Order(left, right) is int order ? order == 0 : string.Equals(Text(left), Text(right), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Orders two values as numbers or dates when both read as such, otherwise as text; null when one is blank.
        /// </summary>
        private static int? Order(object left, object right)
        {
            // Every ordering comparison with a blank side is false, because the callers require an
            // int.
            if (IsBlank(left) || IsBlank(right))
            {
                return null;
            }

            // Numbers are tried before dates and text: "10" vs "9" gives 10 > 9 here, where text
            // order would put "10" first.
            if (ToDecimal(left) is decimal l && ToDecimal(right) is decimal r)
            {
                return l.CompareTo(r);
            }

            if (ToDate(left) is DateTime ld && ToDate(right) is DateTime rd)
            {
                return ld.CompareTo(rd);
            }

            // Fallback to text order, ignoring case.
            return string.Compare(Text(left), Text(right), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whitespace alone is not blank.
        /// </summary>
        private static bool IsBlank(object value) => value == null || value is string s && string.IsNullOrEmpty(s);

        /// <summary>
        /// Invariant culture writes "." as the decimal point whatever the machine's culture. Null
        /// becomes "".
        /// </summary>
        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;

        private static bool ToBool(object value)
        {
            switch (value)
            {
                case bool b:
                    return b;
                case string s:
                    return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
                case null:
                    return false;
                default:
                    return ToDecimal(value) is decimal d && d != 0;
            }
        }

        private static decimal? ToDecimal(object value)
        {
            switch (value)
            {
                // Bools and dates never count as numbers, so true is not ordered as 1.
                case bool _:
                case DateTime _:
                    return null;
                case string s:
                    // NumberStyles.Number takes a sign and thousands separators: "1,000.5" reads
                    // as 1000.5.
                    return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed) ? parsed : (decimal?)null;
                case IConvertible convertible:
                    try
                    {
                        return convertible.ToDecimal(CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }

        private static DateTime? ToDate(object value)
        {
            switch (value)
            {
                case DateTime d:
                    return d;
                case DateTimeOffset o:
                    return o.UtcDateTime;
                case string s:
                    // A string without an offset is taken as UTC, and one with an offset is
                    // converted to UTC, matching the DateTimeOffset case.
                    return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed) ? parsed : (DateTime?)null;
                default:
                    return null;
            }
        }
    }
}
