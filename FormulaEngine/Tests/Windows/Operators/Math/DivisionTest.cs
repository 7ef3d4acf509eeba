/*
 * Checks / on numeric literals with a Number field type: integer and mixed division, null operands
 * and division by zero.
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Math
{
    public class DivisionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 9;
        }

        /// <summary>
        /// With zero digits after the decimal, 4 / 3 is expected to give the integer 1, while a
        /// decimal operand with nine digits yields a double such as 2.0.
        /// </summary>
        [Theory]
        [InlineData("1 / 1", 1)]
        [InlineData("1 / 1.0", 1.0, 9)]
        [InlineData("1.0 / 1", 1.0, 9)]

        [InlineData("4 / 1", 4)]
        [InlineData("4 / 2", 2)]
        [InlineData("4 / 3", 1)]
        [InlineData("4 / 4", 1)]

        [InlineData("4 / 1.0", 4.0, 9)]
        [InlineData("4 / 2.0", 2.0, 9)]
        [InlineData("4 / 4.0", 1.0, 9)]

        [InlineData("4.0 / 1", 4.0, 9)]
        [InlineData("4.0 / 2", 2.0, 9)]
        [InlineData("4.0 / 4", 1.0, 9)]
        private void DivisionTests(string formula, object expected, int after = 0)
        {
            // Each case replaces the nine from Setup; cases without a third value use zero.
            FormulaContext.NumberOfDigitsAfterDecimal = after;
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        [Theory]
        [InlineData("1 / null")]
        [InlineData("null / null")]
        private void NullDivisionTest(string formula)
        {
            Engine.Result actual = GetResult(formula);
            Assert.True(actual.IsNull());
        }

        [Theory]
        [InlineData("1 / 0")]
        [InlineData("1 / 0.0")]
        private void DivisionByZeroTest(string formula)
        {
            // Dividing by zero, whether the divisor is written 0 or 0.0, gives an invalid result,
            // unlike a null divisor above, which gives a null result.
            Engine.Result actual = GetResult(formula);
            Assert.False(actual.IsValid());
        }
    }
}
