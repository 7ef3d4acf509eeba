/*
 * Feeds server records, shaped as JObjects, through the two CUDL converters and checks what comes
 * out. VelririxActivityItemConverter turns a record into a typed activity item chosen by
 * metadata.type, and VelririxContactConverter does the same for contacts. One DataLayerDouble
 * serves every host parameter the converters take. The constructor fixes the CRM source, and xUnit
 * builds a fresh instance for each test, so that happens before every test. ServerTask supplies a
 * full task record that two tests share, while the theories build minimal records and vary only
 * metadata.type.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Data.Repository.Service.Converters;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.Model;
using Xunit;
using static Shared.Models.CoreModel.Enums;

namespace SelreRia.Tests.Data
{
    /// <summary>
    /// The CUDL transforms: a record from the sync server becomes an activity item or a contact model.
    /// </summary>
    public class CudlTransformTests
    {
        /// <summary>
        /// Passed three times to the activity converter, once per host parameter, because the
        /// double implements every host interface itself.
        /// </summary>
        private readonly DataLayerDouble _host = new DataLayerDouble();

        public CudlTransformTests()
        {
            // The field-name constants the converters read are set by this call, so it has to run
            // before any record is transformed.
            SharedConstants.SetSource(SharedConstants.SOURCE_TYPE_SALESFORCE);
        }

        /// <summary>A task synced from SyriVex, pushed to a source that is not the CRM.</summary>
        internal static JObject ServerTask()
        {
            // Times mix units: timestamp, created_at and updated_at are in milliseconds, while
            // ActivityDate and LastModifiedDate are in Unix seconds, as the expected task
            // timestamp shows.
            return JObject.Parse(@"{
                'id': 'T-1', 'remote_id': 'T1', 'source_id': 2, 'source_type': 'syrivex', 'version': 5, 'timestamp': 1700000000000,
                'metadata': {
                    'type': 'Task', 'created_at': 1700000000000, 'updated_at': 1700000500000, 'push_to_source_ids': [ 3 ],
                    'salesforce_status': 'Error', 'salesforce_error_code': 'E1', 'salesforce_error_fields': [ 'Subject' ] },
                'data': {
                    'Subject': 'Call Ada', 'ActivityDate': 1700006400, 'Status': 'Open', 'IsClosed': false, 'priority': 1, 'LastModifiedDate': 1700000500,
                    'WhoId_velririx': { 'type': 'Contact', 'identifier': 'C1' },
                    'WhatId_velririx': { 'type': 'Opportunity', 'identifier': 'O1' } } }");
        }

        [Fact]
        public void ServerTaskRecordReadsIntoATask()
        {
            var item = VelririxActivityItemConverter.TransformActivityItemFromJObject(ServerTask(), _host, _host, _host);

            var task = Assert.IsType<VelririxTask>(item);
            Assert.Equal(("T-1", "T1", 2, 5), (task.GetIdentifier(), task.GetRemoteId(), task.GetSourceId(), task.GetVersion()));
            Assert.Equal(("Call Ada", "Open", false), (task.GetSubject(), task.GetStatus(), task.IsClose()));
            // Comes from ActivityDate read as seconds: 1700006400 is 6400 s, or 1 h 46 min 40 s,
            // after 1700000000, and that lands exactly on the midnight expected here. The
            // millisecond record timestamp would give 22:13:20 instead.
            Assert.Equal(new DateTime(2023, 11, 15, 0, 0, 0, DateTimeKind.Utc), task.GetTimestamp());
            // The contact id is the identifier inside WhoId_velririx; Cast<object> lets the ids
            // compare with an object array whatever their element type.
            Assert.Equal(new object[] { "C1" }, task.GetContactIds().Cast<object>());
            Assert.Equal("O1", task.GetOpportunityId());
            // push_to_source_ids becomes the sent source ids, salesforce_status 'Error' becomes
            // RecordSyncStatus.Error, and salesforce_error_fields becomes the error field list.
            Assert.Equal(new[] { 3 }, task.SentSourceIds());
            Assert.Equal(RecordSyncStatus.Error, task.GetRecordSyncStatus());
            Assert.Equal(new[] { "Subject" }, task.GetSalesforceErrorFields());
        }

        [Theory]
        [InlineData("Log", typeof(VelririxLog))]
        [InlineData("Task", typeof(VelririxTask))]
        [InlineData("Note", typeof(VelririxNote))]
        [InlineData("Event", typeof(VelririxOriginalEvent))]
        [InlineData("MasterEvent", typeof(VelririxMasterEvent))]
        [InlineData("Email", null)]
        public void ServerRecordTypeChoosesTheActivityItem(string type, Type expected)
        {
            // Minimal record with an empty metadata object, so metadata.type, set next, is the
            // only thing that differs between cases.
            var record = JObject.Parse("{ 'id': 'X-1', 'source_id': 2, 'source_type': 'syrivex', 'timestamp': 1700000000000, 'metadata': { }, 'data': { 'subject': 'S' } }");
            record["metadata"]["type"] = type;

            var item = VelririxActivityItemConverter.TransformActivityItemFromJObject(record, _host, _host, _host);

            // Email is not a type the converter maps, so it returns null, and the null-conditional
            // keeps the comparison from throwing.
            Assert.Equal(expected, item?.GetType());
            // The frozen row's ZTYPE, which reading a frozen item dispatches on again.
            Assert.Equal(expected == null ? null : type, item?.GetActivityItemType());
        }

        [Theory]
        [InlineData("Task")]
        [InlineData("Event")]
        public void ChangeTrackingCanBeginAgainOnAServerItem(string type)
        {
            var record = JObject.Parse("{ 'id': 'X-1', 'source_id': 2, 'source_type': 'syrivex', 'timestamp': 1700000000000, 'metadata': { }, 'data': { 'subject': 'S' } }");
            record["metadata"]["type"] = type;
            var item = VelririxActivityItemConverter.TransformActivityItemFromJObject(record, _host, _host, _host);

            // The second call checks that starting tracking on an item that already tracks leaves
            // tracking on rather than toggling it off or failing.
            item.BeginChangeTracking();
            item.BeginChangeTracking();

            Assert.True(item.IsChangeTrackingEnabled());
        }

        [Fact]
        public void ChoosingALeadClearsTheTasksWhatReference()
        {
            var task = (VelririxTask)VelririxActivityItemConverter.TransformActivityItemFromJObject(ServerTask(), _host, _host, _host);

            // The task starts with a Contact in WhoId and an Opportunity in WhatId. Setting a Lead
            // as WhoId must drop WhatId, which leaves L1 as the only related reference.
            task.SetValue(SharedConstants.FIELD_DATA_WHOID_VELRIRIX, new ReferenceObject("Lead", "L1"));

            Assert.Null(task.GetReferenceFieldValue(SharedConstants.FIELD_DATA_WHATID_VELRIRIX));
            Assert.Equal(new[] { "L1" }, task.GetAllRelatedReferenceObjects().Select(r => r.GetIdentifier()));
        }

        [Fact]
        public void ServerContactRecordReadsIntoAPerson()
        {
            // The id comes from the same helper the app uses, given source id 1 and remote id
            // 003A, so the expectation does not depend on its format. It is written into the
            // record after parsing because it is computed.
            var id = ModelHelper.GenerateRecordId(1, "003A");
            var record = JObject.Parse(@"{
                'remote_id': '003A', 'version': 3, 'source_id': 1,
                'metadata': { 'type': 'Person', 'sync_status': 'Pending' },
                'data': {
                    'FirstName': 'Ada', 'LastName': 'Lovelace', 'Title': 'Engineer', 'CompanyName': 'Acme', 'is_favorite': true, 'VisitedAt': 1700000000,
                    'emails_velririx': [ { 'key': 'Email', 'label': 'Work', 'value': 'ada@acme.org' } ],
                    'phones_velririx': [ { 'key': 'Phone', 'label': 'Work', 'value': '+1 (555) 123-4567' } ] } }");
            record["id"] = id;

            var contact = VelririxContactConverter.TransformContactFromJObject(record, _host);

            var person = Assert.IsType<Person>(contact);
            Assert.Equal((id, "003A", 1, 3), (person.GetRecordId(), person.GetRemoteId(), person.GetSourceId(), person.GetVersion()));
            Assert.Equal(("Ada Lovelace", "Engineer", "Acme"), (person.GetDisplayName(), person.GetJobTitle(), person.GetCompanyName()));
            Assert.Equal((true, RecordSyncStatus.Pending), (person.IsFavorite(), person.GetRecordSyncStatus()));
            // VisitedAt is in Unix seconds; 1700000000 gives 22:13:20 UTC.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), person.GetVisitedAt());
            // Assert.Single fails unless exactly one entry was read from emails_velririx, and
            // likewise from phones_velririx, and it returns that entry. The phone number keeps its
            // punctuation.
            var email = Assert.Single(person.GetCopyOfEmailList());
            Assert.Equal(("Email", "Work", "ada@acme.org"), (email.GetKey(), email.GetLabel(), email.GetEmailValue()));
            var phone = Assert.Single(person.GetCopyOfPhoneList());
            Assert.Equal(("Phone", "Work", "+1 (555) 123-4567"), (phone.GetKey(), phone.GetLabel(), phone.GetPhoneNumber()));
        }

        [Theory]
        [InlineData("Company", "{ 'Name': 'Acme' }", typeof(Company), "Acme")]
        [InlineData("Lead", "{ 'FirstName': 'Bo', 'LastName': 'Li', 'Company': 'Initech' }", typeof(Lead), "Bo Li")]
        public void ServerRecordTypeChoosesTheContactModel(string type, string data, Type expected, string displayName)
        {
            // Built without remote_id, version or sync status, so these cases check only that
            // metadata.type picks the model class and how each class derives its display name.
            var record = new JObject
            {
                ["id"] = ModelHelper.GenerateRecordId(1, "R1"),
                ["source_id"] = 1,
                ["data"] = JObject.Parse(data),
                ["metadata"] = new JObject { ["type"] = type },
            };

            var contact = VelririxContactConverter.TransformContactFromJObject(record, _host);

            Assert.IsType(expected, contact);
            // A Company's display name is its Name; a Lead's joins first and last name and ignores
            // the Company field.
            Assert.Equal(displayName, ((AbstractContact)contact).GetDisplayName());
        }
    }
}
