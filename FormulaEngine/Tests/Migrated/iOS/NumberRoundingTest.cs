/*
 * Checks that a Number result is rounded to the configured decimal places, with halves rounded
 * away from zero: 1.0105 becomes 1.011 and -1.5 becomes -2. With 3 decimals the expected values
 * are doubles, and with 0 decimals they are ints.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
    public class NumberRoundingTest : BaseFormulaTest
    {
        [Theory]
        [InlineData("1.0101", FormulaFieldType.Number, 10, 3, 1.01)]
        [InlineData("1.0105", FormulaFieldType.Number, 10, 3, 1.011)]
        [InlineData("-1.010505", FormulaFieldType.Number, 10, 3, -1.011)]

        [InlineData("1.1", FormulaFieldType.Number, 10, 0, 1)]
        [InlineData("1.6", FormulaFieldType.Number, 10, 0, 2)]
        [InlineData("-1.5", FormulaFieldType.Number, 10, 0, -2)]
        [InlineData("-1.9", FormulaFieldType.Number, 10, 0, -2)]
        private void Tests(string formula, FormulaFieldType fieldType, int before, int after, object expected)
        {
            FormulaContext.FieldType = fieldType;
            FormulaContext.NumberOfDigitsBeforeDecimal = before;
            // This class has no Setup override, so each row sets its own digit limits before
            // evaluating.
            FormulaContext.NumberOfDigitsAfterDecimal = after;
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }
    }
}
