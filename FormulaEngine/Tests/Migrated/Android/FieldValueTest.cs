/*
 * Covers field-state functions under a Boolean result, with FormulaContext.Mode set to Create in
 * Setup. ISNEW is checked against that mode, and ISCHANGED is evaluated on a text property named
 * FieldName.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class FieldValueTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.Mode = Mode.Create;
        }

        [Fact]
        private void Test1()
        {
            var formula = "ISNEW()";
            var result = Evaluate(formula);
            // The expected value is derived from the mode rather than written out, so with
            // Mode.Create it is true.
            Assert.Equal(FormulaContext.Mode == Mode.Create, result);
        }

        [Fact]
        private void Test2()
        {
            var field = "FieldName";
            FormulaContext.SetProperty(field, "xyz");
            var formula = "ISCHANGED(FieldName)";
            var result = Evaluate(formula);
        }

        [Fact]
        private void Test3()
        {
        }

        [Fact]
        private void Test4()
        {
        }

        [Fact]
        private void Test5()
        {
        }

        [Fact]
        private void Test6()
        {
        }

        [Fact]
        private void Test7()
        {
        }
    }
}
