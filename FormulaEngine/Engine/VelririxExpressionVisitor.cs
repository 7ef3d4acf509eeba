/*
 * Evaluates a parsed formula by walking the ANTLR parse tree and reducing each node to a Result
 * whose value is a decimal, string, bool, DateTime, Result.Null or AccessorComponent. Every
 * operator visitor first evaluates both operands, stops at the first operand error through
 * ValidateResults, and then matches on the pair of runtime value types to compute a value or build
 * a typed error message. Function calls are looked up by name in the function store and are handed
 * this visitor along with the parse node. Accessor paths are assembled into AccessorComponent
 * arrays for FormulaContext.Resolve, and numeric results are widened to decimal by Transform.
 * VisitExpression is the root step: it checks and shapes the final value against the context's
 * expected field type and digit limits.
 */
using System;
using System.Linq;
using FormulaEngine.Parser.Generated;
using FormulaEngine.Engine.Error;
using FormulaEngine.Engine.Function;
using Antlr4.Runtime.Tree;

namespace FormulaEngine.Engine
{
    /// <summary>
    /// Every Visit call returns a Result, and operands are always evaluated before any type check.
    /// Both sides of AND and OR are therefore evaluated even when the left side alone would decide
    /// the answer, and an error in either side is returned instead.
    /// </summary>
    public class VelririxExpressionVisitor : VelririxGrammarBaseVisitor<Result>
    {
        /// <summary>
        /// Consulted on every function call node by the token text of the function name; the
        /// visitor keeps no function cache of its own.
        /// </summary>
        private readonly VelririxFunctionStore _functionStore;
        /// <summary>
        /// Supplies the expected result field type and the digit limits that VisitExpression
        /// enforces, and resolves accessor component paths. It is public, so code that receives
        /// this visitor, such as the functions given this in Evaluate, can reach it.
        /// </summary>
        public readonly IFormulaContext FormulaContext;

        /// <summary>
        /// Both dependencies are stored as given with no null checks, so a missing context or store
        /// only shows up when an expression first uses it.
        /// </summary>
        public VelririxExpressionVisitor(IFormulaContext formulaContext, VelririxFunctionStore functionStore)
        {
            FormulaContext = formulaContext;
            _functionStore = functionStore;
        }

        /// <summary>
        /// Root entry point: evaluates the whole expression once, then converts or rejects the
        /// value according to FormulaContext.FieldType. Text, Boolean and Number fields turn a
        /// Result.Null into that Null's typed default through TextValue, BooleanValue or
        /// DecimalValue. Date fields reject a null outright. A value of the wrong CLR type yields
        /// an error naming both the received and the expected type. Numeric fields also enforce
        /// digit limits and rounding.
        /// </summary>
        public override Result VisitExpression(VelririxGrammarParser.ExpressionContext context)
        {
            var result = Visit(context.expr());
            var resultValue = result.Value;
            switch (FormulaContext.FieldType)
            {
                case FormulaFieldType.Text:
                    // A Null at the top level becomes an ordinary text value taken from the Null's
                    // TextValue, so a Text field never receives a Result.Null itself.
                    if (resultValue is Result.Null) { return Result.FromValue((resultValue as Result.Null)!.TextValue); }
                    if (resultValue is string) { return result; }
                    return Result.FromError($"Formula result is data type ({GetDataType(resultValue)}), " + "incompatible with expected data type (Text).");
                case FormulaFieldType.Boolean:
                    // Same conversion for Boolean fields, using the Null's BooleanValue.
                    if (resultValue is Result.Null) { return Result.FromValue((resultValue as Result.Null)!.BooleanValue); }
                    if (resultValue is bool) { return result; }
                    return Result.FromError($" Formula result is data type ({GetDataType(resultValue)}), " + "incompatible with expected data type (Boolean).");
                // Percent results are stored as the fraction times 100. For example, 0.125 becomes
                // 12.5.
                case FormulaFieldType.Percent:
                    {
                        int digitsBeforeDecimal = FormulaContext.NumberOfDigitsBeforeDecimal;
                        int digitsAfterDecimal = FormulaContext.NumberOfDigitsAfterDecimal;
                        // Largest magnitude allowed: all nines before the point plus all nines
                        // after it. With 3 digits before and 2 after, this is 999 + (1 - 0.01) =
                        // 999.99.
                        double upperRange = Math.Pow(10, digitsBeforeDecimal) - 1 + (1 - (1 / Math.Pow(10, digitsAfterDecimal)));

                        // Only a decimal is scaled. Anything else, including a Null or a value of
                        // the wrong type, falls through to the null result below rather than to a
                        // type error.
                        if (resultValue is decimal)
                        {
                            decimal numberOfPercentage = (decimal)resultValue * 100;
                            double value = Convert.ToDouble(numberOfPercentage);

                            // The range test runs on the scaled value before any rounding. With
                            // limits 3 and 2, an input of 12 becomes 1200 and is rejected, while
                            // 0.5 becomes 50 and passes.
                            if (value < -1 * upperRange || value > upperRange)
                            {
                                return Result.FromError("Number too large.");
                            }

                            // The bounds check keeps Convert.ToInt32 from overflowing.
                            // Out-of-range values get 0, which then fails the equality test below
                            // (unless the value is 0 itself), so they continue to the long check.
                            int intValue = value >= int.MinValue && value <= int.MaxValue ? Convert.ToInt32(value) : 0;
                            // Convert.ToInt32 rounds to the nearest integer with ties to even, so
                            // this equality is a whole-number test. For 50.0 it matches and an int
                            // is returned; for 12.5 it gives 12, does not match, and processing
                            // continues.
                            if (value.Equals(intValue))
                            {
                                return Result.FromValue(intValue);
                            }

                            // A second whole-number test for magnitudes beyond int range. The
                            // digit-limit check above bounds how large the value can be when it
                            // gets here.
                            long longValue = Convert.ToInt64(value);
                            if (value.Equals(longValue))
                            {
                                return Result.FromValue(longValue);
                            }

                            // Fractional percentages are rounded to the configured decimals and
                            // returned as a double. For example, 12.345 with 2 decimals becomes
                            // 12.35.
                            return Result.FromValue(Round(digitsAfterDecimal, numberOfPercentage));
                        }

                        // A non-decimal percent result produces a plain null value, unlike the
                        // type error the Number branch gives for the same input.
                        return Result.FromValue(null);
                    }

                // Number fields have two paths. With zero decimals the value is bounded by
                // 10^digits - 1 and returned as an int or a long. Otherwise it is rounded to the
                // configured decimals, bounded by the same all-nines limit used for Percent, and
                // returned as a double.
                case FormulaFieldType.Number:
                    {
                        object rv;

                        if (FormulaContext.NumberOfDigitsAfterDecimal == 0)
                        {
                            int digitsBeforeDecimal = FormulaContext.NumberOfDigitsBeforeDecimal;
                            // With 5 digits before the point, the range is 99999, so 123456 is
                            // rejected and -99999 is accepted.
                            long range = Convert.ToInt64(Math.Pow(10, digitsBeforeDecimal) - 1);

                            rv = resultValue;

                            // The null check precedes the type check, so a Null yields its
                            // DecimalValue instead of a type error.
                            if (rv is Result.Null) { return Result.FromValue((rv as Result.Null)!.DecimalValue); }

                            if (!(rv is decimal))
                            {
                                return Result.FromError($" Formula result is data type ({GetDataType(resultValue)}), " + "incompatible with expected data type (Number).");
                            }

                            // rv is already known to be a decimal here, so the fallback to 0 is
                            // never taken.
                            decimal decimalValue = rv as decimal? ?? 0;
                            if (decimalValue > range || decimalValue < -1 * range)
                            {
                                return Result.FromError("Number too large.");
                            }

                            var result2 = decimalValue;
                            // Values within int range are returned as int and larger ones as long.
                            // Convert.ToInt32 on a decimal rounds to the nearest integer with ties
                            // to even, so with zero decimals 12.7 becomes 13, 12.5 becomes 12 and
                            // 13.5 becomes 14.
                            if (result2 <= int.MaxValue && result2 >= int.MinValue)
                            {
                                return Result.FromValue(Convert.ToInt32(result2));
                            }

                            var result3 = decimalValue;
                            return Result.FromValue(Convert.ToInt64(result3));

                        }

                        int digitsBeforeDecimal2 = FormulaContext.NumberOfDigitsBeforeDecimal;
                        int digitsAfterDecimal = FormulaContext.NumberOfDigitsAfterDecimal;
                        // Same all-nines limit as Percent. With 2 digits before and 1 after, this
                        // is 99 + 0.9 = 99.9.
                        double pow = Math.Pow(10, digitsBeforeDecimal2) - 1 + (1 - (1 / Math.Pow(10, digitsAfterDecimal)));

                        rv = resultValue;
                        if (rv is Result.Null) { return Result.FromValue((rv as Result.Null)!.DecimalValue); }

                        if (!(rv is decimal))
                        {
                            return Result.FromError($" Formula result is data type ({GetDataType(resultValue)}), " + "incompatible with expected data type (Number).");
                        }

                        // rv is already known to be a decimal, so the fallback to 0 is never
                        // taken.
                        decimal d = rv as decimal? ?? 0;
                        // Rounding happens before the range test. With limits 2 and 1, 99.94
                        // rounds to 99.9 and passes, while 99.96 rounds to 100.0 and is rejected
                        // as too large.
                        double roundedValue = Round(digitsAfterDecimal, d);

                        // Fractional Number results leave as a double, not a decimal, and are
                        // bounded symmetrically around zero.
                        return roundedValue <= pow && roundedValue >= -1 * pow ? Result.FromValue(roundedValue) : Result.FromError("Number too large.");
                    }

                // Unlike the other typed fields, a Date field treats a top-level null as an error
                // instead of converting it.
                case FormulaFieldType.Date:
                    if (resultValue is Result.Null) { return Result.FromError("Invalid result"); }
                    if (resultValue is DateTime) { return result; }
                    return Result.FromError($" Formula result is data type ({GetDataType(resultValue)}), " + "incompatible with expected data type (Date).");
                // Other field types pass the visited result through unchanged, with no type or
                // range checks.
                default:
                    return result;
            }
        }

