/*
 * ISBLANK is true for null and for the empty text '' and false for numbers, with the result type
 * left as Unknown. Boolean arguments and picklist fields are rejected as invalid rather than
 * answered false.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Functions
{
  public class IsBlankTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Unknown;
    }

    [Theory]
    [InlineData("IsBlank(1)", false)]
    [InlineData("IsBlank(1.1)", false)]
    [InlineData("IsBlank('')", true)]
    [InlineData("IsBlank(null)", true)]
    void ValidDataTypeTests(string formula, object expected)
    {
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }
    
    [Theory]
    [InlineData("IsBlank(false)")]
    void InvalidDataTypeTests(string formula)
    {
      var result = GetResult(formula);
      Assert.False(result.IsValid());
    }

    [Fact]
    void PicklistFieldTest()
    {
      // plist is registered only through metadata marking it as a picklist; no value is set before
      // the type check rejects it.
      FormulaContext.SetMetadata("plist", new FieldMetadata { Type = FormulaFieldType.PickList });
      var result = GetResult("IsBlank(plist)");
      Assert.False(result.IsValid());
    }
  }
}
