using System.Collections.Generic;
using FormulaEngine;
using FormulaEngine.Engine;
using Shared.Formula;

namespace SelreRia.Tests.ViewModel
{
    /// <summary>
    /// A record being edited, as a form hands it to the formula engine: field values by name.
    /// </summary>
    internal sealed class RecordResolver : IAccessorResolver
    {
        private readonly Dictionary<string, object> _values;

        public RecordResolver(Dictionary<string, object> values)
        {
            _values = values;
        }

        public Mode GetMode() => Mode.Edit;

        public Result GetFieldValue(string fieldName, bool isPreviousValue)
        {
            // A field not in the map reads as a null value rather than an error.
            return Result.FromValue(_values.TryGetValue(fieldName, out var value) ? value : null);
        }

        public Result Resolve(params AccessorComponent[] components)
        {
            // A multi-part accessor reads only its first part, as a plain field name.
            return GetFieldValue(components[0].Accessor, false);
        }
    }
}
