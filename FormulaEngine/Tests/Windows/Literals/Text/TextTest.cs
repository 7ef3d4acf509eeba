/*
 * Text literals in double quotes evaluate to their content. A backslash-escaped quote, as in
 * "\"a", gives a quote character, and single quotes inside are kept as they are.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Literals.Text
{
  public class TextTest : BaseFormulaTest
  {
    [Theory]
    [InlineData("\"0\"", "0")]
    [InlineData("\"a\"", "a")]
    [InlineData("\"\\\"a\"", "\"a")]
    [InlineData("\"abc\"", "abc")]
    [InlineData("\"\\\\\\\"", "\\\\")]
    [InlineData("\"''\"", "''")]
    [InlineData("\"Lorem Ipsum is simply dummy text of the printing and typesetting industry.\"", "Lorem Ipsum is simply dummy text of the printing and typesetting industry.")]
    void Valid_Text(string input, string expected)
    {
      var result = Evaluate(input);
      Assert.Equal(expected, result);
    }
  }
}
