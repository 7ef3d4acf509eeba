/*
 * Checks addition of two decimal properties under a Number result with three decimal places.
 * 10.111 plus 20.222 must evaluate to exactly 30.333, so no digits are lost or added when the sum
 * is held to three places.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class ExpressionValidationTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 3;
            FormulaContext.SetProperty("a", 10.111);
            FormulaContext.SetProperty("b", 20.222);
        }

        [Fact]
        private void TestEq()
        {
            var formula = "a + b";
            var result = Evaluate(formula);
            Assert.Equal(30.333, result);
        }
    }
}
