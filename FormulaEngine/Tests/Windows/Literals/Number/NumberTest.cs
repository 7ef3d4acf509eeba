/*
 * Reads numeric literals with the digit limits each case sets before and after the decimal point.
 * Whole numbers that fit in an int come back as int, larger ones as long, and decimals as double,
 * and Assert.Equal tells these types apart.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Literals.Number
{
  public class NumberTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Number;
    }

    [Theory]
    [InlineData("0", 0, 18)]
    [InlineData("1", 1, 18)]
    [InlineData("-1", -1, 18)]
    [InlineData("1.0", 1D, 9, 9)]
    [InlineData("-1.01", -1.01, 9, 9)]
    [InlineData("2147483647", 2147483647, 10)]
    [InlineData("-2147483648", -2147483648, 10)]
    [InlineData("2147483648", 2147483648L, 10)]
    [InlineData("-2147483647", -2147483647, 10)]
	  [InlineData("999999999", 999999999, 9, 0)]
		[InlineData("999999999.999999999", 1000000000.000000000D, 9, 9)]
		void Valid_Numbers(string input, object expected, int before = 0, int after = 0)
    {
      // A double near 1e9 cannot hold nine more decimals, so 999999999.999999999 comes out as
      // 1000000000.
      FormulaContext.NumberOfDigitsBeforeDecimal = before;
      FormulaContext.NumberOfDigitsAfterDecimal = after;
      var result = Evaluate(input);
      Assert.Equal(expected, result);
    }
  }
}
