/*
 * Raises numbers to integer powers, with 9 digits allowed on each side of the decimal point. The
 * expected results show that unary minus binds before ^, since -10 ^ 2 is 100. A fractional
 * exponent such as 0.5 makes the formula invalid.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
  public class ExponentialTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Number;
      FormulaContext.NumberOfDigitsBeforeDecimal = 9;
      FormulaContext.NumberOfDigitsAfterDecimal = 9;
    }

    [Theory]
    [InlineData("10 ^ 2", 100D)]
    [InlineData("10 ^ -1", 0.1)]
    [InlineData("-10 ^ 2", 100D)]
    [InlineData("10.1 ^ 2", 102.01)]
    [InlineData("10.1 ^ 0", 1D)]
    void Tests(string formula, object expected)
    {
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }

    [Fact]
    void InvalidArgumentTest()
    {
      var result = GetResult("4 ^ 0.5");
      Assert.False(result.IsValid());
    }
  }
}
