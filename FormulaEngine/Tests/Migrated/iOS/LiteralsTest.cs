/*
 * Evaluates single literals, switching the result type per case so that numbers, Boolean keywords
 * and text can share one theory. Boolean keywords match in any letter case, and a backslash before
 * a quote puts a literal quote into text.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
  public class LiteralsTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      // Nine digits after the decimal point keep -1.01 exact.
      FormulaContext.NumberOfDigitsBeforeDecimal = 9;
      FormulaContext.NumberOfDigitsAfterDecimal = 9;
    }

    [Theory]
    [InlineData("-1.01", FormulaFieldType.Number, -1.01)]
    [InlineData("tRue", FormulaFieldType.Boolean, true)]
    [InlineData("faLse", FormulaFieldType.Boolean, false)]
    [InlineData("\"\\\"\"", FormulaFieldType.Text, "\"")]
    void Tests(string formula, FormulaFieldType fieldType, object expected)
    {
      // FieldType is set per case, after Setup, so each literal is read as the type it is paired
      // with.
      FormulaContext.FieldType = fieldType;
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }
  }
}
