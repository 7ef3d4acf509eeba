/*
 * Checks ^ with a Number field type; Setup leaves the digit counts at the context's default of
 * nine.
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Math
{
    public class ExponentialTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Number;
        }

        /// <summary>
        /// Results are expected as double even for integer operands, so 2 ^ 2 gives 4.0, and a
        /// negative exponent works: 2 ^ -2 is 0.25.
        /// </summary>
        [Theory]
        [InlineData("1 ^ 1", 1.0)]
        [InlineData("1 ^ 1.0", 1.0)]
        [InlineData("1.0 ^ 1", 1.0)]
        [InlineData("2 ^ 2", 4.0)]
        [InlineData("2 ^ 0", 1.0)]
        [InlineData("2 ^ -2", 0.25)]
        private void ExponentialTests(string formula, object expected)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        /// <summary>
        /// "Null" with a capital N is accepted as null on either side.
        /// </summary>
        [Theory]
        [InlineData("Null ^ Null")]
        [InlineData("1 ^ Null")]
        [InlineData("Null ^ 1")]
        [InlineData("Null ^ 1.0")]
        [InlineData("1.0 ^ Null")]
        private void NullExponentialTests(string formula)
        {
            Engine.Result actual = GetResult(formula);
            Assert.True(actual.IsNull());
        }
    }
}
