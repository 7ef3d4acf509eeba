/*
 * ISNULL is true only for null; unlike ISBLANK, it treats the empty text '' as not null. A Boolean
 * argument or a picklist field makes the formula invalid, while multi-select picklist and
 * reference fields are accepted.
 */
using System;
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Functions
{
  public class IsNullTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Unknown;
    }

    [Theory]
    [InlineData("IsNull(1)", false)]
    [InlineData("IsNull(1.1)", false)]
    [InlineData("IsNull('')", false)]
    [InlineData("IsNull(null)", true)]
    void ValidDataTypeTests(string formula, object expected)
    {
      var result = Evaluate(formula);
      Assert.Equal(expected, result);
    }

    [Theory]
    [InlineData("IsNull(false)")]
    void InvalidDataTypeTests(string formula)
    {
      var result = GetResult(formula);
      Assert.False(result.IsValid());
    }

    [Fact]
    void PicklistFieldTest()
    {
      // plist is declared only through metadata, so the rejection comes from its PickList type
      // alone.
      FormulaContext.SetMetadata("plist", new FieldMetadata { Type = FormulaFieldType.PickList });
      var result = GetResult("IsNull(plist)");
      Assert.False(result.IsValid());
    }

    [Fact]
    void MultiPicklistFieldTest()
    {
      FormulaContext.SetMetadata("mplist", new FieldMetadata { Type = FormulaFieldType.MultiPicklist });
      // mplist has metadata but no value set, and ISNULL still answers false for this type.
      var result = Evaluate("IsNull(mplist)");
      Assert.Equal(false, result);
    }

    [Fact]
    void ReferenceFieldTest()
    {
      FormulaContext.SetMetadata("reflist", new FieldMetadata { Type = FormulaFieldType.Reference });
      // Like the multi-select picklist, a reference field with no value set yields false rather
      // than true.
      var result = Evaluate("IsNull(reflist)");
      Assert.Equal(false, result);
    }
  }
}
