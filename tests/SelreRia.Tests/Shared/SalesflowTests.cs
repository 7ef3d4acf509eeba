/*
 * Checks salesflow rules and actions against a context chain: a root list context for Opportunity
 * and, under it, a viewed context holding one Opportunity record. SalesflowRule.From turns rule
 * JSON into a rule whose Evaluate returns the matching context and a match flag.
 * SalesflowManager.GetActions filters the actions in the CustomActionsStore by their rules. Rules
 * read field metadata and custom actions through the ServiceInteractionsDouble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Metadata;
using Shared.Models.Model;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Formula;
using Shared.Salesflow.Rule;
using Xunit;
using Mode = Shared.Salesflow.Context.Mode;
using ModelObject = Shared.Salesflow.Context.ModelObject;

namespace SelreRia.Tests.Shared
{
    public class SalesflowTests
    {
        /// <summary>
        /// A basic rule matching a viewed Opportunity, left without its closing brace so each use
        /// can add properties such as minCount or formula before closing it.
        /// </summary>
        private const string ViewedOpportunity = "{'type':'basic','modes':['viewed'],'modelTypes':{'mode':'whitelist','list':['Opportunity']}";

        /// <summary>
        /// Formulas read Amount and StageName through this metadata. The referenceField case names
        /// Deal__c, and for it this object offers Deal__c_velririx, a reference to Opportunity.
        /// </summary>
        private readonly ServiceInteractionsDouble _services = new ServiceInteractionsDouble(new Dictionary<string, MetadataObject>
        {
            ["Opportunity"] = new MetadataObject
            {
                Fields = new Dictionary<string, FieldInfo>
                {
                    ["Amount"] = new FieldInfo { Name = "Amount", DataType = "currency", Precision = 18, Scale = 2 },
                    ["StageName"] = new FieldInfo { Name = "StageName", DataType = "picklist" },
                    ["Deal__c_velririx"] = new FieldInfo { Name = "Deal__c_velririx", DataType = "reference", ReferenceTo = new List<string> { "Opportunity" } },
                },
            },
        });

        private readonly SalesflowContext _list;
        private readonly SalesflowContext _viewed;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets fresh contexts and a fresh
        /// custom actions store.
        /// </summary>
        public SalesflowTests()
        {
            var opportunity = new Opportunity();
            opportunity.FromJson(JObject.Parse("{'id':'1-006A','data':{'Amount':5000,'StageName':'Prospecting'}}"));
            _list = new SalesflowContext(null, Mode.List, new List<string> { "Opportunity" });
            // The viewed context's parent is the list context. Cases that use minCount or
            // sequential depend on this single chain, with the list context first.
            _viewed = new SalesflowContext(_list, Mode.Viewed, new ModelObject(opportunity));
        }

        [Fact]
        public void CustomizationActionsAreKeptOrDroppedByTheirRules()
        {
            // One pinned action has no rule, and the sales_flow actions have rules and formulas
            // that decide whether they are kept. In the verbatim string a doubled quote is one
            // quote, so the after-list formula is the string literal follow_up.
            _services.CustomActionsStore.Update(JObject.Parse(@"{
                'pin_menu': [ { 'id': 'pinned', 'type': 'view', 'label': 'Pinned', 'modelType': 'Opportunity' } ],
                'sales_flow': [
                    { 'id': 'big', 'type': 'view', 'label': 'Big', 'modelType': 'Opportunity', 'rule': " + ViewedOpportunity + @", 'formula': 'Amount > 1000' } },
                    { 'id': 'small', 'type': 'view', 'label': 'Small', 'modelType': 'Opportunity', 'rule': " + ViewedOpportunity + @", 'formula': 'Amount < 1000' } },
                    { 'id': 'after-list', 'type': 'assistant', 'label': 'Follow up', 'values': [ { 'key': 'intent', 'formula': '""follow_up""' } ],
                      'rule': { 'type': 'sequential', 'childRules': [
                          { 'type': 'basic', 'minCount': 1, 'modes': ['list'], 'modelTypes': { 'mode': 'whitelist', 'list': ['Opportunity'] } },
                          " + ViewedOpportunity + @", 'minCount': 1 } ] } },
                    { 'id': 'not-viewed', 'type': 'view', 'label': 'Elsewhere', 'modelType': 'Opportunity', 'rule': { 'type': 'not', 'childRules': [ " + ViewedOpportunity + @" } ] } },
                    { 'id': 'unknown', 'type': 'teleport', 'label': 'Unknown' }
                ]
            }"));
            var manager = new SalesflowManager(_services);

            var kept = manager.GetActions(SalesflowType.Salesflow, _viewed).ToList();

            // big passes its formula with Amount 5000 and small fails it. after-list matches
            // because the list context comes before the viewed one. not-viewed drops because its
            // child matches, and teleport is not kept. Kept actions stay in configuration order.
            Assert.Equal(new[] { "big", "after-list" }, kept.Select(a => a.Id));
            // A kept action records the context its rule matched.
            Assert.Same(_viewed, kept[0].MatchingContext);
            // The pin menu is a separate list, and an action with no rule is kept.
            Assert.Equal(new[] { "pinned" }, manager.GetActions(SalesflowType.PinMenu, _viewed).Select(a => a.Id));
        }

        [Fact]
        public void ActionsComeBackWhenTheCustomizationsReturnAfterBeingCleared()
        {
            var actions = JObject.Parse("{'pin_menu':[{'id':'pinned','type':'view','label':'Pinned','modelType':'Opportunity'}]}");
            _services.CustomActionsStore.Update(actions);
            // Updating with null clears the store, and the later update must bring the actions
            // back.
            _services.CustomActionsStore.Update(null);
            _services.CustomActionsStore.Update(actions);

            Assert.Equal(new[] { "pinned" }, new SalesflowManager(_services).GetActions(SalesflowType.PinMenu, _viewed).Select(a => a.Id));
        }

        /// <summary>
        /// minCount 2 fails, since only one viewed context exists. Blacklist excludes the listed
        /// types. Sequential children must match in chain order, list before viewed, so viewed
        /// first fails. An unknown $Velririx name counts as blank. An xor over a single matching
        /// child is expected not to match.
        /// </summary>
        [Theory]
        [InlineData(ViewedOpportunity + "}", true)]
        [InlineData(ViewedOpportunity + ",'minCount':2}", false)]
        [InlineData("{'type':'basic','modes':['viewed'],'modelTypes':{'mode':'blacklist','list':['Account']}}", true)]
        [InlineData("{'type':'basic','modes':['viewed'],'modelTypes':{'mode':'blacklist','list':['Opportunity']}}", false)]
        [InlineData("{'type':'basic','modes':['viewed'],'modelTypes':{'mode':'referenceField','modelType':'Opportunity','fieldKey':'Deal__c'}}", true)]
        [InlineData(ViewedOpportunity + ",'formula':'AND(Amount > 1000, ISPICKVAL(StageName, \"Prospecting\"))'}", true)]
        [InlineData(ViewedOpportunity + ",'formula':'ISPICKVAL(StageName, \"Closed Won\")'}", false)]
        [InlineData("{'type':'and','childRules':[" + ViewedOpportunity + "}," + ViewedOpportunity + ",'formula':'Amount > 1000'}]}", true)]
        [InlineData("{'type':'and','childRules':[" + ViewedOpportunity + "}," + ViewedOpportunity + ",'formula':'Amount > 9000'}]}", false)]
        [InlineData("{'type':'or','childRules':[{'type':'basic','modes':['created'],'modelTypes':{'mode':'whitelist','list':['Opportunity']}}," + ViewedOpportunity + "}]}", true)]
        [InlineData("{'type':'or','childRules':[{'type':'basic','modes':['created'],'modelTypes':{'mode':'whitelist','list':['Opportunity']}}]}", false)]
        [InlineData("{'type':'not','childRules':[{'type':'basic','modes':['viewed'],'modelTypes':{'mode':'whitelist','list':['Account']}}]}", true)]
        [InlineData("{'type':'sequential','childRules':[" + ViewedOpportunity + ",'minCount':1},{'type':'basic','minCount':1,'modes':['list'],'modelTypes':{'mode':'whitelist','list':['Opportunity']}}]}", false)]
        [InlineData(ViewedOpportunity + ",'formula':'ISBLANK($Velririx.Unknown)'}", true)]
        [InlineData("{'type':'xor','childRules':[" + ViewedOpportunity + "}]}", false)]
        public void RuleMatchesTheContextChain(string rule, bool expected)
        {
            // Item1 is the matching context, and Item2 is whether the rule matched.
            var matched = SalesflowRule.From(JObject.Parse(rule), _services).Evaluate(_viewed);

            Assert.Equal(expected, matched.Item2);
        }

        [Fact]
        public void OrRuleAnswersTheDeepestMatchingContext()
        {
            // Both children match: the first only at the viewed context, the second at either. The
            // answer is the viewed context, where evaluation starts.
            var rule = "{'type':'or','childRules':[" + ViewedOpportunity + "},{'type':'basic','modes':['viewed','list'],'modelTypes':{'mode':'whitelist','list':['Opportunity']}}]}";

            Assert.Same(_viewed, SalesflowRule.From(JObject.Parse(rule), _services).Evaluate(_viewed).Item1);
        }

        [Fact]
        public void ViewedCalendarDateIsSeenOnlyFromItsContextChain()
        {
            var rule = SalesflowRule.From(JObject.Parse("{'type':'basic','modes':['list'],'modelTypes':{'mode':'whitelist','list':['Event']},'formula':'$Velririx.ViewedCalendarDate = DATE(2024, 5, 1)'}"), _services);
            // The calendar date sits in the root context's extra values and includes a time of
            // day. The equality with DATE holding means the comparison ignores that time.
            var calendar = new SalesflowContext(null, Mode.List, new List<string> { "Event" },
                new Dictionary<string, object> { [VelririxRepository.ViewedCalendarDate] = new DateTime(2024, 5, 1, 9, 30, 0) });

            Assert.True(rule.Evaluate(calendar).Item2);
            // A child context without values of its own still sees the date through its parent. A
            // lone context has no date and fails.
            Assert.True(rule.Evaluate(new SalesflowContext(calendar, Mode.List, new List<string> { "Event" })).Item2);
            Assert.False(rule.Evaluate(new SalesflowContext(null, Mode.List, new List<string> { "Event" })).Item2);
        }
    }
}
