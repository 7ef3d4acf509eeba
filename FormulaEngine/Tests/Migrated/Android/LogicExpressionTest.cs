/*
 * Checks the && and || operators on boolean literals under a Boolean result, including how NULL
 * acts as an operand. Each result is cast to bool, so every formula here must evaluate to a
 * boolean for the test to pass.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class LogicExpressionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.NumberOfDigitsBeforeDecimal = 10;
            FormulaContext.NumberOfDigitsAfterDecimal = 3;
            FormulaContext.SetProperty("A", true);
            FormulaContext.SetProperty("a", true);
            FormulaContext.SetProperty("B", false);
            FormulaContext.SetProperty("b", false);
            FormulaContext.SetProperty("C", false);
            FormulaContext.SetProperty("c", false);
        }

        [Fact]
        private void TestAnd1()
        {
            var formula = "TRUE && FALSE";
            var result = Evaluate(formula);
            Assert.False((bool)result);
        }

        [Fact]
        private void TestAnd2()
        {
            var formula = "FALSE && FALSE";
            var result = Evaluate(formula);
            Assert.False((bool)result);
        }

        [Fact]
        private void TestAnd3()
        {
            // FALSE on the left decides && whatever follows, so NULL on the right must still give
            // a plain false.
            var formula = "FALSE && NULL";
            var result = Evaluate(formula);
            Assert.False((bool)result);
        }

        [Fact]
        private void TestAnd4()
        {
            // With both operands NULL, && is expected to give false, so NULL behaves like false
            // here.
            var formula = "NULL && NULL";
            var result = Evaluate(formula);
            Assert.False((bool)result);
        }

        [Fact]
        private void TestAnd5()
        {
            var formula = "TRUE && TRUE";
            var result = Evaluate(formula);
            Assert.True((bool)result);
        }

        [Fact]
        private void TestOr1()
        {
            var formula = "TRUE || FALSE";
            var result = Evaluate(formula);
            Assert.True((bool)result);
        }

        [Fact]
        private void TestOr2()
        {
            // TRUE on the left decides ||, so NULL on the right still yields true.
            var formula = "TRUE || NULL";
            var result = Evaluate(formula);
            Assert.True((bool)result);
        }
    }
}
