/*
 * Covers adding and subtracting day counts on dates, the DATEVALUE and DATETIMEVALUE parsers and
 * TODAY(), with a Date result type. The fraction of a day is dropped rather than rounded,
 * impossible calendar dates produce an error, and a number minus a date is rejected.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
  public class DateArithmeticTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Date;
    }

    [Fact]
    void Test1()
    {
      // 6.9 + 0.2 is 7.1 days; the fraction is discarded, so 1 January plus 7 gives 8 January.
      var result = Evaluate("6.9 + 0.2 + DATE(2000,1,1)");
      Assert.Equal(new DateTime(2000, 1, 8), result);
    }

    [Fact]
    void Test2()
    {
      var result = Evaluate("6.9 + 0.2 + DATE(2000,1,1)");
      Assert.Equal(new DateTime(2000, 1, 8), result);
    }

    [Fact]
    void Test3()
    {
      var result = Evaluate("DATE(2000,1,8) - 5");
      Assert.Equal(new DateTime(2000, 1, 3), result);
    }

    [Fact]
    void Test4()
    {
      // 5.56 loses its fraction to 5, so 8 minus 5 is 3 January; rounding to 6 would give 2
      // January.
      var result = Evaluate("DATE(2000,1,8) - 5.56");
      Assert.Equal(new DateTime(2000, 1, 3), result);
    }

    [Fact]
    void Test4a()
    {
      // A negative fraction is also cut toward zero: -5.56 acts as -5.
      var result = Evaluate("(- 5.56) + DATE(2000,1,8)");
      Assert.Equal(new DateTime(2000, 1, 3), result);
    }

    [Fact]
    void Test5()
    {
      var result = Evaluate("DATE(2000,1,1) + 30");
      Assert.Equal(new DateTime(2000, 1, 31), result);
    }

    [Fact]
    void Test6()
    {
      // 2000 is a leap year, so February has 29 days: 1 February plus 28 is 29 February, and plus
      // 30 is 2 March.
      var result = Evaluate("DATE(2000,2,1) + 30");
      Assert.Equal(new DateTime(2000, 3, 2), result);
    }

    [Fact]
    void Test7()
    {
      // Subtracting a date from a plain number has no meaning, so the formula is invalid.
      var result = GetResult("5 - DATE(2000,1,8)");
      Assert.False(result.IsValid());
    }

    [Fact]
    void Test8()
    {
      var result = Evaluate("DATETIMEVALUE(\"2000-01-07 14:59:13\")");
      Assert.Equal(new DateTime(2000, 1, 7, 14, 59, 13), result);
    }

    [Fact]
    void Test9()
    {
      // 2001 is not a leap year, so 29 February fails to parse and sets Error.
      var result = GetResult("DATEVALUE(\"2001-02-29\")");
      Assert.NotNull(result.Error);
    }

    [Fact]
    void Test10()
    {
      var result = Evaluate("DATEVALUE(\"2001-02-27\")");
      Assert.Equal(new DateTime(2001, 2, 27), result);
    }

    [Fact]
    void Test11()
    {
      // DATEVALUE on a date-time keeps only the day, dropping 03:04.
      var result = Evaluate("DATEVALUE(DATETIMEVALUE(\"2000-01-07 03:04:00\"))");
      Assert.Equal(new DateTime(2000, 1, 7), result);
    }

    [Fact]
    void Test12()
    {
      var result = Evaluate("TODAY()");
      // TODAY() is compared against the UTC calendar day.
      var today = DateTime.UtcNow.Date;
      Assert.Equal(new DateTime(today.Year, today.Month, today.Day), result);
    }

    [Fact]
    void Test13()
    {
      var result = Evaluate("TODAY() + 1");
      var tomorrow = DateTime.UtcNow.Date.AddDays(1);
      Assert.Equal(new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day), result);
    }

    [Fact]
    void Test14()
    {
      var result = GetResult("DATETIMEVALUE(\"2001-02-29 12:00:00\")");
      Assert.NotNull(result.Error);
    }

    [Fact]
    void Test15()
    {
      var result = Evaluate("DATETIMEVALUE(DATE(2000,1,7))");
      Assert.Equal(new DateTime(2000, 1, 7), result);
    }
  }
}
