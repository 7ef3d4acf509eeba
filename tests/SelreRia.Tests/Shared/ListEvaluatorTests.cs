/*
 * Checks ListEvaluator.EvaluateFilter, which decides whether one JSON record passes a filter tree.
 * It uses the field types from a fixed Opportunity metadata object and a current-user reference
 * given to the evaluator. One test parses a list configuration and runs each filter over three
 * records. The others build a single equal or range filter from inline JSON and check the answer
 * for each case.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Pioneer;
using Xunit;

namespace SelreRia.Tests.Shared
{
    public class ListEvaluatorTests
    {
        /// <summary>
        /// Field types decide how equal compares values, so each field a case touches must be
        /// declared here with its DataType. Booleans, currency, percent, strings and references are
        /// each compared in their own way.
        /// </summary>
        private static readonly MetadataObject Opportunity = new MetadataObject
        {
            Fields = new Dictionary<string, FieldInfo>
            {
                ["OwnerId"] = new FieldInfo { Name = "OwnerId", DataType = "reference", RelationshipName = "Owner" },
                ["OwnerId_velririx"] = new FieldInfo { Name = "OwnerId_velririx", DataType = "reference", RelationshipName = "Owner" },
                ["Name"] = new FieldInfo { Name = "Name", DataType = "string" },
                ["StageName"] = new FieldInfo { Name = "StageName", DataType = "picklist" },
                ["IsClosed"] = new FieldInfo { Name = "IsClosed", DataType = "boolean" },
                ["Amount"] = new FieldInfo { Name = "Amount", DataType = "currency" },
                ["Probability"] = new FieldInfo { Name = "Probability", DataType = "percent" },
            },
        };

        /// <summary>
        /// The reference that current_salesforce_user is matched against: a record counts as owned
        /// by the current user when its owner reference carries the identifier 1-005A.
        /// </summary>
        private readonly ListEvaluator _evaluator = new ListEvaluator(new AmoReference { Type = "User", Identifier = "1-005A" });

        [Fact]
        public void ConfiguredListsDecideMembership()
        {
            var config = JObject.Parse(@"{ 'type': 'Opportunity', 'list_filters': [
                { 'id': 'my_open', 'filter': { 'rule': 'and', 'children': [
                    { 'rule': 'equal', 'field': 'OwnerId', 'special_value': 'current_salesforce_user' },
                    { 'rule': 'not', 'child': { 'rule': 'equal', 'field': 'IsClosed', 'value': true } } ] } },
                { 'id': 'big', 'filter': { 'rule': 'range', 'field': 'Amount', 'min_value': '1000' } },
                { 'id': 'early', 'filter': { 'rule': 'or', 'children': [
                    { 'rule': 'equal', 'field': 'StageName', 'value': 'Prospecting' },
                    { 'rule': 'equal', 'field': 'StageName', 'value': 'Qualification' } ] } }
            ] }").ToObject<StandardObjectConfig>();

            // Runs every configured filter over one record and returns the answers in list_filters
            // order: my_open, big, early.
            bool[] Lists(string data) => config.ListFilters
                .Select(list => _evaluator.EvaluateFilter(list.Filter, Opportunity, JObject.Parse(data)))
                .ToArray();

            Assert.Equal(new[] { true, true, true }, Lists("{ 'OwnerId_velririx': { 'type': 'User', 'identifier': '1-005A' }, 'IsClosed': false, 'Amount': 5000, 'StageName': 'Prospecting' }"));
            // The record is closed, so my_open fails. Amount 1000 equals min_value, which shows
            // the lower bound is inclusive. Qualification matches the second branch of the or.
            Assert.Equal(new[] { false, true, true }, Lists("{ 'OwnerId_velririx': { 'type': 'User', 'identifier': '1-005A' }, 'IsClosed': true, 'Amount': 1000, 'StageName': 'Qualification' }"));
            // Another owner identifier, an Amount just under the bound and a stage outside both
            // branches, so no list matches.
            Assert.Equal(new[] { false, false, false }, Lists("{ 'OwnerId_velririx': { 'type': 'User', 'identifier': '1-005B' }, 'IsClosed': false, 'Amount': 999.99, 'StageName': 'Closed Won' }"));
        }

        /// <summary>
        /// Booleans accept 1 as true. Currency compares by number, so 1000.00 equals 1000. Percent
        /// matches 12.50001 to 12.5, so it is not exact. An empty or null value matches a missing
        /// or empty field. Strings are case-sensitive. A current-user match needs a reference
        /// object with type and identifier, while a plain value is compared with the reference's
        /// identifier.
        /// </summary>
        [Theory]
        [InlineData("{ 'field': 'IsClosed', 'value': true }", "{ 'IsClosed': 1 }", true)]
        [InlineData("{ 'field': 'IsClosed', 'value': false }", "{ 'IsClosed': 'true' }", false)]
        [InlineData("{ 'field': 'Amount', 'value': '1000.00' }", "{ 'Amount': 1000 }", true)]
        [InlineData("{ 'field': 'Amount', 'value': '1000.01' }", "{ 'Amount': 1000 }", false)]
        [InlineData("{ 'field': 'Probability', 'value': '12.5' }", "{ 'Probability': 12.50001 }", true)]
        [InlineData("{ 'field': 'Name', 'value': '' }", "{ }", true)]
        [InlineData("{ 'field': 'Name', 'value': null }", "{ 'Name': '' }", true)]
        [InlineData("{ 'field': 'Name', 'value': 'Acme' }", "{ }", false)]
        [InlineData("{ 'field': 'Name', 'value': 'Acme' }", "{ 'Name': 'acme' }", false)]
        [InlineData("{ 'field': 'OwnerId', 'special_value': 'current_salesforce_user' }", "{ 'OwnerId_velririx': '1-005A' }", false)]
        [InlineData("{ 'field': 'OwnerId', 'value': '1-005A' }", "{ 'OwnerId_velririx': { 'type': 'User', 'identifier': '1-005A' } }", true)]
        public void EqualFilterComparesByFieldType(string filter, string data, bool expected)
        {
            var equal = JObject.Parse(filter);
            // The cases leave out the rule, so each one is turned into an equal filter before it
            // is deserialized.
            equal["rule"] = "equal";

            Assert.Equal(expected, _evaluator.EvaluateFilter(equal.ToObject<Filter>(), Opportunity, JObject.Parse(data)));
        }

        /// <summary>
        /// Both bounds are inclusive, as 20 passes 10 to 20. A missing Amount fails a lower bound
        /// but passes when only an upper bound is set.
        /// </summary>
        [Theory]
        [InlineData("{ 'min_value': '10', 'max_value': '20' }", "{ 'Amount': 20 }", true)]
        [InlineData("{ 'min_value': '10', 'max_value': '20' }", "{ 'Amount': 20.5 }", false)]
        [InlineData("{ 'min_value': '10' }", "{ 'Amount': 9 }", false)]
        [InlineData("{ 'min_value': '10' }", "{ }", false)]
        [InlineData("{ 'max_value': '20' }", "{ }", true)]
        public void RangeFilterBoundsNumbers(string bounds, string data, bool expected)
        {
            var range = JObject.Parse(bounds);
            // Rule and field are fixed here, so each case supplies only its bounds, given as
            // strings.
            range["rule"] = "range";
            range["field"] = "Amount";

            Assert.Equal(expected, _evaluator.EvaluateFilter(range.ToObject<Filter>(), Opportunity, JObject.Parse(data)));
        }
    }
}
