/*
 * Checks degenerate formula text with BlankBehavior set to Unknown: an empty or null formula
 * evaluates to an empty string, and a lone "-" yields a result whose Error is an
 * InvalidFormulaError.
 */
using Xunit;
using FormulaEngine.Engine;
using FormulaEngine.Engine.Error;

namespace FormulaEngine.Tests.Windows
{
    public class FormulaTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            base.Setup();
            FormulaContext.BlankBehavior = BlankBehavior.Unknown;
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        private void Error_Test(string input)
        {
            object result = Evaluate(input);
            Assert.Equal(string.Empty, result);
        }

        [Theory]
        [InlineData("-")]
        private void Invalid_Formula_Test(string input)
        {
            Result result = GetResult(input);
            Assert.Equal(typeof(InvalidFormulaError), result.Error.GetType());
        }
    }
}
