/*
 * Checks numeric and Boolean evaluation of arithmetic, comparison and logical operators, ABS and
 * MOD. Setup fills the context with Boolean and numeric properties under both upper- and
 * lower-case names. Setup also selects a Number field with 10 digits before and 3 after the
 * decimal, which single tests change to Boolean or to 0 decimals before evaluating. The expected
 * types follow that setting: with decimals the value is a double such as 54.0, and with 0 decimals
 * it is an int such as 11. Null arguments, overflow and division by zero are checked through
 * GetResult and IsValid, not by catching an exception.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class ArithmeticExpressionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsBeforeDecimal = 10;
            FormulaContext.NumberOfDigitsAfterDecimal = 3;

            // Each name is set in both cases with the same value, so comparisons such as c == C
            // hold whether or not identifiers are case sensitive.
            FormulaContext.SetProperty("A", true);
            FormulaContext.SetProperty("a", true);
            FormulaContext.SetProperty("B", false);
            FormulaContext.SetProperty("b", false);
            FormulaContext.SetProperty("C", false);
            FormulaContext.SetProperty("c", false);
            FormulaContext.SetProperty("D", 1);
            FormulaContext.SetProperty("d", 1);
            FormulaContext.SetProperty("E", 2);
            FormulaContext.SetProperty("e", 2);
            FormulaContext.SetProperty("F", 5.0);
            FormulaContext.SetProperty("f", 5.0);
            FormulaContext.SetProperty("G", 11.1);
            FormulaContext.SetProperty("g", 11.1);
        }

        [Fact]
        private void TestMath()
        {
            // 3 ^ 3 = 27, doubled gives 54; the brackets in the next test change the order to 6 ^
            // 3 = 216.
            string formula = "2 * (3 ^ 3)";
            object actual = Evaluate(formula);
            Assert.Equal(54.0, actual);
        }

        [Fact]
        private void TestMathWithBrackets()
        {
            string formula = "(2 * 3) ^ 3";
            object actual = Evaluate(formula);
            Assert.Equal(216.0, actual);
        }

        [Fact]
        private void TestGt()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            string formula = "1 > 2";
            object actual = Evaluate(formula);
            Assert.Equal(false, actual);
        }

        [Fact]
        private void TestGtoe()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            // An integer literal and a decimal literal compare as equal numbers, so >= holds.
            string formula = "1 >= 1.0";
            object actual = Evaluate(formula);
            Assert.Equal(true, actual);
        }

        [Fact]
        private void TestEq1()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            string formula = "TRUE == FALSE";
            object actual = Evaluate(formula);
            Assert.Equal(false, actual);
        }

        [Fact]
        private void TestEq2()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            string formula = "FALSE == FALSE";
            object actual = Evaluate(formula);
            Assert.Equal(true, actual);
        }

        [Fact]
        private void TestEq3()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            string formula = "A == B";
            object actual = Evaluate(formula);
            Assert.Equal(false, actual);
        }

        [Fact]
        private void TestEq4()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            string formula = "c == C";
            object actual = Evaluate(formula);
            Assert.Equal(true, actual);
        }

        [Fact]
        private void TestId()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            string formula = "B";
            object actual = Evaluate(formula);
            Assert.Equal(false, actual);
        }

        [Fact]
        private void TestOperatorPrecedence()
        {
            // ^ binds tighter than + and -, and / tighter than -: 1 + 4 - 1 = 4.
            string formula = "1 + 2 ^ 2 - 10 / 10";
            object actual = Evaluate(formula);
            Assert.Equal(4.0, actual);
        }

        [Fact]
        private void TestLongExpression1()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            // A single = acts as equality here, the same as ==.
            string formula = "(5 + 1) = (3 + 3)";
            object actual = Evaluate(formula);
            Assert.Equal(true, actual);
        }

        [Fact]
        private void TestLongExpression2()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            // A == a is true, so the first alternative alone makes the whole expression true; the
            // rest exercises parsing of mixed = and ==, && and || inside nested brackets.
            string formula = "(A == a || B == b || C = c && ((D = d && E = e) || (F = f || G = g)))";
            object actual = Evaluate(formula);
            Assert.Equal(true, actual);
        }

        [Fact]
        private void TestAbs()
        {
            string formula = "ABS(-42)";
            object actual = Evaluate(formula);
            Assert.Equal(42.0, actual);
        }

        [Fact]
        private void TestAbs2()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            // 5.4 * 2 = 10.8, which rounds to the int 11 with no decimals.
            string formula = "ABS(-5.4) * 2";
            object actual = Evaluate(formula);
            Assert.Equal(11, actual);
        }

        [Fact]
        private void TestMod1()
        {
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            string formula = "MOD(0, 60)";
            object actual = Evaluate(formula);
            Assert.Equal(0, actual);
        }

        [Fact]
        private void TestModNull1()
        {
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            // A null argument to MOD makes the result invalid instead of being treated as 0.
            string formula = "MOD(null, 60)";
            Result actual = GetResult(formula);
            Assert.False(actual.IsValid());
        }

        [Fact]
        private void TestModNull2()
        {
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            string formula = "MOD(3, null)";
            Result actual = GetResult(formula);
            Assert.False(actual.IsValid());
        }

        [Theory]
        [InlineData("10 ^ 40")]
        [InlineData("MOD(5, 0)")]
        private void TestOutOfRangeIsError(string formula)
        {
            Result actual = GetResult(formula);
            Assert.False(actual.IsValid());
        }

        [Fact]
        private void TestEvaluateTwice()
        {
            // The same parsed formula is evaluated twice, and both calls must give 54.0, so
            // evaluating must leave the parsed formula reusable.
            var formula = VelririxFormula.From("2 * (3 ^ 3)");
            Assert.Equal(54.0, formula.Evaluate(FormulaContext).Value);
            Assert.Equal(54.0, formula.Evaluate(FormulaContext).Value);
        }
    }
}
