/*
 * Evaluates & concatenation of quoted literals and of text properties set in Setup, with and
 * without spaces around the operator. A name that was never set, such as T, adds nothing to the
 * result. A property that holds digits, such as "100", is joined as text.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class ConcatenationExpressionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.SetProperty("Trip_Name__c", "Redwood City");
            FormulaContext.SetProperty("ExpenseNum__c", "100");
            FormulaContext.SetProperty("S", "Hello");
        }

        [Theory]
        [InlineData("\"abc\" & \"def\" & S", "abcdefHello")]
        [InlineData("\"abc\" & \"def\" & T", "abcdef")]
        private void TestConcatenation(string formula, string expectedResult)
        {

            object actual1 = Evaluate(formula);
            Assert.Equal(expectedResult, actual1);
        }

        [Theory]
        [InlineData("\"Hello\"&\"World\"", "HelloWorld")]
        [InlineData("\"Welcome,\"&\" Hello\"&\" World\"", "Welcome, Hello World")]
        private void TestStringString(string formula, string expectedResult)
        {
            object actual = Evaluate(formula);
            Assert.Equal(expectedResult, actual);
        }

        [Fact]
        private void TestStringConcat()
        {
            // Literals and properties can alternate freely in a chain of three & operators.
            string formula = "\"Expense-\" & Trip_Name__c & \"-\" & ExpenseNum__c";
            object actual = Evaluate(formula);
            Assert.Equal("Expense-Redwood City-100", actual);
        }
    }
}
