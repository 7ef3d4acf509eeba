/*
 * Exercises date functions and date arithmetic. Each test sets the result field type on
 * FormulaContext, optionally stores DateTime properties, and compares Evaluate output with values
 * computed in .NET. Date-typed tests cast the result to DateTime. Number-typed tests use zero
 * decimal places because day counts, months, days and years are whole numbers. Several tests read
 * the current UTC date, so their expected values depend on the day they run.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class DateArithmeticTest : BaseFormulaTest
    {
        [Fact]
        private void Test1()
        {
            FormulaContext.FieldType = FormulaFieldType.Date;
            var formula = "Now()";
            var utcNow = DateTime.Now;
            // Subtracting Ticks modulo TicksPerSecond drops the sub-second part, so 12:00:00.734
            // becomes 12:00:00. This lets two readings taken milliseconds apart compare equal. The
            // utcNow variable holds local time from DateTime.Now.
            var expected = utcNow.AddTicks(-(utcNow.Ticks % TimeSpan.TicksPerSecond));
            var actual = (DateTime)Evaluate(formula);
            var resultDateTicksTrimmed = actual.AddTicks(-(actual.Ticks % TimeSpan.TicksPerSecond));
            Assert.Equal(expected, resultDateTicksTrimmed);
        }

        [Fact]
        private void TestToday()
        {
            FormulaContext.FieldType = FormulaFieldType.Date;
            var formula = "Today() + 1";
            // Today() plus 1 is expected to be tomorrow's UTC date at midnight, so the added
            // number counts as whole days.
            var expected = DateTime.UtcNow.Date.AddDays(1);
            var actual = (DateTime)Evaluate(formula);
            Assert.Equal(expected, actual);
        }

        [Fact]
        private void Test2()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            DateTime now = DateTime.UtcNow.Date;
            // Mixed-case MoNth, like lower-case year below, expects function names to resolve
            // regardless of letter case.
            var formula = "MoNth(Today())";
            var result = Evaluate(formula);
            Assert.Equal(now.Month, result);
        }

        [Fact]
        private void Test3()
        {
            DateTime now = DateTime.UtcNow.Date;
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            var formula = "Day(Today())";
            var result = Evaluate(formula);
            Assert.Equal(now.Day, result);
        }

        [Fact]
        private void Test4()
        {
            DateTime now = DateTime.UtcNow.Date;
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            var formula = "year(Today())";
            var result = Evaluate(formula);
            Assert.Equal(now.Year, result);
        }

        [Fact]
        private void Test42()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            DateTime now = new DateTime(2019, 4, 16);
            // A DateTime stored under the name Date is read back as a field identifier in
            // year(Date), giving 2019.
            FormulaContext.SetProperty("Date", now);
            var formula = "year(Date)";
            var result = Evaluate(formula);
            Assert.Equal(now.Year, result);
        }

        [Fact]
        private void Test5()
        {
            FormulaContext.FieldType = FormulaFieldType.Date;
            var date = new DateTime(2000, 1, 7, 3, 4, 0);
            var formula = "DATETIMEVALUE(\"2000-01-07 03:04:00\")";
            var result = Evaluate(formula);
            Assert.Equal(date, result);
        }

        [Fact]
        private void Test6()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            // Subtracting two dates yields a day count: 7 January minus 2 January gives 5.
            var formula = "DATE(2000, 1, 7)-DATE(2000, 1, 2)";
            var result = Evaluate(formula);
            Assert.Equal(5, result);
        }

        [Fact]
        private void TestMod()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            DateTime mydate = new DateTime(2000, 1, 10);
            FormulaContext.SetProperty("Date_Test__c", mydate);
            // 10 January minus 7 January is 3 days, and MOD(3, 7) is 3.
            var formula = "MOD(Date_Test__c  - DATE(2000, 1, 7), 7)";
            var result = Evaluate(formula);
            Assert.Equal(3, result);
        }

        [Fact]
        private void TestModDateTime()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            DateTime mydate = new DateTime(2000, 1, 10);
            FormulaContext.SetProperty("Date_Test__c", mydate);
            var formula = "MOD(Date_Test__c  - DATE(2000, 1, 7), 7)";
            var result = Evaluate(formula);
            Assert.Equal(3, result);
        }

        [Fact]
        private void TestCaseModDateTime()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            DateTime mydate = new DateTime(2000, 1, 10);
            FormulaContext.SetProperty("My_Date__c", mydate);
            // From 7 January 1900 to 10 January 2000 is 36527 days: 100 years of 365 days, plus 24
            // leap days, plus 3. 36527 mod 7 is 1. CASE maps remainders 0 and 6 to 0 and anything
            // else to 1, so the comparison with 1 is true.
            var formula = "CASE(MOD(My_Date__c - DATE(1900, 1, 7), 7), 0, 0, 6, 0, 1) = 1";
            var result = Evaluate(formula);
            Assert.Equal(true, result);
        }

        [Fact]
        private void TestDateComparison()
        {
            DateTime now = DateTime.UtcNow.Date;
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            FormulaContext.SetProperty("CloseDate", now);
            // CloseDate equals today's UTC date, so strict greater-than is false.
            var formula = "CloseDate > TODAY()";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }

        [Fact]
        private void TestDateComparisonNullDate()
        {
            FormulaContext.FieldType = FormulaFieldType.Boolean;
            // With CloseDate stored as null, the comparison is still expected to give false rather
            // than an error.
            FormulaContext.SetProperty("CloseDate", null);
            var formula = "CloseDate > TODAY()";
            var result = Evaluate(formula);
            Assert.Equal(false, result);
        }
    }
}