        /// <summary>
        /// Rounds half away from zero in two passes. It scales up by 10^digits and rounds to a
        /// whole number, then scales back and rounds again at the requested digits to trim binary
        /// noise left by the division. With 2 digits, 0.125 becomes 12.5, then 13, then 0.13;
        /// -0.125 becomes -0.13.
        /// </summary>
        private static double Round(int digitsAfterDecimal, decimal d)
        {
            var multiplying_factor = Math.Pow(10, digitsAfterDecimal);
            var dummy1 = Math.Round(Convert.ToDouble(d) * multiplying_factor, MidpointRounding.AwayFromZero);
            var value = Math.Round(dummy1 / multiplying_factor, digitsAfterDecimal, MidpointRounding.AwayFromZero);
            return value;
        }

        /// <summary>
        /// Maps a CLR value to the field type named in error messages. Result.Null,
        /// AccessorComponent and any other type report Unknown.
        /// </summary>
        private static FormulaFieldType GetDataType(object value)
        {
            switch (value)
            {
                case decimal: return FormulaFieldType.Number;
                case string: return FormulaFieldType.Text;
                case bool: return FormulaFieldType.Boolean;
                case DateTime: return FormulaFieldType.Date;
                default: return FormulaFieldType.Unknown;
            }
        }

        #region Functions
        /// <summary>
        /// The function is found by the text of its name token and evaluated against the raw parse
        /// node with this visitor, so the function itself controls any evaluation.
        /// </summary>
        public override Result VisitEmptyFunction(VelririxGrammarParser.EmptyFunctionContext context)
        {
            string functionName = @context.functionName.Text;
            VelririxFunction function = _functionStore.Get(functionName);
            return function.Evaluate(this, @context);
        }

        /// <summary>
        /// Arguments are not pre-evaluated here. The function receives the unevaluated parse node
        /// and this visitor, and decides which argument subtrees to visit and in what order.
        /// </summary>
        public override Result VisitParameterizedFunction(VelririxGrammarParser.ParameterizedFunctionContext context)
        {
            string functionName = @context.functionName.Text;
            VelririxFunction function = _functionStore.Get(functionName);
            return function.Evaluate(this, @context);
        }
        #endregion

