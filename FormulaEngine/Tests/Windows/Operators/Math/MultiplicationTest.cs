/*
 * Checks * on numeric literals with a Number field type, including zero and null operands.
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Math
{
    public class MultiplicationTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Number;
        }

        /// <summary>
        /// Decimal cases set one digit after the decimal and expect a double, so 1 * 0.0 gives 0.0
        /// while 1 * 0 gives int 0.
        /// </summary>
        [Theory]
        [InlineData("1 * 1", 1)]
        [InlineData("1 * 1.0", 1.0, 1)]
        [InlineData("0 * 1", 0)]
        [InlineData("1 * 0", 0)]
        [InlineData("1 * 0.0", 0.0, 1)]
        private void MultiplicationTests(string formula, object expected, int after = 0)
        {
            FormulaContext.NumberOfDigitsAfterDecimal = after;
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        /// <summary>
        /// A null on either side, with an integer or decimal partner, gives a null result; null *
        /// null is covered by the single fact below.
        /// </summary>
        [Theory]
        [InlineData("null * 1")]
        [InlineData("null * 1.0")]
        [InlineData("1 * null")]
        [InlineData("1.0 * null")]
        private void NullMultiplicationTests(string formula)
        {
            Engine.Result actual = GetResult(formula);
            Assert.True(actual.IsNull());
        }

        [Fact]
        private void NullMultiplicationTest()
        {
            Engine.Result actual = GetResult("null * null");
            Assert.True(actual.IsNull());
        }
    }
}
