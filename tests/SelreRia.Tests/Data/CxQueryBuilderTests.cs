/*
 * Builds filter trees with Node and Leaf, runs them through CxQueryBuilder for one object type,
 * and compares the SQL after Generate collapses its whitespace. The constructor registers Contact
 * and Opportunity metadata on the shared DataLayerDouble. The expectations show how operators map:
 * AND becomes INTERSECT, OR becomes UNION ALL, NOT becomes NOT IN over a subselect, and each leaf
 * becomes a condition on a table column or on a key/value row.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Shared.Constants;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Repos;
using Xunit;

namespace SelreRia.Tests.Data
{
    /// <summary>
    /// CxQueryBuilder: a reference filter tree becomes the SQL the Cx repositories run over the content database.
    /// </summary>
    public class CxQueryBuilderTests
    {
        private readonly DataLayerDouble _host = new DataLayerDouble();

        public CxQueryBuilderTests()
        {
            SharedConstants.SetSource(SharedConstants.SOURCE_TYPE_SALESFORCE);
            // Contact declares only AccountId_velririx. In the expected SQL, AccountId is matched
            // in ZCONTACTRELATIONSHIP, undeclared fields such as Department in ZCONTACTFIELD, and
            // standard ones such as LastName on a ZCONTACT column.
            _host.Metadata["Contact"] = new MetadataObject
            {
                Fields = new Dictionary<string, FieldInfo> { ["AccountId_velririx"] = new FieldInfo { Name = "AccountId_velririx" } },
            };
            // Opportunity gets empty metadata, and its expected conditions go straight on columns
            // such as ZNAME and ZAMOUNT.
            _host.Metadata["Opportunity"] = new MetadataObject { Fields = new Dictionary<string, FieldInfo>() };
        }

        [Fact]
        public void ContactFilterTreeSelectsTheMatchingContactIds()
        {
            var tree = Node("AND",
                Leaf("EQUAL", "LastName", "O'Hara"),
                Node("NOT", Leaf("CONTAINS", "Department", "Sales")),
                Node("OR",
                    Leaf("EQUAL", "AccountId", "001A"),
                    Leaf("SEARCH", null, "acme"),
                    Leaf("EQUAL", CxQueryBuilder.SourceKey, "salesforce")));

            var sql = Generate("Contact", tree);

            // Each branch selects record ids, and set operators combine the branches. The quote in
            // O'Hara is doubled, and ZCONTACTFIELD values are matched with the LIKE pattern
            // wrapped in double quotes. The source key becomes ZSOURCE IN a subselect of ZSOURCE
            // by type.
            const string ids =
                "SELECT * FROM ("
                + "SELECT DISTINCT ZRECORDID FROM ZCONTACT WHERE ZTYPE = 'Person' AND (ZLASTNAME = 'O''Hara')"
                + " INTERSECT SELECT DISTINCT ZRECORDID FROM ZCONTACT WHERE ZRECORDID NOT IN ("
                + "SELECT DISTINCT ZCONTACT FROM ZCONTACTFIELD WHERE (ZKEY='Department' AND (ZVALUE LIKE '\"%Sales%\"')))"
                + " INTERSECT SELECT * FROM ("
                + "SELECT DISTINCT ZCONTACT FROM ZCONTACTRELATIONSHIP WHERE (ZKEY='AccountId' AND (ZIDENTIFIER = '001A'))"
                + " UNION ALL SELECT DISTINCT ZRECORDID FROM ZCONTACT WHERE ZTYPE = 'Person' AND ( (ZCOMPANYNAME LIKE '%acme%')"
                + " OR (ZFIRSTNAME LIKE '%acme%') OR (ZLASTNAME LIKE '%acme%') OR (ZJOBTITLE LIKE '%acme%') OR (ZNAME LIKE '%acme%') )"
                + " UNION ALL SELECT DISTINCT ZRECORDID FROM ZCONTACT WHERE ZTYPE = 'Person' AND ZSOURCE IN ("
                + "SELECT DISTINCT ZIDENTIFIER FROM ZSOURCE WHERE (ZTYPE = 'salesforce'))))";
            // The outer query lists contact columns, skips tombstoned and hidden rows (NULL counts
            // as not set), keeps to Person and sorts by ZSORTKEY.
            Assert.StartsWith("SELECT ZISFAVORITE,", sql);
            Assert.Contains("FROM ZCONTACT WHERE (ZISTOMBSTONED = 0 OR ZISTOMBSTONED IS NULL) AND (ZISHIDDEN = 0 OR ZISHIDDEN IS NULL)", sql);
            Assert.EndsWith("AND ZTYPE = 'Person' AND ZRECORDID IN (" + ids + ") ORDER BY ZSORTKEY", sql);
        }

        /// <summary>
        /// A boolean on a column matches 1 or the text true, and NOTEQUAL wraps that in NOT. A null
        /// right side means null or empty. Numbers go unquoted, and key/value fields are cast to
        /// NUMERIC before comparing, for an int and a long alike.
        /// </summary>
        [Theory]
        [InlineData("Contact", "BEGINSWITH", "FirstName", "Ad", "ZFIRSTNAME LIKE 'Ad%'")]
        [InlineData("Contact", "ENDSWITH", "Department", "ing", "ZVALUE LIKE '\"%ing\"'")]
        [InlineData("Opportunity", "CONTAINS", "Name", "Big", "ZNAME LIKE '%Big%'")]
        [InlineData("Opportunity", "NOTEQUAL", "StageName", "Closed Lost", "ZSTAGENAME <> 'Closed Lost'")]
        [InlineData("Opportunity", "NOTEQUAL", "IsWon", true, "NOT(ZISWON = 1 OR ZISWON LIKE 'true')")]
        [InlineData("Contact", "EQUAL", "DoNotCall", true, "(ZVALUE = '1' OR ZVALUE LIKE 'true')")]
        [InlineData("Contact", "NOTEQUAL", "Department", null, "(NOT (ZVALUE IS NULL OR ZVALUE = ''))")]
        [InlineData("Opportunity", "GREATERTHAN", "Amount", 1000.5, "ZAMOUNT > 1000.5")]
        [InlineData("Opportunity", "LESSERTHANOREQUAL", "Probability", 50, "ZPROBABILITY <= 50")]
        [InlineData("Contact", "GREATERTHANOREQUAL", "NumberOfEmployees", 10, "CAST(ZVALUE AS NUMERIC) >= 10")]
        [InlineData("Contact", "LESSERTHAN", "Score", 5L, "CAST(ZVALUE AS NUMERIC) < 5")]
        public void ComparisonBecomesTheConditionOnItsColumn(string objectType, string op, string left, object right, string condition)
        {
            Assert.Contains(condition, Generate(objectType, Leaf(op, left, right)));
        }

        [Fact]
        public void EqualToEmptyAlsoSelectsContactsWithoutTheField()
        {
            // An empty right side selects both contacts whose Department row is null or empty and
            // contacts that have field rows but no Department row, joined by UNION ALL.
            var sql = Generate("Contact", Leaf("EQUAL", "Department", ""));

            Assert.Contains("ZRECORDID IN (SELECT * FROM (SELECT DISTINCT ZCONTACT FROM ZCONTACTFIELD WHERE (ZKEY='Department' AND ((ZVALUE IS NULL OR ZVALUE = '')))"
                + " UNION ALL SELECT DISTINCT ZCONTACT FROM ZCONTACTFIELD WHERE ZCONTACT NOT IN ( SELECT DISTINCT ZCONTACT FROM ZCONTACTFIELD WHERE ZKEY = 'Department')))", sql);
        }

        [Fact]
        public void CustomObjectFilterUsesItsPropertyColumnsTypeAndListSorting()
        {
            // The config maps FieldProperties in order to ZPROPERTY1 (Name) and ZPROPERTY2
            // (Color__c), and descending alphabetical sorting becomes ORDER BY ZSORTSTRING DESC.
            _host.Metadata["Widget__c"] = new MetadataObject { Fields = new Dictionary<string, FieldInfo>() };
            _host.CustomObjects["Widget__c"] = new CustomObjectConfig
            {
                Type = "Widget__c",
                FieldProperties = new[] { "Name", "Color__c" },
                List = new ListConfig { Sorting = new FieldSorting { SectionType = FieldSorting.SectionTypeAlphabetical, IsAscending = false } },
            };

            var sql = Generate("Widget__c", Node("AND", Leaf("SEARCH", null, "blue"), Leaf("BEGINSWITH", "Color__c", "bl")));

            Assert.Contains("ZIDENTIFIER IN (SELECT * FROM (SELECT DISTINCT ZIDENTIFIER FROM ZCUSTOMOBJECT WHERE ZTYPE = 'Widget__c' AND ( (ZPROPERTY1 LIKE '%blue%') OR", sql);
            Assert.Contains("INTERSECT SELECT DISTINCT ZIDENTIFIER FROM ZCUSTOMOBJECT WHERE ZTYPE = 'Widget__c' AND (ZPROPERTY2 LIKE '\"bl%\"')))", sql);
            Assert.EndsWith("ORDER BY ZSORTSTRING DESC", sql);

            // A negated filter selects from every custom object, so the final query keeps to the type.
            Assert.EndsWith("AND ZTYPE = 'Widget__c' ORDER BY ZSORTSTRING DESC", Generate("Widget__c", Node("NOT", Leaf("BEGINSWITH", "Color__c", "bl"))));
        }

        private string Generate(string objectType, ReferenceFilterNode tree)
        {
            // Turns every run of whitespace into one space and trims the ends, so the expectations
            // do not depend on the builder's line breaks or indentation.
            return Regex.Replace(new CxQueryBuilder(_host).ForObject(objectType).Generate(tree), @"\s+", " ").Trim();
        }

        private static ReferenceFilterNode Node(string op, params ReferenceFilterNode[] children)
        {
            return new ReferenceFilterNode { Operator = op, Children = children };
        }

        /// <summary>
        /// A leaf has no children. Left names the field, or is null for SEARCH, and Right holds the
        /// value.
        /// </summary>
        private static ReferenceFilterNode Leaf(string op, string left, object right)
        {
            return new ReferenceFilterNode { Operator = op, Left = left, Right = right };
        }
    }
}
