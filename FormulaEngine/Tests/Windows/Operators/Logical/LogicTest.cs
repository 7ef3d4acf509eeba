/*
 * Checks &&, || and NOT, alone and combined, with a Boolean field type and with null operands.
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Logical
{
    public class LogicTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Boolean;
        }

        /// <summary>
        /// In every case here a null operand acts like false: true &amp;&amp; null and null
        /// &amp;&amp; null both give false.
        /// </summary>
        [Theory]
        [InlineData("true && true", true)]
        [InlineData("true && false", false)]
        [InlineData("false && true", false)]
        [InlineData("false && false", false)]
        [InlineData("true && null", false)]
        [InlineData("null && false", false)]
        [InlineData("null && null", false)]
        private void AndTests(string formula, bool expected)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        /// <summary>
        /// true || null gives true while null || false gives false, again matching null read as
        /// false.
        /// </summary>
        [Theory]
        [InlineData("true || true", true)]
        [InlineData("true || false", true)]
        [InlineData("false || true", true)]
        [InlineData("false || false", false)]
        [InlineData("true || null", true)]
        [InlineData("null || false", false)]
        [InlineData("null || null", false)]
        private void OrTests(string formula, bool expected)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        [Fact]
        private void NotOfBlankComparisonIsTrue()
        {
            // null = 1 is expected to give false rather than null, so NOT turns it into true.
            object actual = Evaluate("NOT(null = 1)");
            Assert.Equal(true, actual);
        }

        /// <summary>
        /// The expected false for true || true &amp;&amp; false matches the grouping (true || true)
        /// &amp;&amp; false, left to right, rather than &amp;&amp; binding first, which would give
        /// true.
        /// </summary>
        [Theory]
        [InlineData("true && true || false", true)]
        [InlineData("true || true && false", false)]
        [InlineData("false || true && false", false)]
        [InlineData("null && true || false", false)]
        private void AndOrTests(string formula, bool expected)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }
    }
}
