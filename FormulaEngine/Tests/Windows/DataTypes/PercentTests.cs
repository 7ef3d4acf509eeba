/*
 * With a Percent result type, a plain number is read as a fraction, scaled by 100 and rounded to
 * the 2 allowed decimal places: 1.55555 becomes 155.555 and then 155.56.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.DataTypes
{
	public class PercentTests : BaseFormulaTest
	{
		protected override void Setup()
		{
			FormulaContext.FieldType = FormulaFieldType.Percent;
			FormulaContext.NumberOfDigitsBeforeDecimal = 3;
			FormulaContext.NumberOfDigitsAfterDecimal = 2;
		}

		[Theory]
		[InlineData("1", 100)]
		[InlineData("1.5", 150)]
		[InlineData("1.55555", 155.56)]
		[InlineData("-1.55555", -155.56)]
		void Tests(string formula, object expected)
		{
			var result = Evaluate(formula);
			Assert.Equal(expected, result);
		}

		[Fact]
		void ValueAboveIntRangeIsLong()
		{
			// 30000000 times 100 is 3000000000, above int.MaxValue 2147483647, so the result comes
			// back as a long; 16 digits before the decimal point leave room for its 10 digits.
			FormulaContext.NumberOfDigitsBeforeDecimal = 16;
			var result = Evaluate("30000000");
			Assert.Equal(3000000000L, result);
		}
	}
}
