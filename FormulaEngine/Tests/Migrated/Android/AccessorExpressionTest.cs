/*
 * Evaluates dotted accessor formulas against a nested dictionary stored as the context property
 * "json". The cases cover plain reads, a nested read, a numeric read and concatenation with
 * literals. Setup stores the dictionary, and each test evaluates one formula through the base
 * helpers: Evaluate returns the value, and GetResult returns the full result with its validity. A
 * text property concatenates freely with literals in either order. Joining the numeric property
 * with text, in either order, must give an invalid result.
 */
using System.Collections.Generic;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Migrated.Android
{
    public class AccessorExpressionTest : BaseFormulaTest
    {
        protected override void Setup()
        {
            // Formulas reach these keys as $json.key, and reach the inner dictionary by chaining a
            // second key, as in $json.sub_json.name.
            var jsonObject = new Dictionary<string, object>()
            {
                {"id", 42},
                {"name", "Velririx.ai"},
                {"bool", true},
                {"sub_json", new Dictionary<string, object>()
                    {
                        {"number", 11.1},
                        {"name", "Velririx"},
                    }
                }
            };

            FormulaContext.SetProperty("json", jsonObject);
        }

        [Fact]
        private void TestAccessorPropertyString()
        {
            string formula = "$json.name";
            object actual = Evaluate(formula);
            Assert.Equal("Velririx.ai", actual);
        }

        [Fact]
        private void TestAccessorPropertyStringConcat()
        {
            // "phone" is not a key of the dictionary, so the missing value adds nothing, and only
            // the separating space remains after the name.
            string formula = "$json.name & ' ' & $json.phone";
            object actual = Evaluate(formula);
            Assert.Equal("Velririx.ai ", actual);
        }

        [Fact]
        private void TestAccessorPropertyDeepString()
        {
            string formula = "$json.sub_json.name";
            object actual = Evaluate(formula);
            Assert.Equal("Velririx", actual);
        }

        [Fact]
        private void TestAccessorPropertyNumber()
        {
            FormulaContext.FieldType = FormulaFieldType.Number;
            // With no decimal places the numeric result comes back as an int, so it equals the
            // boxed int 42 and not 42.0.
            FormulaContext.NumberOfDigitsAfterDecimal = 0;
            string formula = "$json.id";
            object actual = Evaluate(formula);
            Assert.Equal(42, actual);
        }

        [Fact]
        private void TestConcatAccessorPropertyString()
        {
            string formula = "$json.name & \" Hello\"";
            object actual = Evaluate(formula);
            Assert.Equal("Velririx.ai Hello", actual);
        }

        [Fact]
        private void TestConcatAccessorPropertyNumber()
        {
            string formula = "$json.id & \" Hello\"";
            // A number joined to text is not converted to text; the result is invalid rather than
            // "42 Hello".
            Result result = GetResult(formula);
            Assert.False(result.IsValid());
        }

        [Fact]
        private void TestConcatStringAccessorProperty()
        {
            string formula = "\"Hello, \" & $json.name";
            object actual = Evaluate(formula);
            Assert.Equal("Hello, Velririx.ai", actual);
        }

        [Fact]
        private void TestConcatNumberAccessorProperty()
        {
            string formula = "\"Answer to life is \" & $json.id";
            Result result = GetResult(formula);
            Assert.False(result.IsValid());
        }
    }
}
