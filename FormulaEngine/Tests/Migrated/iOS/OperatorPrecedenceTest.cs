/*
 * Evaluates operator chains row by row to fix precedence and associativity. The rows expect * to
 * bind tighter than ^: 3 * 3 ^ 2 is (3 * 3) ^ 2 = 81, and 3 ^ 2 * 3 is 3 ^ 6 = 729. ^ still binds
 * tighter than +, and 2 ^ 3 ^ 2 = 64 shows that ^ groups from the left. Comparisons bind looser
 * than arithmetic and chain left to right, so 2 + 1 > 2 == 2 > 3 is true == false, which is false.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
    public class OperatorPrecedenceTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
        }

        //Testing for standard precedence

        [Theory]

        [InlineData("1 + 2 * 3", FormulaFieldType.Number, 7)]
        [InlineData("9 + 6 / 3", FormulaFieldType.Number, 11)]
        [InlineData("3 * 3 ^ 2", FormulaFieldType.Number, 81)]
        [InlineData("3 ^ 2 * 3", FormulaFieldType.Number, 729)]
        [InlineData("3 ^ 2 + 3", FormulaFieldType.Number, 12)]
        [InlineData("2 ^ 3 ^ 2", FormulaFieldType.Number, 64)]

        [InlineData("2 == 2 == true", FormulaFieldType.Boolean, true)]
        [InlineData("1 == 1 + 1", FormulaFieldType.Boolean, false)]
        [InlineData("1 > 2 == 2 > 3", FormulaFieldType.Boolean, true)]
        [InlineData("2 + 1 > 2 == 2 > 3", FormulaFieldType.Boolean, false)]

        [InlineData("TRUE && FALSE || TRUE", FormulaFieldType.Boolean, true)]
        [InlineData("TRUE && FALSE", FormulaFieldType.Boolean, false)]
        private void Tests(string formula, FormulaFieldType fieldType, object expected)
        {
            // The row's field type replaces the Number type set in Setup, so the Boolean rows
            // return true or false.
            FormulaContext.FieldType = fieldType;
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }
    }
}