        #region Operator Expressions
        /// <summary>
        /// Text concatenation with '&amp;'. Null on both sides gives a plain null value; null next
        /// to text yields the text alone; text on both sides is joined, so "ab" &amp; "cd" gives
        /// "abcd". Every other pairing drops out of the switch to the error at the end.
        /// </summary>
        public override Result VisitConcatenationExpression(
            VelririxGrammarParser.ConcatenationExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            // When both operands carry errors, the left operand's error is returned, because
            // ValidateResults scans in argument order.
            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            switch (leftValue)
            {
                // This guard must come before the bare Null case below, or null & null would be
                // handled as null & text and then fall through to the error.
                case Result.Null when rightValue is Result.Null:
                    return Result.FromValue(null);
                case Result.Null:
                    {
                        if (rightValue is string rv_)
                        {
                            return Result.FromValue(rv_);
                        }

                        break;
                    }
                case string leftText:
                    {
                        if (rightValue is Result.Null) { return Result.FromValue(leftText); }

                        if (rightValue is string rv) { return Result.FromValue(leftText + rv); }

                        break;
                    }
            }

            // The message reports the left operand's type even when the right operand is the one
            // with the wrong type; for example "a" & 1 reports Text.
            return Result.FromError($"Incorrect parameter type for operator '&'. Expected Text, received {GetDataType(leftValue)}.");
        }

        /// <summary>
        /// Logical AND over two booleans. A Null on either side returns false before the other
        /// side's type is examined, so NULL AND 5 is false rather than an error.
        /// </summary>
        public override Result VisitAndExpression(VelririxGrammarParser.AndExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            // This uses an exact type comparison instead of a pattern match, so only values whose
            // runtime type is exactly Result.Null take this path.
            if (leftValue.GetType() == typeof(Result.Null) || rightValue.GetType() == typeof(Result.Null))
            {
                return Result.FromValue(false);
            }

            // Besides requiring two bools, this also requires the AND token, so a node matched by
            // this rule without that token is rejected as unsupported.
            if (@context.AND() == null || !(leftValue is bool left_) || !(rightValue is bool right_))
            {
                return Result.FromError("Unsupported Operation : " + @context.GetText());
            }

            return Result.FromValue(left_ && right_);
        }

        /// <summary>
        /// Logical OR. Null on both sides is false. A Null on one side returns the other side's
        /// value unchanged whatever its type, so NULL OR 5 gives 5. Two bools are required only
        /// when neither side is Null.
        /// </summary>
        public override Result VisitOrExpression(VelririxGrammarParser.OrExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            switch (leftValue.GetType() == typeof(Result.Null))
            {
                case true when rightValue.GetType() == typeof(Result.Null):
                    return Result.FromValue(false);
                case true:
                    // The right value is passed through without any bool check.
                    return Result.FromValue(rightValue);
                default:
                    switch (rightValue.GetType() == typeof(Result.Null))
                    {
                        case true:
                            return Result.FromValue(leftValue);
                        default:
                            // Requires the OR token and two bools; any other pairing is reported
                            // as unsupported along with the expression text.
                            switch (context.OR() != null)
                            {
                                case true when leftValue is bool left_ && rightValue is bool right_:
                                    return Result.FromValue(left_ || right_);
                                default:
                                    return Result.FromError("Unsupported Operation : " + context.GetText());
                            }
                    }
            }
        }

