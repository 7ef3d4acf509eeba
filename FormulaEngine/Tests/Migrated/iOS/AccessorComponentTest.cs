/*
 * Checks how a named field's value reaches formulas through FormulaContext: SetProperty supplies
 * the value, and SetFieldBehavior chooses what a null becomes (blank, false or zero) before
 * ISNULL, ISBLANK or a comparison sees it. Each test wraps the check in an IF that maps it to true
 * or false.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.iOS
{
  public class AccessorComponentTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      // Every formula here ends in IF(..., true, false), so the result type is Boolean for the
      // whole class.
      FormulaContext.FieldType = FormulaFieldType.Boolean;
    }

    [Fact]
    void Test1()
    {
      FormulaContext.SetProperty("TextFormulaField", "text");
      var result = Evaluate("IF(ISNULL(TextFormulaField), true, false)");
      Assert.Equal(false, result);
    }

    [Fact]
    void Test2()
    {
      FormulaContext.SetFieldBehavior("TextFormulaField", BlankBehavior.TreatAsBlank);
      FormulaContext.SetProperty("TextFormulaField", null);
      var result = Evaluate("IF(ISBLANK(TextFormulaField), true, false)");
      Assert.Equal(true, result);
    }

    [Fact]
    void Test3()
    {
      // The four-letter text "null" is an ordinary string, so ISNULL still reports false.
      FormulaContext.SetProperty("TextFormulaField", "null");
      var result = Evaluate("IF(ISNULL(TextFormulaField), true, false)");
      Assert.Equal(false, result);
    }

    [Fact]
    void Test4()
    {
      FormulaContext.SetFieldBehavior("BooleanField", BlankBehavior.TreatAsFalse);
      FormulaContext.SetProperty("BooleanField", null);
      // With TreatAsFalse the null value compares equal to false, so the IF takes its true branch.
      var result = Evaluate("IF(BooleanField == false, true, false)");
      Assert.Equal(true, result);
    }

    [Fact]
    void Test5()
    {
      FormulaContext.SetFieldBehavior("NumberField", BlankBehavior.TreatAsZero);
      FormulaContext.SetProperty("NumberField", null);
      var result = Evaluate("IF(NumberField == 0, true, false)");
      Assert.Equal(true, result);
    }

    [Fact]
    void Test6()
    {
      FormulaContext.SetFieldBehavior("NumberField", BlankBehavior.TreatAsZero);
      FormulaContext.SetProperty("NumberField", null);
      // Under TreatAsZero the null reads as 0, so <> 0 fails and the IF yields false.
      var result = Evaluate("IF(NumberField <> 0, true, false)");
      Assert.Equal(false, result);
    }
  }
}
