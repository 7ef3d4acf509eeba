/*
 * Describes a formula value's field: its name, result type, digit limits before and after the
 * decimal point, formula flag and blank behavior.
 */
using FormulaEngine.Engine.Function;
using System;

namespace FormulaEngine.Engine
{
    public class FieldMetadata
    {
        public string Name;
        public FormulaFieldType Type;
        public int DigitsBeforeDecimal;
        public int DigitsAfterDecimal;
        public bool IsFormulaField;
        public BlankBehavior BlankBehavior;
    }
}
