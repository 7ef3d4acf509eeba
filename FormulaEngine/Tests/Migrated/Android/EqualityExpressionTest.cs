/*
 * Checks equality and inequality of two identifiers in a Boolean formula. Setup stores text,
 * boolean and numeric properties under both upper-case and lower-case names with identical values.
 * So A and a both read "A" whichever name the lookup resolves.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class EqualityExpressionTest : BaseFormulaTest
    {
        /// <summary>
        /// Fixture for both tests: a Boolean result type with 10 digits before and 3 after the
        /// decimal point.
        /// </summary>
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.NumberOfDigitsBeforeDecimal = 10;
            FormulaContext.NumberOfDigitsAfterDecimal = 3;
            FormulaContext.SetProperty("A", "A");
            FormulaContext.SetProperty("a", "A");
            FormulaContext.SetProperty("B", false);
            FormulaContext.SetProperty("b", false);
            FormulaContext.SetProperty("C", false);
            FormulaContext.SetProperty("c", false);
            FormulaContext.SetProperty("D", 1);
            FormulaContext.SetProperty("d", 1);
            FormulaContext.SetProperty("E", 2);
            FormulaContext.SetProperty("e", 2);
            FormulaContext.SetProperty("F", 5.0);
            FormulaContext.SetProperty("f", 5.0);
            FormulaContext.SetProperty("G", 11.1);
            FormulaContext.SetProperty("g", 11.1);
        }

        [Fact]
        private void TestEquality()
        {
            // Both sides hold "A", so equality is true and the inequality test below expects
            // false.
            var formula = "A = a";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void TestNotEquality()
        {
            var formula = "A != a";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }
    }
}
