/*
 * ISNUMBER accepts a string only when it is exactly a number, optionally with a leading minus
 * sign. Any space before, after or inside it, as in " 3" or "- 1", makes the answer false, as does
 * a word.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
  public class IsNumberFunctionTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Boolean;
    }

    [Theory]
    [InlineData("ISNUMBER(\"1.0001\")", true)]
    [InlineData("ISNUMBER(\"0\")", true)]
    [InlineData("ISNUMBER(\"-1\")", true)]
    [InlineData("ISNUMBER(\"- 1\")", false)]
    [InlineData("ISNUMBER(\" 3\")", false)]
    [InlineData("ISNUMBER(\" 3 \")", false)]
    [InlineData("ISNUMBER(\"one\")", false)]
    void Tests(string formula, object expected)
    {
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }
  }
}
