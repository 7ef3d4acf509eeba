/*
 * Checks IF, nested IF and CASE. Setup selects a Number field with 3 decimals, so numeric results
 * come back as doubles. Tests that return words switch the field type to Text first. Setup stores
 * no properties, so each numeric test sets its own n before evaluating.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class ConditionalExpressionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsBeforeDecimal = 10;
            FormulaContext.NumberOfDigitsAfterDecimal = 3;
        }

        [Fact]
        private void TestIfElse1()
        {
            FormulaContext.SetProperty("n", 2);
            // n = 2 is not above 5, so the else branch returns n as the double 2.0.
            string formula = "IF(n > 5, 5, n)";
            object actual = Evaluate(formula);
            Assert.Equal(2.0, (double)actual);
        }

        [Fact]
        private void TestIfElse2()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            // With 0 decimals the chosen 5 comes back as an int.
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            FormulaContext.SetProperty("n", 2);
            string formula = "IF(n < 5, 5, n)";
            object actual = Evaluate(formula);
            Assert.Equal(5, actual);
        }

        [Fact]
        private void TestNestedIfElse()
        {
            FormulaContext.SetProperty("n", -1);
            // n = -1 fails the outer test and passes n < 0, so the inner IF returns 0.
            string formula = "IF(n > 5, 5, IF(n < 0, 0, n))";
            object actual = Evaluate(formula);
            Assert.Equal(0.0, (double)actual);
        }

        [Fact]
        private void TestIfElseBooleanTrue()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            string formula = "IF(true, \"yes\", \"no\")";
            object actual = Evaluate(formula);
            Assert.Equal("yes", actual as string);
        }

        [Fact]
        private void TestIfElseBooleanNumbers()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            // 1<>1 is false, so the else text "no" is returned.
            string formula = "IF(1<>1, \"yes\", \"no\")";
            object actual = Evaluate(formula);
            Assert.Equal("no", actual as string);
        }

        [Fact]
        private void TestIfElseBooleanNestedIfElse()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            // The condition can itself be an IF whose branches are Booleans.
            string formula = "IF(IF(true, true, false), \"yes\", \"no\")";
            object actual = Evaluate(formula);
            Assert.Equal("yes", actual as string);
        }

        [Fact]
        private void TestCase()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            // The arguments are a selector followed by value/result pairs with no trailing
            // default; the test expects an invalid result even though 3 matches a pair.
            string formula =
                            "CASE(3,1, \"January\",2, \"February\",3, \"March\",4, \"April\",5, \"May\",6, \"June\",7, \"July\",8, \"August\",9, " +
                            "\"September\",10, \"October\",11, \"November\",12, \"December\")";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestCaseNull()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            // A NULL selector also gives an invalid result.
            string formula =
                "CASE(NULL,1, \"January\",2, \"February\",3, \"March\",4, \"April\",5, \"May\",6, \"June\",7, \"July\",8, \"August\",9, " +
                "\"September\",10, \"October\",11, \"November\",12, \"December\")";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestCaseDefault()
        {
            FormulaContext.FieldType = FormulaFieldType.Text;
            // 13 matches no pair, so the odd trailing argument "None" is returned as the default.
            string formula =
                "CASE(13,1, \"January\",2, \"February\",3, \"March\",4, \"April\",5, \"May\",6, \"June\",7, \"July\",8, \"August\",9, \"September\",10, " +
                "\"October\",11, \"November\",12, \"December\",\"None\")";
            object actual = Evaluate(formula);
            Assert.Equal("None", actual as string);
        }
    }
}
