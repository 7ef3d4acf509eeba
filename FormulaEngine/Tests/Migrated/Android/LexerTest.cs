/*
 * Evaluates single-token formulas, one per test: a quoted string, an identifier, an integer, a
 * decimal, the boolean literals, and parenthesised forms of these. Each test sets the result field
 * type it expects before calling Evaluate, except the parenthesised identifier test, which sets
 * none.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class LexerTest : BaseFormulaTest
    {
        /// <summary>
        /// Shared fixture: digit limits for numbers and a property A holding "abc" for the
        /// identifier tests.
        /// </summary>
        protected override void Setup()
        {
            FormulaContext.NumberOfDigitsBeforeDecimal = 10;
            FormulaContext.NumberOfDigitsAfterDecimal = 3;
            FormulaContext.SetProperty("A", "abc");
        }

        [Fact]
        private void TestString()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            // The quotes delimit the literal, and the expected value has them stripped.
            var formula = "\"string\"";
            var result = Evaluate(formula);
            Assert.Equal("string", result);
        }

        [Fact]
        private void TestIdentifier()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            var formula = "A";
            var result = Evaluate(formula);
            Assert.Equal("abc", result);
        }

        [Fact]
        private void TestNumber()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            // Zero decimal places, so the literal 1 comes back as a whole number.
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            var formula = "1";
            var result = Evaluate(formula);
            Assert.Equal(1, result);
        }

        [Fact]
        private void TestDecimal()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            // Nine decimal places leave 1.23 unchanged.
            FormulaContext.NumberOfDigitsAfterDecimal = 9;
            var formula = "1.23";
            var result = Evaluate(formula);
            Assert.Equal(1.23, result);
        }

        [Fact]
        private void TestBooleanTrue()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            var formula = "true";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void TestBooleanFalse()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            var formula = "false";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }

        [Fact]
        private void TestParenthesisDecimal()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            // Uses Setup's three decimal places, which also keep 1.23 intact.
            var formula = "(1.23)";
            var result = Evaluate(formula);
            Assert.Equal(1.23, result);
        }

        [Fact]
        private void TestParenthesisBoolean()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            var formula = "(TRUE)";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void TestParenthesisIdentifier()
        {
            var formula = "(A)";
            var result = Evaluate(formula);
            Assert.Equal("abc", result);
        }
    }
}
