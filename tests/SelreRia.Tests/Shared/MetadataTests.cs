/*
 * Checks the two converters that turn source metadata into app metadata. SfMetadata is
 * deserialized with JsonConvert from a JSON object holding objects, setup and lastUpdated;
 * VelririxMetadata is built from a dictionary of objects. Each test converts, then reads the
 * result through GetMetadataFor, GetFieldDef, RecordTypes and DivisionMap. The assertions cover
 * dependent picklists, record types, layouts, field flags and division usage. The last test covers
 * objects with no full layout, where the master layout is made from the field list.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Metadata.EvleVex;
using Shared.Metadata.Salesforce;
using Xunit;

namespace SelreRia.Tests.Shared
{
    public class MetadataTests
    {
        [Fact]
        public void SalesforceMetadataBecomesAppMetadata()
        {
            // validFor is a base64 bit mask over the controller's values: 0x80 = first, 0x60 = second and third
            var objects = JObject.Parse(@"{
                'Account': {
                    'custom': false, 'keyPrefix': '001',
                    'fields': {
                        'Industry__c': { 'name': 'Industry__c', 'type': 'picklist', 'picklistValues': [
                            { 'value': 'Tech', 'label': 'Tech', 'active': true }, { 'value': 'Retail', 'label': 'Retail', 'active': true }, { 'value': 'Food', 'label': 'Food', 'active': true } ] },
                        'Segment__c': { 'name': 'Segment__c', 'type': 'picklist', 'dependentPicklist': true, 'controllerName': 'Industry__c', 'picklistValues': [
                            { 'value': 'SaaS', 'label': 'SaaS', 'validFor': 'gA==' }, { 'value': 'Grocery', 'label': 'Grocery', 'validFor': 'YA==' } ] },
                        'IsPartner__c': { 'name': 'IsPartner__c', 'type': 'boolean' },
                        'Tier__c': { 'name': 'Tier__c', 'type': 'picklist', 'dependentPicklist': true, 'controllerName': 'IsPartner__c', 'picklistValues': [
                            { 'value': 'Gold', 'label': 'Gold', 'validFor': 'QA==' } ] },
                        'Orphan__c': { 'name': 'Orphan__c', 'type': 'picklist', 'dependentPicklist': true, 'controllerName': 'Gone__c', 'nillable': false, 'picklistValues': [
                            { 'value': 'X', 'label': 'X', 'validFor': 'gA==' } ] }
                    },
                    'recordTypes': {
                        '012000000000000AAA': {
                            'name': 'Master', 'developerName': 'Master', 'recordTypeId': '012000000000000AAA', 'master': true, 'available': true,
                            'defaultRecordTypeMapping': true, 'layoutId': '00h1',
                            'layout': {
                                'Industry__c': { 'label': 'Industry', 'editable': true, 'picklistValues': [ { 'value': 'Tech' }, { 'value': 'Food' } ] },
                                'Segment__c': { 'label': 'Segment', 'editable': true, 'picklistValues': [ { 'value': 'Grocery', 'validFor': 'QA==' } ] }
                            }
                        }
                    }
                }
            }");
            // Setup objects sit beside the described objects, and their fields carry a value that
            // the conversion keeps on the field definition.
            var setup = JObject.Parse("{ 'Org_Settings__c': { 'fields': { 'Enabled__c': { 'type': 'boolean', 'value': true } } } }");

            // the shape SourcesSync hands it
            var raw = new JObject { ["objects"] = objects, ["setup"] = setup, ["lastUpdated"] = "2024-05-01" };
            // Going through the serialized text makes JsonConvert build SfMetadata from the raw
            // shape rather than from JObject members.
            var app = JsonConvert.DeserializeObject<SfMetadata>(raw.ToString()).ToAppMetadata();

            var account = app.GetMetadataFor("Account");
            // LastUpdated passes through unchanged, and keyPrefix becomes KeyPrefix.
            Assert.Equal("2024-05-01", app.LastUpdated);
            Assert.Equal("001", account.KeyPrefix);
            var segment = account.GetFieldDef("Segment__c").PicklistValues;
            // Each dependent value's validFor mask becomes the list of controller values it is
            // allowed under, in the controller's value order.
            Assert.Equal(new[] { "Tech" }, segment[0].ValidFor);
            Assert.Equal(new[] { "Retail", "Food" }, segment[1].ValidFor);
            // With the boolean IsPartner__c as controller, which lists no values, the allowed
            // value comes out as the string true.
            Assert.Equal(new[] { "true" }, account.GetFieldDef("Tier__c").PicklistValues.Single().ValidFor);
            // Values of a field that is not dependent keep a null ValidFor.
            Assert.Null(account.GetFieldDef("Industry__c").PicklistValues[0].ValidFor);
            // Orphan__c names a controller that the object lacks, so it stops being dependent and
            // its value gets no ValidFor. It is still expected to be createable, though the source
            // gives no createable flag.
            var orphan = account.GetFieldDef("Orphan__c");
            Assert.False(orphan.DependentPicklist);
            Assert.True(orphan.Createable);
            Assert.Null(orphan.PicklistValues.Single().ValidFor);

            var recordType = account.RecordTypes["012000000000000AAA"];
            Assert.True(recordType.Master);
            // The layout's own picklist entries are resolved as well. The layout limits
            // Industry__c to Tech and Food, and the expected Food lies within that list.
            Assert.Equal(new[] { "Food" }, recordType.Layout["Segment__c"].PicklistValues.Single().ValidFor);

            // The setup object is looked up like any other object, and its field keeps both its
            // type and its value.
            var enabled = app.GetMetadataFor("Org_Settings__c").GetFieldDef("Enabled__c");
            Assert.Equal("boolean", enabled.DataType);
            Assert.Equal(true, enabled.Value);
        }

        [Fact]
        public void EvleVexMetadataBecomesAppMetadata()
        {
            // The description uses fieldName and prefix and lists fields as an array. It gives two
            // layouts: a compact one and a full one whose sections arrive out of order.
            var objects = JObject.Parse(@"{
                'Deal__c': {
                    'name': 'Deal__c', 'prefix': 'a01',
                    'fields': [
                        { 'fieldName': 'Name', 'label': 'Deal Name', 'type': 'string', 'required': true, 'editable': true, 'createable': true, 'maxLength': 80, 'usedBy': ['east'] },
                        { 'fieldName': 'Stage__c', 'label': 'Stage', 'type': 'picklist', 'editable': true, 'usedBy': ['west'], 'picklistValues': [
                            { 'value': 'Won', 'label': 'Won', 'active': true, 'auxiliaryValues': { 'IsClosed': true, 'IsWon': true, 'Probability': 100 } } ] },
                        { 'fieldName': 'Amount__c', 'label': 'Amount', 'type': 'currency', 'totalDigits': 18, 'decimalPlaces': 2 }
                    ],
                    'layouts': [
                        { 'name': 'Deal Compact Layout', 'sections': [] },
                        { 'name': 'Deal Layout', 'sections': [
                            { 'label': 'More', 'sectionOrder': 2, 'layoutFields': [ { 'name': 'Amount__c', 'rowOrder': 1 } ] },
                            { 'label': 'Main', 'sectionOrder': 1, 'layoutFields': [
                                { 'name': 'Stage__c', 'rowOrder': 2 },
                                { 'name': 'Name', 'rowOrder': 1, 'overriddenProperties': { 'editable': false } } ] } ] }
                    ]
                }
            }");

            var app = new VelririxMetadata
            {
                LastUpdated = "2024-05-01",
                Objects = objects.ToObject<Dictionary<string, VelririxMetadataObject>>(),
            }.ToAppMetadata();

            var deal = app.GetMetadataFor("Deal__c");
            Assert.Equal("a01", deal.KeyPrefix);
            var name = deal.GetFieldDef("Name");
            // required true becomes Nillable false, and maxLength becomes Length.
            Assert.False(name.Nillable);
            Assert.Equal(80, name.Length);
            // UsedBy marks divisions by position, using the numbers in DivisionMap. Name is used
            // by east, number 0, which gives 1; Stage__c is used by west, number 1, which gives
            // 01.
            Assert.Equal("1", name.UsedBy);
            Assert.Equal("01", deal.GetFieldDef("Stage__c").UsedBy);
            Assert.Equal(new Dictionary<string, int> { ["east"] = 0, ["west"] = 1 }, app.DivisionMap);
            // auxiliaryValues on a picklist value fill IsClosed, IsWon and DefaultProbability, and
            // decimalPlaces below becomes Scale.
            var won = deal.GetFieldDef("Stage__c").PicklistValues.Single();
            Assert.True(won.IsClosed && won.IsWon);
            Assert.Equal(100, won.DefaultProbability);
            Assert.Equal(2, deal.GetFieldDef("Amount__c").Scale);

            // No record types are described, so a single master record type is made and marked as
            // the default.
            var master = deal.RecordTypes.Values.Single();
            Assert.True(master.Master && master.IsDefault);
            // The compact layout is passed over, and the full layout's name becomes LayoutId.
            Assert.Equal("Deal Layout", master.LayoutId);
            // TabOrder follows sectionOrder, then rowOrder. Main, order 1, gives Name then
            // Stage__c; More, order 2, gives Amount__c.
            Assert.Equal(new[] { "Name", "Stage__c", "Amount__c" }, master.Layout.OrderBy(e => e.Value.TabOrder).Select(e => e.Key));
            // overriddenProperties sets editable to false on Name in the layout, while Required
            // still comes from the field.
            Assert.False(master.Layout["Name"].Editable);
            Assert.True(master.Layout["Name"].Required);
            Assert.Equal("More", master.Layout["Amount__c"].SectionHeading);
        }

        [Theory]
        [InlineData("[]")]
        [InlineData("[{ 'name': 'Deal Compact Layout', 'sections': [] }]")]
        public void EvleVexObjectWithoutAFullLayoutLaysOutEveryFieldInOrder(string layouts)
        {
            // Stage__c is listed first, so the expected order follows the field list rather than
            // the names.
            var objects = JObject.Parse(@"{ 'Deal__c': { 'fields': [
                { 'fieldName': 'Stage__c', 'type': 'picklist', 'required': true },
                { 'fieldName': 'Name', 'type': 'string', 'editable': true } ], 'layouts': " + layouts + " } }");

            // Without a full layout, the single master record type's layout is built from every
            // field.
            var master = new VelririxMetadata { Objects = objects.ToObject<Dictionary<string, VelririxMetadataObject>>() }
                .ToAppMetadata().FieldMetadata["Deal__c"].RecordTypes.Values.Single();

            // Required and Editable on each layout entry come straight from the field's required
            // and editable flags.
            Assert.Equal(new[] { "Stage__c", "Name" }, master.Layout.OrderBy(e => e.Value.TabOrder).Select(e => e.Key));
            Assert.True(master.Layout["Stage__c"].Required);
            Assert.True(master.Layout["Name"].Editable);
        }
    }
}
