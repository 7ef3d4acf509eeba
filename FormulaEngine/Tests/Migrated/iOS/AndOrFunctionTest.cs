/*
 * A null argument counts as false in AND and OR: AND fails when any argument is null, while
 * OR(null, true) still succeeds on its true argument.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
  public class AndOrFunctionTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Boolean;
    }

    [Theory]
    [InlineData("AND(null)", false)]
    [InlineData("AND(true, null)", false)]
    [InlineData("OR(null)", false)]
    [InlineData("OR(null, true)", true)]
    void Tests(string formula, bool expected)
    {
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }
  }
}
