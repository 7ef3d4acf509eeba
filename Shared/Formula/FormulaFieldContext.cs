/*
 * Adapts one metadata field to the formula engine's context interface. Type, blank handling and
 * digit counts come from FormulaUtil's readers of the field's data type. Current values, previous
 * values and the mode are all delegated to the accessor resolver passed in.
 */
using FormulaEngine;
using FormulaEngine.Engine;
using Shared.Metadata;

namespace Shared.Formula
{
    public class FormulaFieldContext : IFormulaContext
    {
        private readonly FieldInfo _field;
        private readonly IAccessorResolver _accessorResolver;

        public FormulaFieldContext(FieldInfo field, IAccessorResolver accessorResolver)
        {
            _field = field;
            _accessorResolver = accessorResolver;
        }

        public bool IsCalculated => _field.Calculated;

        public BlankBehavior BlankBehavior => FormulaUtil.BlankBehaviorForDataType(_field);

        public int NumberOfDigitsBeforeDecimal => FormulaUtil.DigitsBeforeDecimal(_field);

        public int NumberOfDigitsAfterDecimal => FormulaUtil.DigitsAfterDecimal(_field);

        public Mode Mode => _accessorResolver.GetMode();

        /// <summary>
        /// Maps the listed text and number types here and sends every other type to
        /// FormulaUtil.GetFormulaFieldType, which gives the same answer for the listed ones, so
        /// "currency" yields Integer either way.
        /// </summary>
        public FormulaFieldType FieldType
        {
            get
            {
                switch (_field.DataType)
                {
                    case "int":
                    case "double":
                    case "currency":
                        return FormulaFieldType.Integer;
                    case "percent":
                        return FormulaFieldType.Percent;
                    case "phone":
                    case "url":
                    case "email":
                    case "textarea":
                    case "string":
                        return FormulaFieldType.String;
                    default:
                        return FormulaUtil.GetFormulaFieldType(_field.DataType);
                }
            }
        }

        /// <summary>
        /// Reads the current value through Resolve with a single accessor built from the name, and
        /// the previous value through GetPreviousValue, then compares them with object.Equals. Two
        /// nulls count as unchanged, and boxed numbers must match in type as well as value.
        /// </summary>
        public bool IsValueChanged(string fieldName)
        {
            var previousValue = GetPreviousValue(fieldName);
            return !Equals(Resolve(new AccessorComponent(fieldName, null, false)).Value, previousValue.Value);
        }

        public Result GetPreviousValue(string fieldName)
        {
            return _accessorResolver.GetFieldValue(fieldName, true);
        }

        public Result Resolve(params AccessorComponent[] accessors)
        {
            return _accessorResolver.Resolve(accessors);
        }
    }
}
