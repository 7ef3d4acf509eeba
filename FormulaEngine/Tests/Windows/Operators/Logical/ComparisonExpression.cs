/*
 * Checks the four ordering operators on integer and decimal literals, with the field type set to
 * Boolean so results compare against bool values.
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Logical
{
    public class ComparisonExpression : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Boolean;
        }

        /// <summary>
        /// Equal operands separate strict from inclusive operators: 1.1 &gt; 1.1 is false while 1.1
        /// &gt;= 1.1 is true.
        /// </summary>
        [Theory]
        [InlineData("1 > 1", false)]
        [InlineData("1 >= 1", true)]
        [InlineData("1 < 1", false)]
        [InlineData("1 <= 1", true)]

        [InlineData("1.0 > 1.1", false)]
        [InlineData("1.0 >= 1.1", false)]
        [InlineData("1.0 < 1.1", true)]
        [InlineData("1.0 <= 1.1", true)]

        [InlineData("1.1 > 1.1", false)]
        [InlineData("1.1 >= 1.1", true)]
        [InlineData("1.1 < 1.1", false)]
        [InlineData("1.1 <= 1.1", true)]
        private void NumericComparisionTests(string formula, bool expected)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }
    }
}
