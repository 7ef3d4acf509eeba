/*
 * Checks that a function can be called only after it is registered in VelririxFunctionStore. The
 * store is cleared and reset before the formulas that must come back invalid. It is reset and then
 * given a TestFunction instance before the one expected to evaluate to zero. The store is static,
 * so each test sets it up itself.
 */
using FormulaEngine.Engine;
using FormulaEngine.Engine.Error;
using FormulaEngine.Engine.Function;

using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class CustomFunctionTest : BaseFormulaTest
    {
        /// <summary>
        /// Minimal custom function named TestFunction whose Execute ignores the visitor and returns
        /// 0 converted to a decimal.
        /// </summary>
        private class TestFunction : VelririxFunction
        {
            public const int Value = 0;

            public TestFunction() : base("TestFunction", Value) { }

            protected override Result Execute(VelririxExpressionVisitor visitor)
            {
                return Result.FromValue(Convert.ToDecimal(Value));
            }
        }

        [Fact]
        private void TestCustomFunctionTest1()
        {
            VelririxFunctionStore.Clear();
            VelririxFunctionStore.Reset();
            var formula = "TestFunction()";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestCustomFunctionTest2()
        {
            // Number result with zero decimal places, matching the integer constant the function
            // returns.
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            VelririxFunctionStore.Reset();
            VelririxFunctionStore.Add(new TestFunction());

            var formula = "TestFunction()";
            var result = Evaluate(formula);
            Assert.Equal(TestFunction.Value, result);
        }

        [Fact]
        private void TestCustomFunctionTest3()
        {
            VelririxFunctionStore.Clear();
            VelririxFunctionStore.Reset();

            var formula = "TestFunction()";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }
    }
}
