/*
 * Pins down how null behaves in comparisons, ISBLANK, ISNULL and concatenation, using one theory
 * that sets the field type and decimals for each row. Under a Boolean field, bare comparisons that
 * involve null evaluate to false, except != against a non-null value, which is true. Every ISNULL
 * row wraps such a comparison that is compared again with another value, and each of them expects
 * null, even the != ones. ISBLANK treats null and the empty string as blank, but not a space or
 * zero. Null joined with text gives just the text.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
    public class NullHandlingTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
        }

        //Null Equivalency with regular values
        [Theory]
        [InlineData("(null == null)", FormulaFieldType.Boolean, false)]
        [InlineData("(null != null)", FormulaFieldType.Boolean, false)]
        [InlineData("(null != 1)", FormulaFieldType.Boolean, true)]
        [InlineData("(1 != null)", FormulaFieldType.Boolean, true)]
        [InlineData("null == null == False", FormulaFieldType.Boolean, false)]
        [InlineData("(null != null) == (false == true)", FormulaFieldType.Boolean, false)]
        [InlineData("(false == false) == (null == null)", FormulaFieldType.Boolean, false)]
        [InlineData("IF(null == null, true, false)", FormulaFieldType.Boolean, false)]
        [InlineData("IF(ISBLANK(null + 1), true, false)", FormulaFieldType.Boolean, true)]

        [InlineData("ISBLANK(null)", FormulaFieldType.Boolean, true)]
        [InlineData("ISBLANK(\"\")", FormulaFieldType.Boolean, true)]
        [InlineData("ISBLANK(\" \")", FormulaFieldType.Boolean, false)]
        [InlineData("ISBLANK(0)", FormulaFieldType.Boolean, false)]
        [InlineData("ISBLANK(0.1)", FormulaFieldType.Boolean, false)]
        [InlineData("ISBLANK(0) == false", FormulaFieldType.Boolean, true)]

        [InlineData("IsNull(null) == IsNull(1)", FormulaFieldType.Boolean, false)]
        [InlineData("ISNULL(null)", FormulaFieldType.Boolean, true)]
        [InlineData("ISNULL(\"\")", FormulaFieldType.Boolean, false)]
        [InlineData("ISNULL((null == null) == (false == true))", FormulaFieldType.Boolean, true)]
        [InlineData("ISNULL((null != null) == (false == true))", FormulaFieldType.Boolean, true)]
        [InlineData("ISNULL((null != 1) == (false == true))", FormulaFieldType.Boolean, true)]
        [InlineData("ISNULL((null != 1) == (true == true))", FormulaFieldType.Boolean, true)]
        [InlineData("ISNULL((1 != null) == (true == true))", FormulaFieldType.Boolean, true)]
        [InlineData("ISNULL((null == null == False) == (true == false))", FormulaFieldType.Boolean, true)]
        [InlineData("null & \"Hello World\"", FormulaFieldType.Text, "Hello World")]
        private void Tests(string formula, FormulaFieldType fieldType, object expected, int dad = 0)
        {
            // Each row sets its own field type, so the Boolean rows and the Text concatenation row
            // can share this method.
            FormulaContext.FieldType = fieldType;
            FormulaContext.NumberOfDigitsAfterDecimal = dad;
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        //NullTest
        [Fact]
        private void NullTest()
        {
            FormulaContext.FieldType = FormulaFieldType.Unknown;
            // The keyword is accepted as "Null" as well as "null", and with an Unknown field type
            // the result reports IsNull.
            Result fR = GetResult("Null");
            Assert.True(fR.IsNull());
        }
    }
}
