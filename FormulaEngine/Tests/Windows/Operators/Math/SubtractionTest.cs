/*
 * Checks - on numeric literals with a Number field type: 1 - 1 is expected as int 0, while a
 * decimal operand with nine digits after the decimal gives double 0.0.
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Math
{
    public class SubtractionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Number;
        }

        [Theory]
        [InlineData("1 - 1", 0)]
        [InlineData("1 - 1.0", 0.0, 9)]
        [InlineData("1.0 - 1", 0.0, 9)]
        private void SubtractionTests(string formula, object expected, int after = 0)
        {
            FormulaContext.NumberOfDigitsAfterDecimal = after;
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }
    }
}
