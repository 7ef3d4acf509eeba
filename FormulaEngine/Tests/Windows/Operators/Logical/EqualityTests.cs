/*
 * Checks equality on numeric literals with a Boolean field type; "==" and "=" are expected to
 * agree, as are "!=" and "<>".
 */
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Logical
{
    public class EqualityTests : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = Engine.FormulaFieldType.Boolean;
        }

        /// <summary>
        /// Each group of four uses the same operands, so one pair exercises both spellings of each
        /// operator; 1.0 against 1.1 checks that unequal decimals are told apart.
        /// </summary>
        [Theory]
        [InlineData("1 == 1", true)]
        [InlineData("1 = 1", true)]
        [InlineData("1 != 1", false)]
        [InlineData("1 <> 1", false)]

        [InlineData("1.0 == 1.0", true)]
        [InlineData("1.0 = 1.0", true)]
        [InlineData("1.0 != 1.0", false)]
        [InlineData("1.0 <> 1.0", false)]

        [InlineData("1.0 == 1.1", false)]
        [InlineData("1.0 = 1.1", false)]
        [InlineData("1.0 != 1.1", true)]
        [InlineData("1.0 <> 1.1", true)]
        private void NumericEqualityTests(string formula, bool expected)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }
    }
}
