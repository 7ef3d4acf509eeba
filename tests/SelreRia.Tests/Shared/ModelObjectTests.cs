/*
 * Checks that a model object read from server JSON writes back identical JSON and reports a
 * property change only when a value actually differs. It also checks that text keeps its quotes,
 * backslashes and newlines through properties and JSON, and that a feed tombstone applies only to
 * the record it names. Each record is loaded with FromJson and compared with its ToJson output
 * through JToken.DeepEquals.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Shared.Models;
using Shared.Models.Concrete;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Shared.Utils;
using Xunit;

namespace SelreRia.Tests.Shared
{
    public class ModelObjectTests
    {
        /// <summary>
        /// The sample covers identity and version fields, data values of several JSON kinds, and
        /// metadata sync fields, and all of it must survive the round trip.
        /// </summary>
        private const string ProfileRecord = @"{
            'id': '1-00e000000000001AAA',
            'remote_id': '00e000000000001AAA',
            'version': 7,
            'source_id': 1,
            'data': { 'Name': 'System Administrator', 'PermissionsApiEnabled': true, 'Seats': 25, 'Tags': ['a', 'b'] },
            'metadata': {
                'type': 'Profile',
                'push_to_source_ids': [1, 2],
                'sync_status': 'Success',
                'sync_error_code': 'E1',
                'sync_error_fields': ['Name'],
                'sync_error_message': 'bad name'
            }
        }";

        [Fact]
        public void ServerRecordRoundTripsAndAChangeIsReported()
        {
            var record = JObject.Parse(ProfileRecord);
            var profile = new Profile();
            profile.FromJson(record);

            Assert.Equal("System Administrator", profile.GetName());
            Assert.Equal(new List<int> { 1, 2 }, profile.GetPushToSourceId());
            Assert.False(profile.AnyPropertiesChanged());
            // The produced JSON is passed as the failure message, so a mismatch shows exactly what
            // was written.
            Assert.True(JToken.DeepEquals(record, profile.ToJson()), profile.ToJson().ToString());

            var changed = new List<string>();
            profile.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Setting the value the property already holds must raise no PropertyChanged event and
            // must leave the object unchanged.
            profile.SetName("System Administrator");
            Assert.Empty(changed);
            Assert.False(profile.AnyPropertiesChanged());

            profile.SetName("Standard User");
            Assert.Equal(new[] { "Name" }, changed);
            Assert.True(profile.AnyPropertiesChanged());
            Assert.Equal("Standard User", (string)profile.ToJson()["data"]["Name"]);
        }

        [Theory]
        [InlineData("1234.56")]
        [InlineData("null")]
        [InlineData("'2024-01-31T10:00:00Z'")]
        [InlineData("{ 'type': 'Account', 'identifier': '1-001A' }")]
        [InlineData("[ 3, 4 ]")]
        [InlineData("[]")]
        public void DataValueRoundTrips(string value)
        {
            // Each inline value is spliced in as a raw JSON literal for Field__c, covering a
            // number, null, a date string, an object reference, an array and an empty array.
            var record = JObject.Parse("{ 'id': '1-00e1', 'remote_id': '00e1', 'version': 1, 'source_id': 1, 'data': { 'Field__c': " + value + " }, 'metadata': { 'type': 'Profile' } }");
            var profile = new Profile();
            profile.FromJson(record);

            Assert.True(JToken.DeepEquals(record, profile.ToJson()), profile.ToJson().ToString());
        }

        [Theory]
        [InlineData(@"C:\temp\new")]
        [InlineData("\"Ada\"")]
        public void ContactTextKeepsItsBackslashesAndQuotes(string name)
        {
            var contact = new CxContact(null) { Name = name };

            Assert.Equal(name, contact.Name);
        }

        [Fact]
        public void PlainTextIsSetOnAPropertyAndWrittenToJsonAsItIs()
        {
            // The C# escapes put quotes, a newline and a backslash into the text, and both the
            // property and the JSON must return it unaltered.
            const string text = "12 \"big\" deals\nC:\\temp";
            var property = new ModelProperty("Note__c");
            property.SetValue(text);
            var data = new JObject();
            JsonUtils.AddToJson(data, "Note__c", property.GetValue());

            Assert.Equal(text, property.GetValue(ModelConstants.PropertyDataType.String));
            Assert.Equal(text, (string)data["Note__c"]);
        }

        [Theory]
        [InlineData("1-00e1", true)]
        [InlineData("1-00e2", false)]
        public void FeedTombstoneDeletesOnlyItsOwnRecord(string tombstone, bool deleted)
        {
            var profile = new Profile();
            // The tombstone id is compared with the record's own id. Only a match marks the record
            // deleted and keeps feed_tombstone in the written metadata; otherwise the field is
            // left out.
            profile.FromJson(JObject.Parse("{ 'id': '1-00e1', 'data': { }, 'metadata': { 'type': 'Profile', 'feed_tombstone': '" + tombstone + "' } }"));

            Assert.Equal(deleted, profile.IsTombstoned());
            Assert.Equal(deleted, profile.ToJson()["metadata"]["feed_tombstone"] != null);
        }
    }
}
