/*
 * Checks arithmetic operators, unary minus, exponentiation and rounding to the configured decimal
 * places. These run under a Number result with 10 digits before and 3 after the decimal point. A
 * few text-function formulas follow under a Boolean result. Numeric results are cast to double
 * before comparison. Error cases are checked through GetResult and IsValid.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class MathTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsBeforeDecimal = 10;
            FormulaContext.NumberOfDigitsAfterDecimal = 3;
        }

        [Fact]
        private void TestMath1()
        {
            var formula = "2+2";
            var result = Evaluate(formula);
            // Unboxing with a cast needs the exact type, so Evaluate must return a boxed double
            // here; a boxed decimal or int would fail the cast.
            Assert.Equal(4.0, (double)result);
        }

        [Fact]
        private void TestMath2()
        {
            var formula = "2-2";
            var result = Evaluate(formula);
            Assert.Equal(0.0, (double)result);
        }

        [Fact]
        private void TestMath3()
        {
            // Unary minus binds to the first operand, so (-2) - 2 is -4.
            var formula = "-2-2";
            var result = Evaluate(formula);
            Assert.Equal(-4.0, (double)result);
        }

        [Fact]
        private void TestMath4()
        {
            var formula = "2*2";
            var result = Evaluate(formula);
            Assert.Equal(4.0, (double)result);
        }

        [Fact]
        private void TestMath5()
        {
            var formula = "2/2";
            var result = Evaluate(formula);
            Assert.Equal(1.0, (double)result);
        }

        [Fact]
        private void TestMath6()
        {
            var formula = "4^2";
            var result = Evaluate(formula);
            Assert.Equal(16.0, (double)result);
        }

        [Fact]
        private void TestMath7()
        {
            var formula = "-2";
            var result = Evaluate(formula);
            Assert.Equal(-2.0, (double)result);
        }

        [Fact]
        private void TestMath8()
        {
            // 8^-2 is 1/64 = 0.015625. With three decimal places it becomes 0.016, which shows
            // rounding rather than truncation; truncating would give 0.015.
            var formula = "8^-2";
            var result = Evaluate(formula);
            Assert.Equal(0.016, (double)result);
        }

        [Fact]
        private void TestMath81()
        {
            // Four decimal places turn 0.015625 into 0.0156.
            FormulaContext.NumberOfDigitsAfterDecimal = 4;
            var formula = "8^-2";
            var result = Evaluate(formula);
            Assert.Equal(0.0156, (double)result);
        }

        [Fact]
        private void TestMath9()
        {
            // Zero divided by zero must produce an error result, while 0/1 below is a valid 0.
            var formula = "0/0";
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestMath10()
        {
            var formula = "0/1";
            var result = Evaluate(formula);
            Assert.Equal(0.0, (double)result);
        }

        [Fact]
        private void TestMath11()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.SetProperty("SSN_custom_field__c", "123-323-1234");
            // The pattern needs three, three and four digits joined by hyphens, which 123-323-1234
            // matches.
            var formula = "REGEX( SSN_custom_field__c , \"[0-9]{3}-[0-9]{3}-[0-9]{4}\")";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void TestMath12()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.SetProperty("SSN_custom_field__c", "123-323-1234");
            var formula = "LEN(SSN_custom_field__c)";
            // LEN in a Boolean-typed formula is expected to produce an invalid result.
            Result result = GetResult(formula);
            Assert.False(result.IsValid());
        }

        [Fact]
        private void TestMath13()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.SetProperty("SSN_custom_field__c", "123-323-1234");
            var formula = "NOT(OR(LEN(SSN_custom_field__c) = 0, REGEX( SSN_custom_field__c , \"[0-9]{3}-[0-9]{3}-[0-9]{4}\")))";
            // Same expectation for the nested NOT(OR(...)) form that contains LEN.
            Result result = GetResult(formula);
            Assert.True(!result.IsValid());
        }

        [Fact]
        private void TestMath14()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.SetProperty("Restricted_Field__c", "");
            // The field is an empty string, so ISBLANK is true and its NOT is false. AND is
            // therefore false whatever the BEGINS checks give.
            var formula = "AND(NOT( ISBLANK( Restricted_Field__c)),    NOT( BEGINS( Restricted_Field__c, \"A\")),    NOT(BEGINS( Restricted_Field__c, \"B\")),    NOT(BEGINS( Restricted_Field__c, \"C\")))";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }
    }
}
