/*
 * Checks how string literals are unescaped, which malformed literals are rejected, and what TEXT
 * does with null and date fields. In a formula string, \" gives a quote and \\ gives a backslash,
 * while \n and \r are kept exactly as written. A literal whose closing quote is escaped, or one
 * that uses \b, must produce an error.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
    public class TextTest : BaseFormulaTest
    {
        //Testing unescaped strings
        [Theory]
        [InlineData("\"\\\"\"", "\"")]
        [InlineData("\"\\\\a\"", "\\a")]
        [InlineData("\"a\\n\\rb\"", "a\\n\\rb")]
        private void Tests(string formula, object expected)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        //Testing invalid text 
        [Theory]
        [InlineData("\"\\\"")]
        [InlineData("\"\\b\"")]
        private void InvalidTextTest(string formula)
        {
            Result result = GetResult(formula);
            Assert.NotNull(result.Error);
        }

        //Testing Text()
        [Theory]
        [InlineData("TEXT(null) == TEXT(null)", FormulaFieldType.Boolean, true)]
        private void TextTests(string formula, FormulaFieldType fieldType, object expected)
        {
            // Unlike null == null, which the null tests expect to be false, two TEXT(null) results
            // compare equal.
            FormulaContext.FieldType = fieldType;
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        [Fact]
        private void DateTextTest_NoDate()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            // Field is not set here, so TEXT of it counts as blank.
            object actual = Evaluate("ISBLANK(TEXT(Field))");
            Assert.Equal(true, actual);
        }

        [Fact]
        private void DateTextTest_WithDate()
        {
            FormulaContext.SetProperty("Field", DateTime.Today);
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            object actual = Evaluate("ISBLANK(TEXT(Field))");
            Assert.Equal(false, actual);
        }

        [Fact]
        private void TextTest_WithDate()
        {
            FormulaContext.SetProperty("Field", DateTime.Today);
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            // Under a Boolean field type the direct result is null, although the previous test
            // expects ISBLANK of the same expression to be false.
            Result ret = GetResult("TEXT(Field)");

            Assert.True(ret.IsNull());
        }
    }
}
