/*
 * Checks FilterValidator.IsValidFor, which decides whether a candidate record for a lookup field
 * passes a reference filter. Each comparison reads a field on the candidate as its left side and
 * evaluates a formula over the edited record as its right side. Candidates are in-memory custom
 * objects, and the edited record offers Region__c as West. The tests trace comparisons,
 * combinators and blanks through these fixed values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using global::ViewModel.Validation;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models.Concrete;
using Xunit;

namespace SelreRia.Tests.ViewModel
{
    public class FilterValidatorTests
    {
        /// <summary>
        /// The record that the lookup points at: a custom object whose values live in memory.
        /// </summary>
        private static CxCustomObject Target(string section, string sortKey)
        {
            var record = new CxCustomObject(null);
            record.SetValue("SectionName", section);
            record.SetValue("SortKey", sortKey);
            return record;
        }

        /// <summary>
        /// The context of the lookup field: the record holding the lookup has a Region__c of "West".
        /// </summary>
        private static FormulaFieldContext Context()
        {
            // The lookup field itself. Formulas on the right side resolve names such as Region__c
            // through the RecordResolver dictionary.
            var field = new FieldInfo { Name = "Target__c", DataType = "reference" };
            return new FormulaFieldContext(field, new RecordResolver(new Dictionary<string, object> { { "Region__c", "West" } }));
        }

        private static ReferenceFilterNode Compare(string left, string op, string rightFormula)
        {
            // Left names a field on the candidate, and Right is formula text; the blank test
            // passes null here.
            return new ReferenceFilterNode { Left = left, Operator = op, Right = rightFormula };
        }

        private static Task<bool> Check(ReferenceFilterNode filter, CxCustomObject record)
        {
            return new FilterValidator(null, filter).IsValidFor(record, Context());
        }

        [Fact]
        public async Task EqualComparesTheRecordWithTheFormulaOverTheEditedRecord()
        {
            // Right is the formula Region__c, which gives West. The candidate's west passes, so
            // EQUAL ignores case.
            var filter = Compare("SectionName", "EQUAL", "Region__c");

            Assert.True(await Check(filter, Target("west", "1")));
            Assert.False(await Check(filter, Target("East", "1")));
        }

        [Fact]
        public async Task NumbersCompareAsNumbers()
        {
            var filter = Compare("SortKey", "GREATERTHAN", "10");

            // 20 passes and 9 fails against 10. Compared as text, 9 would pass, so the values are
            // compared as numbers.
            Assert.True(await Check(filter, Target("West", "20")));
            Assert.False(await Check(filter, Target("West", "9")));
        }

        [Fact]
        public async Task AndOrNotCombineTheirChildren()
        {
            var west = Compare("SectionName", "EQUAL", "\"West\"");
            var big = Compare("SortKey", "GREATERTHANOREQUAL", "100");
            // Combinator nodes use only Operator and Children, and NOT takes its single child.
            var and = new ReferenceFilterNode { Operator = "AND", Children = new[] { west, big } };
            var or = new ReferenceFilterNode { Operator = "OR", Children = new[] { west, big } };
            var not = new ReferenceFilterNode { Operator = "NOT", Children = new[] { west } };

            var westSmall = Target("West", "5");
            // For West and 5, west matches and big fails, so AND fails, OR passes and NOT fails. A
            // North candidate makes NOT pass.
            Assert.False(await Check(and, westSmall));
            Assert.True(await Check(or, westSmall));
            Assert.False(await Check(not, westSmall));
            Assert.True(await Check(and, Target("West", "100")));
            Assert.True(await Check(not, Target("North", "5")));
        }

        [Fact]
        public async Task TextOperatorsIgnoreCase()
        {
            var record = Target("North West", "1");

            // th w lies inside North West once case is ignored. BEGINSWITH West fails because the
            // text starts with North.
            Assert.True(await Check(Compare("SectionName", "CONTAINS", "\"th w\""), record));
            Assert.True(await Check(Compare("SectionName", "BEGINSWITH", "\"north\""), record));
            Assert.True(await Check(Compare("SectionName", "ENDSWITH", "\"WEST\""), record));
            Assert.False(await Check(Compare("SectionName", "BEGINSWITH", "\"West\""), record));
        }

        [Fact]
        public async Task EqualToBlankMatchesOnlyAnEmptyField()
        {
            var filter = Compare("SectionName", "EQUAL", null);

            // A null Right makes EQUAL pass only for an empty field, and NOTEQUAL pass for a
            // filled one.
            Assert.True(await Check(filter, Target(null, "1")));
            Assert.False(await Check(filter, Target("West", "1")));
            Assert.True(await Check(Compare("SectionName", "NOTEQUAL", null), Target("West", "1")));
        }

        [Fact]
        public async Task NoRecordPasses()
        {
            // With no candidate record, the filter passes.
            Assert.True(await Check(Compare("SectionName", "EQUAL", "\"West\""), null));
        }
    }
}
