/*
 * Checks NULLVALUE and BLANKVALUE substitution under a Date result. Each formula supplies
 * StartDate + 5 as the fallback, and StartDate is 1 January 2000, so every test expects 6 January
 * 2000. The tests vary only the first argument: a null property, an empty-string property or the
 * NULL literal.
 */
using FormulaEngine.Engine;
using System;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class NullHandlingTest : BaseFormulaTest
    {
        [Fact]
        private void TestNullValue()
        {
            FormulaContext.FieldType = FormulaFieldType.Date;
            FormulaContext.SetProperty("Sample_Due_Date__c", null);
            FormulaContext.SetProperty("StartDate", new DateTime(2000, 1, 1));
            // The null property triggers the fallback, and adding the number 5 to a date adds five
            // days.
            var formula = "NULLVALUE(Sample_Due_Date__c, StartDate + 5)";
            var result = Evaluate(formula);
            var expected = new DateTime(2000, 1, 6);
            Assert.Equal(expected, result);
        }

        [Fact]
        private void TestBlankValue()
        {
            FormulaContext.FieldType = FormulaFieldType.Date;
            // An empty string counts as blank for BLANKVALUE, so the fallback is used.
            FormulaContext.SetProperty("Sample_Due_Date__c", "");
            FormulaContext.SetProperty("StartDate", new DateTime(2000, 1, 1));
            var formula = "BLANKVALUE(Sample_Due_Date__c, StartDate + 5)";
            var expected = new DateTime(2000, 1, 6);
            var result = Evaluate(formula);
            Assert.Equal(expected, result);
        }

        [Fact]
        private void TestNullValue2()
        {
            FormulaContext.FieldType = FormulaFieldType.Date;
            FormulaContext.SetProperty("StartDate", new DateTime(2000, 1, 1));
            // The literal NULL counts as blank as well.
            var formula = "BLANKVALUE(NULL, StartDate + 5)";
            var expected = new DateTime(2000, 1, 6);
            var result = Evaluate(formula);
            Assert.Equal(expected, result);
        }

        [Fact]
        private void TestBlankValueSpaces()
        {
            FormulaContext.FieldType = FormulaFieldType.Date;
            // BLANKVALUE also treats a null property as blank, just like NULLVALUE in the first
            // test.
            FormulaContext.SetProperty("Sample_Due_Date__c", null);
            FormulaContext.SetProperty("StartDate", new DateTime(2000, 1, 1));
            var formula = "BLANKVALUE(Sample_Due_Date__c, StartDate + 5)";
            var expected = new DateTime(2000, 1, 6);
            var result = Evaluate(formula);
            Assert.Equal(expected, result);
        }
    }
}
