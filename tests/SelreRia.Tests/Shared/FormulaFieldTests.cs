/*
 * Checks how formulas are evaluated against an opportunity record with Amount 19.99. The tests
 * cover calculated fields held to their scale, a failing calculated field reading as blank, custom
 * functions, ISCHANGED against a previous value, and results converted to the declared field type.
 * The constructor builds one shared resolver from a service double that carries the Opportunity
 * metadata, and most tests evaluate against it. The custom functions only resolve after a
 * SalesflowManager has been constructed, so each test that uses one builds the manager before it
 * evaluates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FormulaEngine.Engine;
using Newtonsoft.Json.Linq;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models.Concrete;
using Shared.Models.Model;
using Shared.Salesflow;
using Shared.Salesflow.Formula;
using Xunit;
using Mode = Shared.Salesflow.Context.Mode;
using ModelObject = Shared.Salesflow.Context.ModelObject;

namespace SelreRia.Tests.Shared
{
    public class FormulaFieldTests
    {
        /// <summary>
        /// Broken__c allows three digits and no decimals, so 19.99 * 1000 = 19990 needs five digits
        /// and cannot be stored, which is what makes its evaluation fail.
        /// </summary>
        private readonly Dictionary<string, FieldInfo> _fields = new Dictionary<string, FieldInfo>
        {
            ["Amount"] = new FieldInfo { Name = "Amount", DataType = "currency", Precision = 18, Scale = 2 },
            ["Total__c"] = new FieldInfo { Name = "Total__c", DataType = "currency", Precision = 18, Scale = 2, Calculated = true, CalculatedFormula = "Amount * 1.075" },
            ["Broken__c"] = new FieldInfo { Name = "Broken__c", DataType = "currency", Precision = 3, Scale = 0, Calculated = true, CalculatedFormula = "Amount * 1000" },
        };

        private readonly SalesflowFormulaContext _resolver;

        public FormulaFieldTests()
        {
            // The metadata lets the field names in formulas, including the calculated ones,
            // resolve against _fields.
            var services = new ServiceInteractionsDouble(new Dictionary<string, MetadataObject> { ["Opportunity"] = new MetadataObject { Fields = _fields } });
            var opportunity = new Opportunity();
            // Amount 19.99 is the base value for every worked number in these tests.
            opportunity.FromJson(JObject.Parse("{ 'id': '1-006A', 'data': { 'Amount': 19.99 } }"));
            _resolver = SalesflowFormulaContext.From(new SalesflowContext(null, Mode.Viewed, new ModelObject(opportunity)), services);
        }

        [Fact]
        public void CalculatedFieldIsEvaluatedToItsScale()
        {
            // 19.99 * 1.075 = 21.48925, kept to the field's two decimals
            var result = VelririxFormula.From("Total__c").Evaluate(_resolver);

            Assert.Null(result.Error);
            Assert.Equal(21.49m, result.Value);
        }

        [Fact]
        public void FailingCalculatedFieldReadsAsBlank()
        {
            // Broken__c is too large for its three digits
            var result = VelririxFormula.From("ISBLANK(Broken__c)").Evaluate(_resolver);

            // The overflow is expected to produce a blank value rather than an error, so ISBLANK
            // yields true.
            Assert.Equal(true, result.Value);
        }

        [Fact]
        public void VelririxDateTimeSetsTheTimeOnTheDate()
        {
            new SalesflowManager(new ServiceInteractionsDouble()); // registers VelririxDateTime, as the program does
            // DATE supplies the day and the "13:30" text sets hour 13 and minute 30 on it, with
            // seconds left at zero.
            var result = VelririxFormula.From("VelririxDateTime(DATE(2024, 5, 6), \"13:30\")").Evaluate(_resolver);

            Assert.Equal(new DateTime(2024, 5, 6, 13, 30, 0), result.Value);
        }

        [Fact]
        public void MergedContactWhoseOriginalsHaveNoSortValueStillYieldsAContact()
        {
            var services = new ServiceInteractionsDouble(new Dictionary<string, MetadataObject>
            {
                ["Contact"] = new MetadataObject { Fields = new Dictionary<string, FieldInfo> { ["Title"] = new FieldInfo { Name = "Title", DataType = "string" } } },
            });
            new SalesflowManager(services); // registers VelririxChooseFromMergedContact
            var first = new CxContact(null) { Id = "1-003A" };
            var merged = new CxContact(null) { Id = "1-003M" };
            // The merged contact holds two originals, and neither has a Title value.
            merged.AttachOriginalContacts(new[] { first, new CxContact(null) { Id = "1-003B" } });
            var context = SalesflowFormulaContext.From(new SalesflowContext(null, Mode.Viewed, new ModelObject(merged)), services);

            // neither original has a Title: both are kept, in their order
            var result = VelririxFormula.From("VelririxChooseFromMergedContact(VelririxSalesflowValueForModelTypes(\"Contact\"), \"\", Title, \"descending\")").Evaluate(context);

            // Assert.Same checks reference identity, so the function must hand back the attached
            // original object itself: the first one in attach order.
            Assert.Same(first, result.Value);
        }

        [Theory]
        [InlineData(19.99, false)]
        [InlineData(25.0, true)]
        public void IsChangedComparesWithThePreviousValue(double previous, bool changed)
        {
            var field = new FieldInfo { Name = "F__c", DataType = "boolean", Calculated = true, CalculatedFormula = "ISCHANGED(Amount)" };
            // The double from InlineData is converted to decimal, and 19.99 becomes exactly
            // 19.99m, so that case compares equal to the current value and ISCHANGED yields false.
            var record = new EditedRecord((decimal)previous, 19.99m);

            var result = VelririxFormula.From(field.CalculatedFormula).Evaluate(new FormulaFieldContext(field, record));

            Assert.Equal(changed, result.Value);
        }

        /// <summary>
        /// A resolver for a record in edit mode. GetFieldValue returns the stored previous or
        /// current amount depending on the flag, whatever field is named, and Resolve always
        /// returns the current amount.
        /// </summary>
        private class EditedRecord : IAccessorResolver
        {
            private readonly decimal _previous, _current;

            public EditedRecord(decimal previous, decimal current)
            {
                _previous = previous;
                _current = current;
            }

            public FormulaEngine.Mode GetMode() => FormulaEngine.Mode.Edit;

            public Result GetFieldValue(string fieldName, bool isPreviousValue) => Result.FromValue(isPreviousValue ? _previous : _current);

            public Result Resolve(params AccessorComponent[] components) => Result.FromValue(_current);
        }

        [Theory]
        [InlineData("currency", 18, 3, 0, "Amount * 1.075", "21.489")]
        [InlineData("double", 4, 0, 0, "Amount * 2", "40")]
        [InlineData("int", 0, 0, 2, "Amount * 2", "40")]
        [InlineData("int", 0, 0, 1, "Amount * 2", "error")]
        [InlineData("percent", 5, 2, 0, "Amount / 300", "6.66")]
        [InlineData("string", 0, 0, 0, "TEXT(Amount)", "19.99")]
        [InlineData("string", 0, 0, 0, "Amount * 2", "error")]
        [InlineData("boolean", 0, 0, 0, "Amount > 10", "True")]
        [InlineData("checkbox", 0, 0, 0, "Amount * 2", "error")]
        [InlineData("date", 0, 0, 0, "Amount", "error")]
        public void ResultTakesTheFieldType(string dataType, int precision, int scale, int digits, string formula, string expected)
        {
            // Worked cases: currency with scale 3 gives 21.48925 kept as 21.489; double with
            // precision 4 turns 39.98 into 40; int with two digits holds 40, but with one digit it
            // fails. For percent, 19.99 / 300 = 0.06663… is expected as 6.66, that is, times 100
            // kept to two decimals. The string, checkbox and date fields reject a numeric result.
            var field = new FieldInfo { Name = "F__c", DataType = dataType, Precision = precision, Scale = scale, Digits = digits, Calculated = true, CalculatedFormula = formula };

            var result = VelririxFormula.From(field.CalculatedFormula).Evaluate(new FormulaFieldContext(field, _resolver));

            // Any error is reduced to the text "error". Values are formatted with the invariant
            // culture, so decimals print with a dot and booleans print as "True".
            Assert.Equal(expected, result.Error != null ? "error" : System.Convert.ToString(result.Value, CultureInfo.InvariantCulture));
        }
    }
}
