/*
 * Tests ValidationEngine against rules built from metadata rule objects and a RecordResolver that
 * serves fixed field values. A rule whose error formula evaluates to true is reported in Errors as
 * a pair of display field and message. A false formula reports nothing. A rule without a display
 * field is counted only when HasErrors is asked to include top-level errors. The last test checks
 * that a sync error without a code keeps the server's message with its HTML entities decoded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using global::ViewModel.Detail;
using global::ViewModel.Validation;
using Xunit;

namespace SelreRia.Tests.ViewModel
{
    public class ValidationEngineTests
    {
        /// <summary>
        /// Wraps a metadata rule through ValidationRule.From; displayField may be a plain field
        /// name, one qualified by an object name, or null.
        /// </summary>
        private static ValidationRule Rule(string name, string formula, string message, string displayField)
        {
            return ValidationRule.From(new global::Shared.Metadata.ValidationRule
            {
                Name = name,
                ErrorConditionFormula = formula,
                ErrorMessage = message,
                ErrorDisplayField = displayField
            });
        }

        /// <summary>
        /// The record dictionary becomes the formula engine's field source, and the last two
        /// constructor arguments are passed as null.
        /// </summary>
        private static ValidationEngine Engine(Dictionary<string, object> record, params ValidationRule[] rules)
        {
            return new ValidationEngine(rules, new RecordResolver(record), null, null);
        }

        [Fact]
        public async Task BrokenRuleIsKeptUnderTheFieldItNames()
        {
            var engine = Engine(new Dictionary<string, object> { { "Amount__c", 150m } },
                Rule("MaxAmount", "Amount__c > 100", "Too much", "Opportunity.Amount__c"));

            Assert.True(await engine.HasErrors());
            // The display field "Opportunity.Amount__c" is reported as "Amount__c", so the part up
            // to the dot is dropped from the error key.
            Assert.Equal(new[] { new KeyValuePair<string, string>("Amount__c", "Too much") }, engine.Errors);
        }

        [Fact]
        public async Task RuleWhoseFormulaIsFalsePasses()
        {
            var engine = Engine(new Dictionary<string, object> { { "Amount__c", 50m } },
                Rule("MaxAmount", "Amount__c > 100", "Too much", "Opportunity.Amount__c"));

            Assert.False(await engine.HasErrors());
            Assert.Empty(engine.Errors);
        }

        [Fact]
        public async Task OnlyTheBrokenRulesAreReported()
        {
            // Amount__c 150 breaks MaxAmount, while StageName "Closed" makes the Stage formula
            // false, so only one error is expected.
            var engine = Engine(new Dictionary<string, object> { { "Amount__c", 150m }, { "StageName", "Closed" } },
                Rule("MaxAmount", "Amount__c > 100", "Too much", "Amount__c"),
                Rule("Stage", "StageName = \"Open\"", "Not open", "StageName"));

            Assert.True(await engine.HasErrors());
            Assert.Equal(new[] { new KeyValuePair<string, string>("Amount__c", "Too much") }, engine.Errors);
        }

        [Fact]
        public async Task RuleWithoutFieldCountsOnlyWhenTopErrorsAreShown()
        {
            var engine = Engine(new Dictionary<string, object> { { "Amount__c", 150m } },
                Rule("MaxAmount", "Amount__c > 100", "Too much", null));

            // Without the flag, the rule with no display field is ignored; with it, the error is
            // kept under an empty-string key.
            Assert.False(await engine.HasErrors(false));
            Assert.True(await engine.HasErrors(true));
            Assert.Equal(new[] { new KeyValuePair<string, string>(string.Empty, "Too much") }, engine.Errors);
        }

        [Fact]
        public void SyncErrorWithoutCodeKeepsTheServerMessage()
        {
            var metadata = new global::Shared.Metadata.MetadataObject { Fields = new Dictionary<string, global::Shared.Metadata.FieldInfo>() };

            // With a null error code, the result is the given message with "&lt;" decoded to "<",
            // unchanged otherwise.
            Assert.Equal("Amount < 0", SyncStatusHelper.ReBuildSyncErrorMessage(null, "Amount &lt; 0", new[] { "Amount__c" }, metadata, "Salesforce"));
        }
    }
}
