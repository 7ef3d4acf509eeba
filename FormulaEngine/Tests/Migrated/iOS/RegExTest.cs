/*
 * Runs the RegEx function over pairs of pattern and text and expects a Boolean back. Setup selects
 * a Boolean field, so the match comes back as true or false. The rows expect the pattern to match
 * the whole text: D1234567X fails [A-Z]\d{7} even though its prefix matches, and an eighteen-digit
 * text fails a sixteen-digit alternative.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
    public class RegExTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
        }

        /// <summary>
        /// Each backslash in a pattern is written as four in C#, which becomes two in the formula
        /// text and one after the formula's own string unescaping, so \\\\d reaches the matcher as
        /// \d.
        /// </summary>
        [Theory]

        [InlineData("((?i)[ABCEGHJKLMNPRSTVXY]\\\\d[A-Z]?\\\\s?\\\\d[A-Z]\\\\d)", "L6L 4N8", true)]
        [InlineData("((?i)[ABCEGHJKLMNPRSTVXY]\\\\d[A-Z]?\\\\s?\\\\d[A-Z]\\\\d)", "94086", false)]
        [InlineData("\\\\d{5}(-\\\\d{4})?", "94086", true)]
        [InlineData("\\\\d{5}(-\\\\d{4})?", "94086-1711", true)]
        [InlineData("\\\\d{5}(-\\\\d{4})?", "L6L 4N8", false)]
        [InlineData("\\\\D*?(\\\\d\\\\D*?){10}", "(416) 555-0147", true)]
        [InlineData("\\\\D*?(\\\\d\\\\D*?){10}", "555-0147", false)]
        [InlineData("[A-Z]\\\\d{7}", "D1234567", true)]
        [InlineData("[A-Z]\\\\d{7}", "D1234567X", false)]
        [InlineData("[0-9]{3}-[0-9]{2}-[0-9]{4}", @"123-45-6789", true)]
        [InlineData("[0-9]{3}-[0-9]{2}-[0-9]{4}", @"123-456-789", false)]
        [InlineData("((\\\\d{4}-){3}\\\\d{4})|\\\\d{16}", @"1234-5678-9012-3456", true)]
        [InlineData("((\\\\d{4}-){3}\\\\d{4})|\\\\d{16}", @"1234567890123456", true)]
        [InlineData("((\\\\d{4}-){3}\\\\d{4})|\\\\d{16}", @"123456789012345600", false)]
        [InlineData("^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$", "123.234.123.234", true)]
        [InlineData("^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\\\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$", "256.234.123.234", false)]
        [InlineData("^(19[0-9][0-9]|2[0-9][0-9][0-9])$", "1949", true)]
        [InlineData("^(19[0-9][0-9]|2[0-9][0-9][0-9])$", "2017", true)]
        [InlineData("^(19[0-9][0-9]|2[0-9][0-9][0-9])$", "3535", false)]
        [InlineData("^(19[0-9][0-9]|2[0-9][0-9][0-9])$", "94086", false)]
        [InlineData("[^0-9!@#$%&*()？！，。、；：‘]*", "jordan", true)]
        [InlineData("[^0-9!@#$%&*()？！，。、；：‘]*", "sample", true)]
        [InlineData("[^0-9!@#$%&*()？！，。、；：‘]*", "T94086", false)]
        [InlineData("[^a-zA-Z]*", "5550147", true)]
        [InlineData("[^a-zA-Z]*", "555-0147", true)]
        [InlineData("[^a-zA-Z]*", "555-ABCD", false)]
        [InlineData("[0-9]{9}", "555010147", true)]
        [InlineData("[0-9]{9}", "5550-10147", false)]
        [InlineData("[0-9]{9}", "555a10147", false)]
        [InlineData("^.+@welvivex\\\\.(amer|global)$", "test@welvivex.amer", true)]
        [InlineData("^.+@welvivex\\\\.(amer|global)$", "test@welvivex.global", true)]
        [InlineData("^.+@welvivex\\\\.(amer|global)$", "@welvivex.global", false)]
        private void Tests(string pattern, string text, bool expected)
        {
            // The text comes first and the pattern second, and both are spliced between quotes
            // without escaping, so neither may contain a double quote.
            string formula = "RegEx(\"" + text + "\"" + ", " + "\"" + pattern + "\")";
            object actual = Evaluate(formula);
            Assert.Equal(expected, actual);
        }
    }
}
