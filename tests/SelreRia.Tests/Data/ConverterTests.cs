/*
 * Checks the content database converters by round trip: a Z row is read into its model, the model
 * is written back to a row, and every public property is compared through AssertSameColumns,
 * leaving out named columns where the stored form differs. Contact, email, phone and address rows
 * are put together into one contact model the way the repository does; other tests check which
 * model class a contact row's type and id select, and the opportunity and frozen activity item
 * conversions. Activity items come from CudlTransformTests.ServerTask, with one DataLayerDouble
 * passed for all three host arguments. The constructor sets the shared source type before each
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NorvoRo;
using Shared.Constants;
using Shared.Data.Repository.Service.Converters;
using Shared.Models;
using Shared.Models.Model;
using Xunit;

namespace SelreRia.Tests.Data
{
    /// <summary>
    /// The converters between the content database's Z rows and the models, both ways.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// One double serves as all three host arguments the activity item converter takes.
        /// </summary>
        private readonly DataLayerDouble _host = new DataLayerDouble();

        public ConverterTests()
        {
            // The source setting is static and shared, so it is set again for every test instance.
            SharedConstants.SetSource(SharedConstants.SOURCE_TYPE_SALESFORCE);
        }

        [Fact]
        public void ContactRowsSurviveTheModelAndBack()
        {
            // Built from source 1 and the remote id; the child rows below point at the contact
            // through this same id.
            var id = ModelHelper.GenerateRecordId(1, "003A");
            var contact = new ZCONTACT
            {
                ZRECORDID = id, ZREMOTEID = "003A", ZSOURCE = 1, ZVERSION = 7, ZTYPE = "Person", ZNAME = "Ada Lovelace",
                ZFIRSTNAME = "Ada", ZLASTNAME = "Lovelace", ZJOBTITLE = "Engineer", ZCOMPANY = "001A", ZCOMPANYNAME = "Acme",
                ZMERGEDCONTACT = "v-9", ZISFAVORITE = 1, ZISHIDDEN = 0, ZISTOMBSTONED = 0, ZHASEMAIL = 1, ZHASADDRESS = 1, ZNEEDSYNC = 1,
                ZSYNCSTATUS = "Error", ZSYNCERRORCODE = "E1", ZSYNCERRORFIELDS = "Title,Email", ZSYNCERRORMESSAGE = "bad",
                ZVISITEDAT = 1700000000, ZLOCALMODIFIEDDATE = 1700000100, ZSORTKEY = "LOVELACE ADA", ZSECTIONNAME = "L",
                ZDIVISION = "EU", ZPHOTOURL = "https://img/ada.png",
            };
            var email = new ZCONTACTEMAIL { ZCONTACT = id, ZKEY = "Email", ZLABEL = "Work", ZEMAIL = "ada@acme.org", ZNORMALIZEDEMAIL = "ada@acme.org", ZALLOWSMATCHES = 1 };
            var phone = new ZCONTACTPHONE { ZCONTACT = id, Z3_CONTACT = 0, ZKEY = "Phone", ZLABEL = "Work", ZPHONENUMBER = "+1 (555) 123-4567", ZNORMALIZEDPHONENUMBER = "15551234567" };
            var address = new ZADDRESS
            {
                ZCONTACT = id, Z3_CONTACT = 0, ZKEY = "MailingAddress", ZSTREET1 = "1 Main St", ZSTREET2 = "Suite 2", ZSTREET3 = "Floor 3",
                ZCITY = "Springfield", ZSTATE = "IL", ZPOSTALCODE = "62701", ZCOUNTRY = "US", ZLATITUDE = 39.8, ZLONGITUDE = -89.6,
            };

            // Loaded and stored as ServiceContactRepository does: the row, then the child rows through the model's copies.
            var model = (AbstractContact)VelririxContactConverter.ConvertDbToItem(contact);
            // The child rows are converted one by one and handed to the model through its list
            // setters.
            model.SetEmailList(new List<Email> { VelririxEmailConverter.ConvertDbToItem(email) });
            model.SetPhoneList(new List<Phone> { VelririxPhoneConverter.ConvertDbToItem(phone) });
            model.SetAddressList(new List<Address> { VelririxAddressConverter.ConvertDbToItem(address) });

            // A "Person" row whose id comes from GenerateRecordId gives a plain Person, unlike the
            // MergedPerson case in the theory below.
            Assert.IsType<Person>(model);
            AssertSameColumns(contact, VelririxContactConverter.ConvertItemToDb(model));
            // Single also asserts that the copy holds exactly one entry.
            AssertSameColumns(email, VelririxEmailConverter.ConvertItemToDb(model.GetCopyOfEmailList().Single()));
            AssertSameColumns(phone, VelririxPhoneConverter.ConvertItemToDb(model.GetCopyOfPhoneList().Single()));
            var storedAddress = VelririxAddressConverter.ConvertItemToDb(model.GetCopyOfAddressList().Single());
            // The address row's ZCONTACT is assigned before the comparison, while the other child
            // rows are compared exactly as the converter produced them.
            storedAddress.ZCONTACT = id;
            AssertSameColumns(address, storedAddress);

            // Stored again over its row, as ServiceContactRepository updates it, after the person moved to another company.
            model.SetCompanyId("001B");
            // UpdateItem writes the model into the existing row in place; only the changed company
            // is checked.
            VelririxContactConverter.UpdateItem(contact, model);
            Assert.Equal("001B", contact.ZCOMPANY);
        }

        [Fact]
        public void ContactRowWithoutASourceInItsIdIsNoMergedContact()
        {
            // The id is generated with a null source.
            var row = new ZCONTACT { ZRECORDID = ModelHelper.GenerateRecordId(null, "003A"), ZTYPE = "Person", ZFIRSTNAME = "Ada", ZLASTNAME = "Lovelace" };

            Assert.IsType<Person>(VelririxContactConverter.ConvertDbToItem(row));
        }

        /// <summary>
        /// Five cases: "Company" gives Company; "Lead" gives Lead; "Person" with a non-generated id
        /// gives MergedPerson but is stored back as "Person"; "StandardObjectType" gives Lead when
        /// the row has names only, and Person when it also has a company and a name.
        /// </summary>
        [Theory]
        [InlineData("Company", false, null, null, null, "Acme", typeof(Company), "Company")]
        [InlineData("Lead", false, "Bo", "Li", null, null, typeof(Lead), "Lead")]
        [InlineData("Person", true, "Ada", "Lovelace", "001A", null, typeof(MergedPerson), "Person")]
        [InlineData("StandardObjectType", false, "Bo", "Li", null, null, typeof(Lead), "Lead")]
        [InlineData("StandardObjectType", false, "Ada", "Lovelace", "001A", "Ada Lovelace", typeof(Person), "Person")]
        public void ContactTypeChoosesTheModelAndIsStoredBack(string zType, bool virtualId, string first, string last, string company, string name, Type model, string storedType)
        {
            var row = new ZCONTACT
            {
                ZRECORDID = virtualId ? "merged-1" : ModelHelper.GenerateRecordId(1, "R1"),
                ZTYPE = zType, ZFIRSTNAME = first, ZLASTNAME = last, ZCOMPANY = company, ZNAME = name,
            };

            var item = VelririxContactConverter.ConvertDbToItem(row);

            Assert.IsType(model, item);
            // The stored type comes from the model class, so "StandardObjectType" never survives
            // the round trip.
            Assert.Equal(storedType, VelririxContactConverter.ConvertItemToDb(item).ZTYPE);
        }

        [Fact]
        public void OpportunityRowSurvivesTheModelAndBack()
        {
            var row = new ZOPPORTUNITY
            {
                ZIDENTIFIER = ModelHelper.GenerateRecordId(1, "006A"), ZSOURCE = 1, ZVERSION = 4, ZRECORDTYPEID = "012A", ZCOMPANY = "001A",
                ZNAME = "Big deal", ZSTAGENAME = "Prospecting", ZFORECASTCATEGORY = "Pipeline", ZLEADSOURCE = "Web", ZNEXTSTEP = "Call",
                ZOPPORTUNITYDESCRIPTION = "Renewal", ZTYPE = "New Business", ZAMOUNT = 1234.5m, ZEXPECTEDREVENUE = 617.25m,
                ZPROBABILITY = 50, ZQUANTITY = 3, ZCLOSEDATE = 725846400, ZISCLOSED = 1, ZISWON = 0, ZISINLIST1 = 0, ZISINLIST3 = 1, ZISINLIST10 = 1,
                ZISTOMBSTONED = 0, ZNEEDSYNC = 1, ZSYNCSTATUS = "Success", ZSYNCERRORCODE = "E2", ZSYNCERRORFIELDS = "Amount,Name",
                ZSYNCERRORMESSAGE = "old", ZLOCALMODIFIEDDATE = 1700000000, ZVISITEDAT = 1700000001, ZDIVISION = "EU",
            };

            var model = VelririxOpportunityConverter.ConvertDbToItem(row);

            // The close date column is read as a UTC DateTime and checked against a fixed date.
            Assert.Equal(new DateTime(2024, 1, 2, 0, 0, 0, DateTimeKind.Utc), model.CloseDate);
            // The converter maps no division.
            AssertSameColumns(row, VelririxOpportunityConverter.ConvertItemToDb(model), "ZDIVISION");
        }

        [Fact]
        public void FrozenActivityItemKeepsItsJsonAndColumns()
        {
            // NeedSync is set after the transform, so the frozen row shows ZNEEDSYNC as 1.
            var item = VelririxActivityItemConverter.TransformActivityItemFromJObject(CudlTransformTests.ServerTask(), _host, _host, _host);
            item.SetNeedSync(true);

            var frozen = VelririxActivityItemConverter.ConvertItemToDb(item);

            Assert.Equal(("Task", "T-1", 2, 1, 1, 0), (frozen.ZTYPE, frozen.ZIDENTIFIER, frozen.ZSOURCEID, frozen.ZNEEDSYNC, frozen.ZISACTIVITY, frozen.ZISTOMBSTONED));
            // Timestamps are frozen as long values.
            Assert.Equal((1700006400000L, 1700000000000L, 1700000500000L), (frozen.ZTIMESTAMP, frozen.ZCREATEDAT, frozen.ZLASTMODIFIEDAT));
            Assert.Equal(("Error", "E1", "Subject"), (frozen.ZSYNCSTATUS, frozen.ZSYNCERRORCODE, frozen.ZSYNCERRORFIELDS));

            // Frozen row to model and back again.
            var refrozen = VelririxActivityItemConverter.ConvertItemToDb(VelririxActivityItemConverter.ConvertDbToItem(frozen, _host, _host, _host));

            // The original JSON is left out of the exact comparison and compared below as parsed
            // JSON, where differences in formatting or property order do not count.
            AssertSameColumns(frozen, refrozen, nameof(ZFROZENACTIVITYITEM.ZORIGINALJSON));
            Assert.True(JToken.DeepEquals(JObject.Parse(frozen.ZORIGINALJSON), JObject.Parse(refrozen.ZORIGINALJSON)), refrozen.ZORIGINALJSON);
        }

        [Fact]
        public void ActivityItemDeletedOnAClientIsFrozenAsTombstoneWithoutData()
        {
            var record = CudlTransformTests.ServerTask();
            // Marks the task as deleted on a client.
            record["metadata"]["tombstoned_by_client"] = true;

            var frozen = VelririxActivityItemConverter.ConvertItemToDb(VelririxActivityItemConverter.TransformActivityItemFromJObject(record, _host, _host, _host));

            var json = JObject.Parse(frozen.ZORIGINALJSON);
            Assert.Equal(1, frozen.ZISTOMBSTONED);
            Assert.Equal("T-1", (string)json["metadata"]["feed_tombstone"]);
            // The frozen JSON keeps only a feed_tombstone holding the item's identifier and an
            // empty data object.
            Assert.Empty((JObject)json["data"]);
        }

        private static void AssertSameColumns<T>(T expected, T actual, params string[] except)
        {
            // Reflects over the public properties of T, the compile-time type, skipping the
            // excepted names.
            var columns = typeof(T).GetProperties().Where(p => !except.Contains(p.Name)).ToList();
            // Comparing name-to-value dictionaries makes a failure show which column differs.
            Assert.Equal(columns.ToDictionary(p => p.Name, p => p.GetValue(expected)), columns.ToDictionary(p => p.Name, p => p.GetValue(actual)));
        }
    }
}
