/*
 * RegEx returns true only when the pattern matches the whole text, not just part of it: "peaks"
 * fails "pe.k", and "red bouncy balls" fails "red (bouncy )ball". A dot matches any single
 * character except a newline. The cases run from single characters and character classes through
 * optional groups and counted repeats to email, ZIP code, SSN and phone formats, and a malformed
 * pattern makes the formula invalid.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Functions
{
  public class RegExTest : BaseFormulaTest
  {
		/// <summary>
		/// Matches an empty string, since the whole pattern is optional, or a ten-digit number
		/// whose first and fourth digits are 2 to 9. The number may be written as (NNN) with an
		/// optional space then NNN-NNNN, as three dashed or dotted groups, or as ten plain digits.
		/// A leading +1 does not match.
		/// </summary>
		const string UsPhoneRegex = @"((\([2-9]\d{2}\) ?[2-9]\d{2}-\d{4})|(([2-9][0-9]{2}-){2}\d{4})|(([2-9][0-9]{2}\.){2}\d{4})|([2-9]\d{2}){2}\d{4})?";

    protected override void Setup()
    {
      // RegEx yields a Boolean, so every case expects true or false.
      FormulaContext.FieldType = FormulaFieldType.Boolean;
    }

    [Theory]
		[InlineData("x", "x", true)]
		[InlineData("x", "y", false)]
		[InlineData("Alice", "Alice", true)]
		[InlineData("Alice", "alice", false)]
		[InlineData("[af2]", "a", true)]
		[InlineData("[af2]", "f", true)]
		[InlineData("[af2]", "2", true)]
		[InlineData("[af2]", "b", false)]
		[InlineData("[a-dA-D]", "b", true)]
		[InlineData("[a-dA-D]", "f", false)]
		[InlineData("[a-dA-D]", "D", true)]
		[InlineData("[a-dA-D]", "E", false)]
		[InlineData("[^abc]", "a", false)]
		[InlineData("[^abc]", "d", true)]
		[InlineData("red (bouncy )ball", "red bouncy ball", true)]
		[InlineData("red (bouncy )ball", "red bouncy balls", false)]
		[InlineData("pe.k", "pek", false)]
		[InlineData("pe.k", "pe\nk", false)]
		[InlineData("pe.k", "peak", true)]
		[InlineData("pe.k", "peek", true)]
		[InlineData("pe.k", "pe2k", true)]
		[InlineData("pe.k", "peaks", false)]
		[InlineData("pe.k", "peaak", false)]
		[InlineData("goat(ee)?", "goat", true)]
		[InlineData("goat(ee)?", "goatee", true)]
		[InlineData("goat(ee)?", "goateeee", false)]
		[InlineData("red (bouncy )?ball", "red bouncy ball", true)]
		[InlineData("red (bouncy )?ball", "red ball", true)]
		[InlineData("tiger9*", "tiger", true)]
		[InlineData("tiger9*", "tiger9", true)]
		[InlineData("tiger9*", "tiger99", true)]
		[InlineData("tiger9*", "tiger999", true)]
		[InlineData("(lily)+", "lily", true)]
		[InlineData("(lily)+", "lilylily", true)]
		[InlineData("(lily)+", "lilylil", false)]
		[InlineData("(boo){2}", "boo", false)]
		[InlineData("(boo){2}", "booboo", true)]
		[InlineData("(boo){2}", "boobooboo", false)]
		[InlineData("7{2}", "7", false)]
		[InlineData("7{2}", "77", true)]
		[InlineData("7{2}", "777", false)]
		[InlineData("(xo){3,4}", "xoxo", false)]
		[InlineData("(xo){3,4}", "xoxoxo", true)]
		[InlineData("(xo){3,4}", "xoxoxoxo", true)]
		[InlineData("(xo){3,4}", "xoxoxoxoxo", false)]
		[InlineData(@"([A-Z]\d{7})?", "", true)]
		[InlineData(@"([A-Z]\d{7})?", "C7768934", true)]
    [InlineData(@"([A-Z]\d{7})?", "AC7768934", false)]
    [InlineData(@"(((\d{4}-){3}\d{4})|\d{16})?", "", true)] 
    [InlineData(@"(((\d{4}-){3}\d{4})|\d{16})?", "1234-1234-1234-1234", true)]
    [InlineData(@"(((\d{4}-){3}\d{4})|\d{16})?", "1234123412341234", true)]
		[InlineData(@"^[a-zA-Z0-9_!#$%&'*+/=?`{|}~^.-]+@[a-zA-Z0-9.-]+$", "a@b", true)] // Email address
    [InlineData(@"^[a-zA-Z0-9_!#$%&'*+/=?`{|}~^.-]+@[a-zA-Z0-9.-]+$", "a@b.com", true)]
		[InlineData(@"[1-9][0-9]{2,4}", "99", false)] // US ZIP code
    [InlineData(@"[1-9][0-9]{2,4}", "100", true)]
    [InlineData(@"[1-9][0-9]{2,4}", "99999", true)]
    [InlineData(@"[1-9][0-9]{2,4}", "100000", false)]
    [InlineData(@"\d{5}(-\d{4})?", "", false)] // US zip code with plus 4
		[InlineData(@"\d{5}(-\d{4})?", "12345", true)]
		[InlineData(@"\d{5}(-\d{4})?", "12345-1234", true)]
		[InlineData(@"((\d{3}-\d{2}-\d{4})|\d{9})?", "", true)] // SSN
		[InlineData(@"((\d{3}-\d{2}-\d{4})|\d{9})?", "123121234", true)]
    [InlineData(@"((\d{3}-\d{2}-\d{4})|\d{9})?", "123-12-1234", true)]
    [InlineData(UsPhoneRegex, "", true)]  // US phone number
    [InlineData(UsPhoneRegex, "2234567890", true)]
    [InlineData(UsPhoneRegex, "223.456.7890", true)]
    [InlineData(UsPhoneRegex, "223-456-7890", true)]
    [InlineData(UsPhoneRegex, "(223)456-7890", true)]
    [InlineData(UsPhoneRegex, "(223) 456-7890", true)]
    [InlineData(UsPhoneRegex, "+1 (223) 456-7890", false)]
    void Tests(string pattern, string text, bool expected)
    {
      // String.Format places the text ({1}) first and the pattern ({0}) second, matching
      // RegEx(text, pattern). Both are inserted between quotes without escaping, so no case may
      // contain a double quote.
      var formula = String.Format("RegEx(\"{1}\", \"{0}\")", pattern, text);
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }

    [Fact]
    void MalformedPatternIsError()
    {
      // An unclosed [ is not a usable pattern, and the result is expected to be invalid rather
      // than false.
      var result = GetResult("REGEX(\"x\", \"[\")");
      Assert.False(result.IsValid());
    }
  }
}
