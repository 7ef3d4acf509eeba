/*
 * The true and false keywords are recognised in lower, capitalised and upper case, and each
 * evaluates to the matching C# bool under a Boolean result type.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Literals.Boolean
{
  public class BooleanTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Boolean;
    }

    [Theory]
    [InlineData("true", true)]
    [InlineData("True", true)]
    [InlineData("TRUE", true)]
    [InlineData("false", false)]
    [InlineData("False", false)]
    [InlineData("FALSE", false)]
    void Valid_Booleans(string input, object expected)
    {
      var result = Evaluate(input);
      Assert.Equal(expected, result);
    }
  }
}
