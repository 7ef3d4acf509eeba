/*
 * Runs PriorValue over the $User.Name global reference through GetResult, with a Text result type.
 */
using FormulaEngine.Engine;
using Xunit;

namespace FormulaEngine.Tests.Windows.Functions
{
  public class PriorValueTest : BaseFormulaTest
  {
    protected override void Setup()
    {
      FormulaContext.FieldType = FormulaFieldType.Text;
    }

    [Fact]
    void Tests()
    {
      var result = GetResult("PriorValue($User.Name)");
    }
  }
}