        /// <summary>
        /// Equality has two branches: EQ or EQEQ, and NTEQ1 or NTEQ2. Comparisons involving a Null
        /// usually return a Result.Null that carries a bool, marked with the Boolean field type,
        /// rather than a plain bool. A type pairing that no case matches falls through to the
        /// unsupported-operation error at the end.
        /// </summary>
        public override Result VisitEqualityExpression(VelririxGrammarParser.EqualityExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            // Either spelling of the equality operator is handled by the same case table.
            if (context.EQ() != null || context.EQEQ() != null)
            {
                switch (leftValue)
                {
                    case Result.Null nullLeftValue
                        when rightValue is Result.Null nullRightValue:
                        {
                            // Two Null operands are compared by their payloads only when both
                            // payloads are non-null. Otherwise the result is a Null whose Value is
                            // set to false.
                            if (nullRightValue.Value != null && nullLeftValue.Value != null)
                            {
                                return Result.FromValue(nullRightValue.Value == nullLeftValue.Value);
                            }

                            return Result.FromValue(new Result.Null(null)
                            {
                                Value = false
                            }, FormulaFieldType.Boolean);

                        }
                    // A Null compared with any concrete value, and a number compared with a Null,
                    // both give a Null carrying false.
                    case Result.Null when rightValue is decimal or bool or string or DateTime:
                    case decimal when rightValue is Result.Null:
                        return Result.FromValue(new Result.Null(false), FormulaFieldType.Boolean);
                    // Decimal equality compares numeric value, so 1.0 = 1 is true.
                    case decimal left_ when rightValue is decimal right_:
                        return Result.FromValue(left_.Equals(right_));
                    case decimal when rightValue is bool or string or DateTime:
                        return Result.FromError("Incorrect parameter type for operator '='. Expected Number, received Date.");
                    case bool when rightValue is Result.Null:
                        return Result.FromValue(new Result.Null(false), FormulaFieldType.Boolean);
                    case bool left_ when rightValue is bool right_:
                        return Result.FromValue(left_ == right_);
                    case bool left_ when rightValue is decimal or string or DateTime:
                        return Result.FromError($"Incorrect parameter type for operator '='. Expected Boolean, received {GetDataType(rightValue)}.");
                    // Text on the left compared with a Null returns a plain bool from comparing
                    // the text with the Null's TextValue. The reverse order, NULL = "x", takes the
                    // earlier Null case and yields a Null carrying false.
                    case string knownLeftValue when rightValue is Result.Null nullValue:
                        return Result.FromValue(string.Equals(knownLeftValue, nullValue.TextValue));
                    case string knownLeftValue
                        when rightValue is string knownRightValue:
                        return Result.FromValue(string.Equals(knownLeftValue, knownRightValue));
                    case string knownLeftValue
                        when rightValue is decimal or bool or DateTime:
                        return Result.FromError($" Incorrect parameter type for operator '='. Expected Text, received {GetDataType(rightValue)}.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(new Result.Null(false), FormulaFieldType.Boolean);
                    case DateTime when (rightValue is decimal or bool or string):
                        return Result.FromError($" Incorrect parameter type for operator '='. Expected Date, received {GetDataType(rightValue)}.");
                    // Two dates are compared only after their metadata types match, when both
                    // sides carry metadata. A mismatch is an error even if the instants are the
                    // same. Without metadata on either side, DateTime.Equals compares the raw
                    // values.
                    case DateTime leftDateValue
                        when rightValue is DateTime rightDateValue:
                        {
                            if (leftVisit.Metadata != null && rightVisit.Metadata != null)
                            {
                                if (leftVisit.Metadata.Type != rightVisit.Metadata.Type)
                                {
                                    return Result.FromError("Incorrect parameter type for operator '-'. Expected " + leftVisit.Metadata.Type + ", received " + rightVisit.Metadata.Type + ".");
                                }
                            }
                            
                            return Result.FromValue(leftDateValue.Equals(rightDateValue));
                        }
                }
            }

            // Not-equal handling. Null results vary by pairing. Null with a number, text or date
            // gives a Null carrying true, and a number with a Null also gives a Null carrying
            // true. Text with a Null gives plain true. A bool or date with a Null gives a plain
            // null value. Null with a bool compares the Null's BooleanValue to the bool.
            if (context.NTEQ1() != null || context.NTEQ2() != null)
            {
                switch (leftValue)
                {
                    case Result.Null when rightValue is Result.Null:
                        return Result.FromValue(new Result.Null(false), FormulaFieldType.Boolean);
                    case Result.Null when rightValue is decimal:
                        return Result.FromValue(new Result.Null(true), FormulaFieldType.Boolean);
                    // For example, if the Null's BooleanValue is false, NULL <> true yields a Null
                    // whose Value is true.
                    case Result.Null knownLeftValue when rightValue is bool knownRightValue:
                        return Result.FromValue(new Result.Null(null) { Value = knownLeftValue.BooleanValue != knownRightValue });
                    case Result.Null when rightValue is string or DateTime:
                        return Result.FromValue(new Result.Null(true), FormulaFieldType.Boolean);
                    case decimal when rightValue is Result.Null:
                        return Result.FromValue(new Result.Null(true));
                    case decimal knownLeftValue1 when rightValue is decimal right_:
                        return Result.FromValue(!knownLeftValue1.Equals(right_));
                    case decimal when (rightValue is bool or string or DateTime):
                        return Result.FromError($"Incorrect parameter type for operator '<>'. Expected Number, received {GetDataType(rightValue)}.");
                    case bool when rightValue is Result.Null:
                        return Result.FromValue(null);
                    case bool left_ when rightValue is bool right_:
                        return Result.FromValue(left_ != right_);
                    case bool when rightValue is decimal or string or DateTime:
                        return Result.FromError($"Incorrect parameter type for operator '<>'. Expected Boolean, received {GetDataType(rightValue)}.");
                    // Text inequality uses ordinal string.Equals, so "A" <> "a" is true.
                    case string leftText when rightValue is string knownRightValue:
                        return Result.FromValue(!(leftText.Equals(knownRightValue)));
                    case string when rightValue is Result.Null:
                        return Result.FromValue(true);
                    case string when (rightValue is decimal or bool or DateTime):
                        return Result.FromError($"Incorrect parameter type for operator '<>'. Expected Text, received {GetDataType(rightValue)}.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(null);
                    case DateTime when (rightValue is decimal or bool or string):
                        return Result.FromError($"Incorrect parameter type for operator '<>'. Expected Date, received {GetDataType(rightValue)}.");
                    // Dates use the same metadata type check as equality before being compared.
                    case DateTime leftDateValue when rightValue is DateTime rightDateValue:
                        {
                            if (leftVisit.Metadata != null && rightVisit.Metadata != null)
                            {
                                if (leftVisit.Metadata.Type != rightVisit.Metadata.Type)
                                {
                                    return Result.FromError("Incorrect parameter type for operator '-'. Expected " + leftVisit.Metadata.Type + ", received " + rightVisit.Metadata.Type + ".");
                                }
                            }

                            return Result.FromValue(!leftDateValue.Equals(rightDateValue));
                        }
                }
            }

            // Reached when neither operator token is present, or when no case in the matching
            // table fits the operand types.
            return Result.FromError("Unsupported Operation : " + context.GetText());
        }

        /// <summary>
        /// Ordering comparisons (&lt;, &lt;=, &gt;, &gt;=) share one case table per operator. A
        /// Null paired with a Null, a number or a date is false in every direction, so NULL &lt; 1
        /// and NULL &gt;= 1 are both false. A Null paired with a bool or text is an error. A bool
        /// or text on the left is always an error. Numbers compare numerically, and dates compare
        /// after the metadata type check.
        /// </summary>
        public override Result VisitComparisonExpression(VelririxGrammarParser.ComparisonExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            // Only one of the four operator tokens is expected per node; the first token found
            // decides which table is used.
            if (context.LT() != null)
            {
                switch (leftValue)
                {
                    case Result.Null when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case Result.Null when rightValue is decimal:
                        return Result.FromValue(false);
                    // A Null against a bool or text is a type error rather than false, unlike a
                    // Null against a number or date.
                    case Result.Null when rightValue is bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '<'. Expected Number, Date, DateTime, received {GetDataType(rightValue)}.");
                    case Result.Null when rightValue is DateTime:
                        return Result.FromValue(false);
                    case decimal when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case decimal left when rightValue is decimal right:
                        return Result.FromValue(left < right);
                    case decimal when rightValue is bool or string or DateTime:
                        return Result.FromError($"Incorrect parameter type for operator '<'. Expected Number, received {GetDataType(rightValue)}.");
                    // A bool or text left operand is rejected before its right operand is
                    // examined.
                    case bool:
                        return Result.FromError($"Incorrect parameter type for operator '<'. Expected Number, Date, DateTime, received Boolean.");
                    case string:
                        return Result.FromError($"Incorrect parameter type for operator '<'. Expected Number, Date, DateTime, received Text.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case DateTime when rightValue is decimal or bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '<'. Expected Date, received {GetDataType(rightValue)}.");
                    // When both sides carry metadata, their types must match before the dates are
                    // ordered. This lets two date values that differ in metadata type be told
                    // apart.
                    case DateTime leftDateValue
                        when rightValue is DateTime rightDateValue:
                        {
                            if (leftVisit.Metadata != null && rightVisit.Metadata != null)
                            {
                                if (leftVisit.Metadata.Type != rightVisit.Metadata.Type)
                                {
                                    return Result.FromError("Incorrect parameter type for operator '-'. Expected " + leftVisit.Metadata.Type + ", received " + rightVisit.Metadata.Type + ".");
                                }
                            }

                            return Result.FromValue(leftDateValue < rightDateValue);
                        }
                }
            }

            // Same table as '<' with an inclusive comparison.
            if (context.LE() != null)
            {
                switch (leftValue)
                {
                    case Result.Null when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case Result.Null when rightValue is decimal:
                        return Result.FromValue(false);
                    case Result.Null when rightValue is bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '<='. Expected Number, Date, DateTime, received {GetDataType(rightValue)}.");
                    case Result.Null when rightValue is DateTime:
                        return Result.FromValue(false);
                    case decimal when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case decimal left when rightValue is decimal right:
                        return Result.FromValue(left <= right);
                    case decimal when rightValue is bool or string or DateTime:
                        return Result.FromError($"Incorrect parameter type for operator '<='. Expected Number, received {GetDataType(rightValue)}.");
                    case bool:
                        return Result.FromError($"Incorrect parameter type for operator '<='. Expected Number, Date, DateTime, received Boolean.");
                    case string:
                        return Result.FromError($"Incorrect parameter type for operator '<='. Expected Number, Date, DateTime, received Text.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case DateTime when rightValue is decimal or bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '<='. Expected Date, received {GetDataType(rightValue)}.");
                    case DateTime leftDateValue
                        when rightValue is DateTime rightDateValue:
                        {
                            if (leftVisit.Metadata != null && rightVisit.Metadata != null)
                            {
                                if (leftVisit.Metadata.Type != rightVisit.Metadata.Type)
                                {
                                    return Result.FromError("Incorrect parameter type for operator '-'. Expected " + leftVisit.Metadata.Type + ", received " + rightVisit.Metadata.Type + ".");
                                }
                            }

                            return Result.FromValue(leftDateValue <= rightDateValue);
                        }
                }
            }

            // Same table as '<' with the operands ordered the other way.
            if (context.GT() != null)
            {
                switch (leftValue)
                {
                    case Result.Null when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case Result.Null when rightValue is decimal:
                        return Result.FromValue(false);
                    case Result.Null when rightValue is bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '>'. Expected Number, Date, DateTime, received {GetDataType(rightValue)}.");
                    case Result.Null when rightValue is DateTime:
                        return Result.FromValue(false);
                    case decimal when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case decimal left when rightValue is decimal right:
                        return Result.FromValue(left > right);
                    case decimal when rightValue is bool or string or DateTime:
                        return Result.FromError($"Incorrect parameter type for operator '>'. Expected Number, received {GetDataType(rightValue)}.");
                    case bool:
                        return Result.FromError($"Incorrect parameter type for operator '>'. Expected Number, Date, DateTime, received Boolean.");
                    case string:
                        return Result.FromError($"Incorrect parameter type for operator '>'. Expected Number, Date, DateTime, received Text.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case DateTime when rightValue is decimal or bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '>'. Expected Date, received {GetDataType(rightValue)}.");
                    case DateTime leftDateValue
                        when rightValue is DateTime rightDateValue:
                        {
                            if (leftVisit.Metadata != null && rightVisit.Metadata != null)
                            {
                                if (leftVisit.Metadata.Type != rightVisit.Metadata.Type)
                                {
                                    return Result.FromError("Incorrect parameter type for operator '-'. Expected " + leftVisit.Metadata.Type + ", received " + rightVisit.Metadata.Type + ".");
                                }
                            }

                            return Result.FromValue(leftDateValue > rightDateValue);
                        }
                }
            }

            // Same table as '<=' with the operands ordered the other way.
            if (context.GE() != null)
            {
                switch (leftValue)
                {
                    case Result.Null when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case Result.Null when rightValue is decimal:
                        return Result.FromValue(false);
                    case Result.Null when rightValue is bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '>='. Expected Number, Date, DateTime, received {GetDataType(rightValue)}.");
                    case Result.Null when rightValue is DateTime:
                        return Result.FromValue(false);
                    case decimal when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case decimal left when rightValue is decimal right:
                        return Result.FromValue(left >= right);
                    case decimal when rightValue is bool or string or DateTime:
                        return Result.FromError($"Incorrect parameter type for operator '>='. Expected Number, received {GetDataType(rightValue)}.");
                    case bool:
                        return Result.FromError($"Incorrect parameter type for operator '>='. Expected Number, Date, DateTime, received Boolean.");
                    case string:
                        return Result.FromError($"Incorrect parameter type for operator '>='. Expected Number, Date, DateTime, received Text.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(false);
                    case DateTime when rightValue is decimal or bool or string:
                        return Result.FromError($"Incorrect parameter type for operator '>='. Expected Date, received {GetDataType(rightValue)}");
                    case DateTime leftDateValue
                        when rightValue is DateTime rightDateValue:
                        {
                            if (leftVisit.Metadata != null && rightVisit.Metadata != null)
                            {
                                if (leftVisit.Metadata.Type != rightVisit.Metadata.Type)
                                {
                                    return Result.FromError("Incorrect parameter type for operator '-'. Expected " + leftVisit.Metadata.Type + ", received " + rightVisit.Metadata.Type + ".");
                                }
                            }
                            
                            return Result.FromValue(leftDateValue >= rightDateValue);
                        }
                }
            }
            
            // if here, unsupported operation
            return Result.FromError("Unsupported Operation : " + context.GetText());
        }

        /// <summary>
        /// Addition and subtraction over numbers, text and dates. A Null on the left yields a plain
        /// null value. A Null on the right yields null for number, bool, text or date on the left.
        /// Number plus number adds. Number plus date, in either order, shifts the date by whole
        /// days truncated toward zero. Text plus text concatenates. Date minus date gives a
        /// whole-day count.
        /// </summary>
        public override Result VisitAdditionSubtractionExpression(
            VelririxGrammarParser.AdditionSubtractionExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            if (context.ADD() != null)
            {
                switch (leftValue)
                {
                    // Every operand kind the visitor produces is listed, so Null plus anything
                    // ends here with a null. An unlisted type would break out and reach the
                    // unsupported-operation error.
                    case Result.Null:
                        switch (rightValue)
                        {
                            case Result.Null:
                            case decimal:
                            case bool:
                            case string:
                            case DateTime:
                                return Result.FromValue(null);
                        }

                        break;
                    // Number on the left: a Null gives null, a number adds exactly in decimal, and
                    // a date is shifted by the number of days.
                    case decimal leftValue1:
                        switch (rightValue)
                        {
                            case Result.Null:
                                return Result.FromValue(null);
                            case decimal right_:
                                return Result.FromValue(leftValue1 + right_);
                            case bool right_:
                                return Result.FromError($" Incorrect parameter type for operator '+'. Expected Number, Date, DateTime, received {GetDataType(rightValue)}.");
                            case string right2_:
                                return Result.FromError($" Incorrect parameter type for operator '+'. Expected Number, Date, DateTime, received {GetDataType(rightValue)}.");
                            case DateTime right_1_:
                                {
                                    decimal numberOfDays = leftValue1;
                                    // Truncates toward zero: Ceiling for negatives and Floor
                                    // otherwise. So 2.7 adds 2 days and -2.7 subtracts 2 days.
                                    decimal days = numberOfDays < 0 ? (decimal)Math.Ceiling(Convert.ToDouble(numberOfDays)) : (decimal)Math.Floor(Convert.ToDouble(numberOfDays));
                                    return Result.FromValue(right_1_.AddDays((double)days));
                                }
                        }

                        break;
                    case bool when rightValue is Result.Null:
                        return Result.FromValue(null);
                    case bool:
                        return Result.FromError($"Incorrect parameter type for operator '+'. Expected Number, Date, DateTime, received Boolean.");
                    case string when rightValue is Result.Null:
                        return Result.FromValue(null);
                    // '+' also joins text, so "a" + "b" gives "ab", the same as '&' with two
                    // texts.
                    case string leftValue2
                        when rightValue is string knownRightValue:
                        return Result.FromValue($"{leftValue2}{knownRightValue}");
                    case string:
                        return Result.FromError($"Incorrect parameter type for operator '+'. Expected Text, received {GetDataType(rightValue)}.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(null);
                    // Date plus number uses the same truncation toward zero as number plus date,
                    // so the two orders agree.
                    case DateTime leftDate when rightValue is decimal numberOfDays:
                        {
                            decimal days = numberOfDays < 0 ? (decimal)Math.Ceiling(Convert.ToDouble(numberOfDays)) : (decimal)Math.Floor(Convert.ToDouble(numberOfDays));
                            return Result.FromValue(leftDate.AddDays((double)days));
                        }
                    // Catches the remaining date pairings, including date plus date, which is
                    // rejected.
                    case DateTime when (rightValue is decimal or bool or string or DateTime):
                        return Result.FromError($"Incorrect parameter type for operator '+'. Expected Number, received {GetDataType(rightValue)}.");
                }
            }

            // Subtraction: a Null on either side yields null, numbers subtract exactly, a date
            // minus a number moves the date back, and a date minus a date gives a day count.
            if (context.SUB() != null)
            {
                switch (leftValue)
                {
                    // Every operand kind is listed, so Null minus anything gives null.
                    case Result.Null:
                        switch (rightValue)
                        {
                            case Result.Null:
                            case decimal:
                            case bool:
                            case string:
                            case DateTime:
                                return Result.FromValue(null);
                        }

                        break;
                    case decimal when rightValue is Result.Null:
                        return Result.FromValue(null);
                    case decimal leftNumber when rightValue is decimal rightValue2:
                        return Result.FromValue(leftNumber - rightValue2);
                    case decimal when (rightValue is bool or string or DateTime):
                        return Result.FromError($"Incorrect parameter type for operator '-'. Expected Number, received {GetDataType(rightValue)}.");
                    case bool when rightValue is Result.Null:
                        return Result.FromValue(null);
                    case bool:
                        return Result.FromError($"Incorrect parameter type for operator '-'. Expected Number, Date, DateTime, received Boolean.");
                    case string when rightValue is Result.Null:
                        return Result.FromValue(null);
                    case string:
                        return Result.FromError($"Incorrect parameter type for operator '-'. Expected Number, Date, DateTime, received Text.");
                    case DateTime when rightValue is Result.Null:
                        return Result.FromValue(null);
                    // Uses Floor, not truncation, before negating. So date - 2.7 subtracts 2 days,
                    // while date - (-1.5) floors to -2 and moves the date forward 2 days.
                    case DateTime leftDate
                        when rightValue is decimal rightValue2:
                        return Result.FromValue(leftDate.AddDays(-1 * Math.Floor(Convert.ToDouble(rightValue2))));
                    case DateTime when (rightValue is bool or string):
                        return Result.FromError($"Incorrect parameter type for operator '-'. Expected Number, Date, DateTime, received {GetDataType(rightValue)}.");
                    // This guard must stay above the plain date minus date case, so that dates
                    // whose metadata types differ are rejected before they are subtracted.
                    case DateTime when (leftVisit.Metadata != null) && (rightVisit.Metadata != null) && rightValue is DateTime && (leftVisit.Metadata.Type != rightVisit.Metadata.Type):
                        return Result.FromError("Incorrect parameter type for operator '-'. Expected " + leftVisit.Metadata.Type + ", received " + rightVisit.Metadata.Type + ".");
                    case DateTime leftDate
                        when rightValue is DateTime rightValue2:
                        {
                            // TimeSpan.Days is the whole-day part, truncated toward zero. So 36
                            // hours gives 1 and -36 hours gives -1. The int is widened to decimal
                            // so it behaves as a Number downstream.
                            object result = Transform(leftDate.Subtract(rightValue2).Days);
                            return Result.FromValue(result);
                        }
                }
            }

            return Result.FromError("Unsupported Operation : " + context.GetText());
        }

        /// <summary>
        /// Multiplication and division work only on numbers. A Null on the left gives null whatever
        /// is on the right. A number with a Null gives null. Any other pairing reports the left
        /// operand's type in its error.
        /// </summary>
        public override Result VisitMultiplicationDivisionExpression(
            VelririxGrammarParser.MultiplicationDivisionExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            if (context.MUL() != null)
            {
                switch (leftValue)
                {
                    // This covers the left side only, so NULL * "x" yields null without checking
                    // the right operand's type.
                    case Result.Null:
                        return Result.FromValue(null);
                    case decimal left:
                        {
                            switch (rightValue)
                            {
                                case Result.Null:
                                    return Result.FromValue(null);
                                case decimal right:
                                    return Result.FromValue(left * right);
                            }

                            break;
                        }
                }

                // Reached for a non-number on the left, or for a number paired with a non-number;
                // the message names the left type in both cases.
                return Result.FromError($"Incorrect parameter type for operator '*'. Expected Number, received {GetDataType(leftValue)}");
            }

            // Division follows the same Null and type rules as multiplication, with a zero-divisor
            // check first.
            if (context.DIV() != null)
            {
                switch (leftValue)
                {
                    case Result.Null:
                        return Result.FromValue(null);
                    case decimal left:
                        switch (rightValue)
                        {
                            case Result.Null:
                                return Result.FromValue(null);
                            // The zero check comes before the division, so decimal division cannot
                            // throw here. The MathError is wrapped by FromValue rather than
                            // FromError.
                            case decimal right when right == 0:
                                return Result.FromValue(new MathError("MathError : Divide by zero error."));
                            case decimal right:
                                return Result.FromValue(left / right);
                        }

                        break;
                }

                // As with '*', the reported type is always the left operand's.
                return Result.FromError($"Incorrect parameter type for operator '/'. Expected Number, received {GetDataType(leftValue)}");
            }

            return Result.FromError("Unsupported operation: " + context.GetText());
        }

        /// <summary>
        /// Exponentiation needs a number base and an integral number exponent. A Null on either
        /// side gives null. The power is computed in double and converted back to decimal, so
        /// results keep only the precision a double carries.
        /// </summary>
        public override Result VisitExponentiationExpression(VelririxGrammarParser.ExponentiationExpressionContext context)
        {
            var leftVisit = Visit(context.left);
            var rightVisit = Visit(context.right);

            if (ValidateResults(out var error, leftVisit, rightVisit) == false)
            {
                return error;
            }

            var leftValue = leftVisit.Value;
            var rightValue = rightVisit.Value;

            switch (leftValue)
            {
                case Result.Null:
                    return Result.FromValue(null);
                case decimal left:
                    {
                        switch (rightValue)
                        {
                            case Result.Null:
                                return Result.FromValue(null);
                            case decimal right:
                                {
                                    // Convert.ToInt64 rounds to the nearest integer with ties to
                                    // even, so comparing it with the original detects a fraction.
                                    // For example, 2.5 becomes 2, which differs from 2.5, so the
                                    // exponent is rejected.
                                    long numberAsLong = Convert.ToInt64(right);
                                    if (right != numberAsLong)
                                    {
                                        return Result.FromError("Exponent is not Integer.");
                                    }

                                    // A negative integral exponent is allowed: 2 ^ -1 gives 0.5.
                                    double result = Math.Pow(Convert.ToDouble(left), numberAsLong);
                                    // Catches values that cannot become a decimal. 0 ^ -1 gives
                                    // Infinity, which exceeds decimal.MaxValue and is reported as
                                    // too large, as is any NaN.
                                    if (double.IsNaN(result) || Math.Abs(result) >= (double)decimal.MaxValue)
                                    {
                                        return Result.FromError("Number too large.");
                                    }

                                    // For example, 2 ^ 10 is computed as 1024.0 and returned as
                                    // 1024.
                                    return Result.FromValue(Convert.ToDecimal(result));
                                }
                        }

                        break;
                    }
                default:
                    // Any non-null, non-number base is rejected here.
                    return Result.FromError($"Incorrect parameter type for operator '^'. Expected Number, received {GetDataType(leftValue)}");
            }

            // Reached when the base is a number but the exponent is neither a Null nor a number.
            return Result.FromError($"Incorrect parameter type for operator '^'. Expected Number, received {GetDataType(leftValue)}");
        }

        /// <summary>
        /// Grouping has no runtime effect of its own; precedence is already fixed by the parse
        /// tree, so the inner result is returned as it is.
        /// </summary>
        public override Result VisitParenthesisExpression(VelririxGrammarParser.ParenthesisExpressionContext context)
        {
            return Visit(context.expr());
        }
        #endregion

        #region Primary Expressions
        /// <summary>
        /// Turns a quoted text token into its value. The outer two characters are stripped, then \"
        /// becomes " and \\ becomes \, in that order. So the token "a\"b" yields a"b, and "c:\\x"
        /// yields c:\x.
        /// </summary>
        public override Result VisitTextExpression(VelririxGrammarParser.TextExpressionContext context)
        {
            var text = context.TEXT().GetText();
            // An empty token text is returned as it is, without any unquoting.
            if (string.IsNullOrEmpty(text))
            {
                return Result.FromValue(text);
            }

            // Assumes the token begins and ends with a quote character, which Substring drops.
            var valueWithoutQuotes = text.Substring(1, text.Length - 2);
            if (valueWithoutQuotes.Contains("\\\""))
            {
                valueWithoutQuotes = valueWithoutQuotes.Replace("\\\"", "\"");
            }

            // After this step, a doubled backslash has become a single one, and a single backslash
            // not before a quote is left as it is.
            if (valueWithoutQuotes.Contains("\\"))
            {
                valueWithoutQuotes = valueWithoutQuotes.Replace("\\\\", "\\");
            }

            // Rejected only when the whole unescaped value is exactly a lone backslash or
            // backslash-b; text that merely contains them is accepted.
            if (valueWithoutQuotes.Equals("\\") || valueWithoutQuotes.Equals("\\b"))
            {
                return Result.FromError("Invalid Text : " + context.GetText());
            }

            return Result.FromValue(valueWithoutQuotes, FormulaFieldType.Text);
        }

        /// <summary>
        /// The NULL literal produces a Result.Null with no payload, which is the value every Null
        /// case in the operator tables matches.
        /// </summary>
        public override Result VisitNullExpression(VelririxGrammarParser.NullExpressionContext context)
        {
            return Result.FromValue(new Result.Null(null));
        }

        /// <summary>
        /// bool.TryParse accepts true and false without regard to case and ignores surrounding
        /// whitespace; other text becomes an IllegalsTokenError.
        /// </summary>
        public override Result VisitBooleanExpression(VelririxGrammarParser.BooleanExpressionContext context)
        {
            string ruleText = context.BOOLEAN().GetText();
            bool ruleValue;
            if (!bool.TryParse(ruleText, out ruleValue))
            {
                return Result.FromError(new IllegalsTokenError(ruleText, "Boolean"));
            }

            return Result.FromValue(ruleValue, FormulaFieldType.Boolean);
        }

        /// <summary>
        /// No culture is passed, so decimal.TryParse uses the current culture's number format for
        /// the token text.
        /// </summary>
        public override Result VisitPositiveNumber(VelririxGrammarParser.PositiveNumberContext context)
        {
            string ruleText = context.NUMBER().GetText();
            decimal ruleValue;
            if (!decimal.TryParse(ruleText, out ruleValue))
            {
                return Result.FromError(new IllegalsTokenError(ruleText, "Number"));
            }

            return Result.FromValue(ruleValue, FormulaFieldType.Number);
        }

        /// <summary>
        /// The number token holds only the magnitude. The sign comes from this grammar alternative
        /// and is applied by multiplying by -1, so -3 parses 3 and returns -3.
        /// </summary>
        public override Result VisitNegativeNumber(VelririxGrammarParser.NegativeNumberContext context)
        {
            string ruleText = context.NUMBER().GetText();
            decimal ruleValue;
            if (!decimal.TryParse(ruleText, out ruleValue))
            {
                return Result.FromError(new IllegalsTokenError(ruleText, "Number"));
            }

            return Result.FromValue(decimal.MinusOne * ruleValue, FormulaFieldType.Number);
        }
        #endregion

        #region Accessor Expressions
        /// <summary>
        /// A two-identifier component. The first and second identifiers are passed in the same
        /// order that VisitAccessorExpr later reads back as Accessor and ModelType, with the
        /// include flag initially false.
        /// </summary>
        public override Result VisitAccessorComponent1(
            VelririxGrammarParser.AccessorComponent1Context context)
        {
            return Result.FromValue(new AccessorComponent(context.IDENTIFIER(0).GetText(),
                context.IDENTIFIER(1).GetText(), false));
        }

        /// <summary>
        /// A single-identifier component: it has no ModelType, and its include flag starts false.
        /// </summary>
        public override Result VisitAccessorComponent2(VelririxGrammarParser.AccessorComponent2Context context)
        {
            return Result.FromValue(new AccessorComponent(context.IDENTIFIER().GetText(), null, false));
        }

        /// <summary>
        /// Builds the accessor path in source order and asks FormulaContext to resolve it. The
        /// ACCESSOR token, when present, sets the include flag on the first component only. A
        /// resolved numeric value is widened to decimal and keeps its metadata, which the date
        /// comparisons depend on.
        /// </summary>
        public override Result VisitAccessorExpr(VelririxGrammarParser.AccessorExprContext context)
        {
            var components = context.accessorComponent();
            var componentObjects = new AccessorComponent[components.Length];
            var includeObject = context.ACCESSOR() != null;

            for (var i = 0; i < components.Length; i++)
            {
                // Only the first component is rebuilt, because the flag belongs to the head of the
                // path; later components keep the false flag their visitors gave them.
                if (i == 0)
                {
                    // The cast relies on accessor component nodes always being visited by the two
                    // component visitors above, which wrap an AccessorComponent.
                    var firstComponent = (AccessorComponent)Visit(components[i]).Value;
                    var accessorWithAccessObjectProperty =
                        new AccessorComponent(firstComponent.Accessor, firstComponent.ModelType, includeObject);
                    componentObjects[i] = accessorWithAccessObjectProperty;
                }
                else
                {
                    componentObjects[i] = (AccessorComponent)Visit(components[i]).Value;
                }
            }

            var resolveAccessorResult = FormulaContext.Resolve(componentObjects);

            // The exact type comparison rejects subclasses of Result as well as a missing result.
            if (resolveAccessorResult == null || resolveAccessorResult.GetType() != typeof(Result))
            {
                return Result.FromError("Invalid value received for : " + componentObjects);
            }

            // Error and null results from Resolve are returned as they are, with their own
            // metadata.
            if (!resolveAccessorResult.IsValidAndNotNull()) { return resolveAccessorResult; }

            // Widens numbers so that operators, whose cases match only decimal, accept resolved
            // field values.
            var resolvedAccessor = Transform(resolveAccessorResult.Value);

            return Result.FromValue(resolvedAccessor, resolveAccessorResult.Metadata);
        }

        /// <summary>
        /// Converts int, long, float and double to decimal, so a resolved 3 becomes 3m. Decimal,
        /// text, bool, DateTime and any other value pass through unchanged.
        /// </summary>
        private static object Transform(object resolvedAccessor)
        {
            switch (resolvedAccessor)
            {
                case int i: return Convert.ToDecimal(i);
                case long l: return Convert.ToDecimal(l);
                case float f: return Convert.ToDecimal(f);
                case double d: return Convert.ToDecimal(d);
                default: return resolvedAccessor;
            }
        }

        /// <summary>
        /// The function's Result becomes the head of the accessor path, and any components after it
        /// navigate into that result through FormulaContext.Resolve.
        /// </summary>
        public override Result VisitFunctionAccessorExpr(VelririxGrammarParser.FunctionAccessorExprContext context)
        {
            var functionResult = Visit(context.function());

            // Evaluate function to get Object as first Identifier component
            var components = new System.Collections.Generic.List<AccessorComponent> { new AccessorComponent(functionResult) };

            var accessCompContexts = context.accessorComponent();

            // With no trailing components, the function result is returned directly and is not
            // passed through Transform.
            if (accessCompContexts.Length == 0)
            {
                return functionResult;
            }

            // Add other identifier components after
            components.AddRange(accessCompContexts.Select(Visit).Select(result => result.Value as AccessorComponent));

            // The path is resolved in order, starting from the wrapped function result.
            var componentObjects = components.ToArray();
            var resolveAccessorResult = FormulaContext.Resolve(componentObjects);
            // Only a missing result is rejected here; there is no exact type check like the one
            // VisitAccessorExpr applies.
            if (resolveAccessorResult == null)
            {
                return Result.FromError("Invalid value received for : " + componentObjects);
            }

            // Invalid or null resolutions are returned as they are; valid values are widened to
            // decimal while keeping their metadata.
            if (!resolveAccessorResult.IsValidAndNotNull()) { return resolveAccessorResult; }
            var resolvedAccessor = Transform(resolveAccessorResult.Value);
            return Result.FromValue(resolvedAccessor, resolveAccessorResult.Metadata);
        }
        #endregion

        /// <summary>
        /// Scans the results in argument order and hands back the first one whose Error is set, so
        /// the left operand's error wins. A result with a null value is not an error here. With no
        /// arguments, it returns true.
        /// </summary>
        private static bool ValidateResults(out Result error, params Result[] results)
        {
            foreach (var result in results)
            {
                // Only the Error property decides; a value of any type, including Result.Null,
                // counts as success.
                if (result.Error == null) { continue; }
                error = result;
                return false;
            }

            // On success the out parameter is null, and callers read it only when the method
            // returns false.
            error = null;
            return true;
        }
    }
}
