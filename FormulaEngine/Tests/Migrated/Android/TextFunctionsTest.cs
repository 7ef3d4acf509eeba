/*
 * Checks BEGINS, CONTAINS, REGEX and LEN on literal strings and on a property named SSN. Setup
 * chooses a Boolean result and Create mode. Value cases compare Evaluate output with true or
 * false. Cases where SSN is null, or where LEN is used, expect GetResult to report an invalid
 * result instead.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class TextFunctionsTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.Mode = Mode.Create;
        }

        [Fact]
        private void Test1()
        {
        }

        [Fact]
        private void Test2()
        {
        }

        [Fact]
        private void Test3()
        {
            var formula = "BEGINS(\"abcdefghijk\",\"abc\")";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void Test3a()
        {
            var formula = "BEGINS(\"abcdefghijk\",\"xyz\")";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }

        [Fact]
        private void Test3b()
        {
            // A single space is not a prefix of the text, so BEGINS is false. This also shows the
            // space is not trimmed away.
            var formula = "BEGINS(\"abcdefghijk\",\" \")";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }

        [Fact]
        private void Test4()
        {
            // efg occurs in the middle of the text, so CONTAINS is true.
            var formula = "CONTAINS(\"abcdefghijk\",\"efg\")";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void Test4a()
        {
            var formula = "CONTAINS(\"abcdefghijk\",\"xyz\")";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }

        [Fact]
        private void TestRegexValid()
        {
            FormulaContext.SetProperty("SSN", "123-12-1234");
            // The pattern requires groups of 3, 2 and 4 digits, which 123-12-1234 matches.
            var formula = "REGEX(SSN, \"[0-9]{3}-[0-9]{2}-[0-9]{4}\")";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void TestRegexInvalid()
        {
            // The middle group 100 has three digits where the pattern allows two, so the match
            // fails.
            FormulaContext.SetProperty("SSN", "123-100-1234");
            var formula = "REGEX(SSN, \"[0-9]{3}-[0-9]{2}-[0-9]{4}\")";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }

        [Fact]
        private void TestRegexInvalid1()
        {
            // A null SSN passed to REGEX must give an error result, not false.
            FormulaContext.SetProperty("SSN", null);
            var formula = "REGEX(SSN, \"[0-9]{3}-[0-9]{2}-[0-9]{4}\")";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestRegexInvalid2()
        {
            FormulaContext.SetProperty("SSN", null);
            var formula = "Len(SSN) = 0";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestRegexInvalid3()
        {
            FormulaContext.SetProperty("SSN", null);
            // The error from the inner calls on the null SSN is expected to carry through the
            // outer NOT(OR(...)).
            var formula = "Not(OR(Len(SSN) = 0, REGEX(SSN, \"[0-9]{3}-[0-9]{2}-[0-9]{4}\")))";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestLen()
        {
            // Even with a Number result type, LEN on a text property is expected to be invalid, as
            // in the Boolean-typed LEN cases.
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.SetProperty("SSN", "123-123-1231");
            var formula = "Len(SSN)";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }
    }
}
