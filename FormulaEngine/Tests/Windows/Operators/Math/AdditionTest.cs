/*
 * Checks + on numeric literals with a Number field type, plus null and text operands.
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Math
{
    public class AdditionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsBeforeDecimal = 9;
            FormulaContext.NumberOfDigitsAfterDecimal = 9;
        }

        /// <summary>
        /// Assert.Equal compares boxed objects, so the type matters: integer-only sums are expected
        /// as int 2 with zero digits after the decimal, and mixed sums as double 2.0 with nine.
        /// </summary>
        [Theory]
        [InlineData("1 + 1", 2)]
        [InlineData("1 + 1.0", 2.0, 9)]
        [InlineData("1.0 + 1", 2.0, 9)]
        private void NumberAdditionTests(string formula, object expected, int after = 0)
        {
            // Replaces the nine from Setup; cases without a third value run with zero.
            FormulaContext.NumberOfDigitsAfterDecimal = after;

            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        [Theory]
        [InlineData("1.0 + null")]
        [InlineData("null + 1")]
        private void NullAdditionTests(string formula)
        {
            // A null on either side gives a null result, while text plus a number below gives an
            // invalid one.
            Engine.Result actual = GetResult(formula);
            Assert.True(actual.IsNull());
        }

        [Theory]
        [InlineData("\"a\" + 1")]
        [InlineData("1 + \"a\"")]
        private void StringAdditionTests(string formula)
        {
            Engine.Result actual = GetResult(formula);
            Assert.False(actual.IsValid());
        }
    }
}
