/*
 * Implements REGEX, which reports whether a text input fully matches a .NET regular expression
 * pattern. ValidateArguments first passes along any invalid argument result and rejects null
 * values. Execute then builds the pattern and turns a malformed one into an error result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Text
{
    internal class RegEx : VelririxFunction
    {
        public RegEx() : base("REGEX", 2) { }

        protected override bool ValidateArguments(List<Result> results, out Result outResult)
        {
            var left = results[0];
            var right = results[1];
            if (!left.IsValid() || !right.IsValid())
            {
                // When exactly one side is invalid, that side's result becomes the returned error.
                outResult = left.IsValid() ? right : left;
                return false;
            }
            if (left.IsValid() && right.IsValid())
            {
                if(left.Value.GetType() == typeof(Result.Null) || right.Value.GetType() == typeof(Result.Null))
                {
                    outResult = Result.FromError("Incorrect argument type for function 'REGEX()'");
                    return false;
                }
            }
            outResult = null;
            return true;
        }

        protected override Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            var input = results[0].Value.ToString();
            var pattern = results[1].Value.ToString();

            Regex regex;
            try
            {
                regex = new Regex(pattern);
            }
            catch (ArgumentException)
            {
                return Result.FromError("Invalid pattern for function 'REGEX()'");
            }
            var match = regex.Match(input);

            // Only the first match is checked, and it must span the whole input. For "abc",
            // pattern "a.c" gives true and "b" gives false. For "aab", pattern "a|aab" first
            // matches "a", so the result is false.
            return Result.FromValue(match.Success && match.Value.Length == input.Length);
        }
    }
}
