/*
 * An ordering comparison with a null operand, whether against a number, a date or null itself,
 * makes the whole formula invalid, so wrapping it in ISNULL gives no value.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
  public class ComparisionTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Boolean;
    }

    [Theory]
    [InlineData("ISNULL(1 > null)")]
    [InlineData("ISNULL(1 >= null)")]
    [InlineData("ISNULL(null >= null)")]
    [InlineData("ISNULL(Date(2017,04,14) > null)")]
    void Tests(string formula)
    {
      var result = GetResult(formula);
      Assert.False(result.IsValid());
    }
  }
}
