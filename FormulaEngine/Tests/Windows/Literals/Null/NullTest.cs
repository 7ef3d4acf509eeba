/*
 * The null keyword, in each of the three casings tried, evaluates to a Result.Null object rather
 * than a C# null reference, so the test checks the result's type.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Literals.Null
{
  public class NullTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Unknown;
    }
    
    [Theory]
    [InlineData("null")]
    [InlineData("Null")]
    [InlineData("NULL")]
    void Valid_Nulls(string input)
    {
      var result = Evaluate(input);
      Assert.Equal(typeof(FormulaEngine.Engine.Result.Null), result.GetType());
    }
  }
}
