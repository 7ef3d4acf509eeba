/*
 * The & operator joins two texts in order, and a null on either side acts as empty text, so "abc"
 * & null gives "abc".
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Operators.Concatenation
{
  public class ConcatenationTest : BaseFormulaTest
  {
    [Theory]
    [InlineData("\"abc\" & \"xyz\"", "abcxyz")]
    [InlineData("\"abc\" & null", "abc")]
    [InlineData("null & \"abc\"", "abc")]
    [InlineData("\"xyz\" & \"abc\"", "xyzabc")]
    void ConcatenationTests(string formula, string expected)
    {
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }
  }
}
