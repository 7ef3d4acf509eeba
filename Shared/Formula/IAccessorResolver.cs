/*
 * Supplies formula values: the mode, a field's current or previous value, or an accessor path.
 */
using FormulaEngine;
using FormulaEngine.Engine;

namespace Shared.Formula
{
    public interface IAccessorResolver
    {
        Mode GetMode();

        Result GetFieldValue(string fieldName, bool isPreviousValue);

        Result Resolve(params AccessorComponent[] components);
    }
}
