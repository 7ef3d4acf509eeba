namespace FormulaEngine.Engine
{
    /// <summary>
    /// What a formula is evaluated against: the field that it computes and the values that its accessors name.
    /// </summary>
    public interface IFormulaContext
    {
        /// <summary>Whether the field is a calculated (formula) field.</summary>
        bool IsCalculated { get; }

        /// <summary>How the field treats a blank value.</summary>
        BlankBehavior BlankBehavior { get; }

        /// <summary>Digits allowed before the decimal point of a Number or Percent result.</summary>
        int NumberOfDigitsBeforeDecimal { get; }

        /// <summary>Digits kept after the decimal point of a Number or Percent result.</summary>
        int NumberOfDigitsAfterDecimal { get; }

        /// <summary>Whether the record is being created, edited or read.</summary>
        Mode Mode { get; }

        /// <summary>The type that the result is converted to.</summary>
        FormulaFieldType FieldType { get; }

        /// <summary>Whether the named field has changed since the record was loaded.</summary>
        bool IsValueChanged(string fieldName);

        /// <summary>The value that the named field had when the record was loaded.</summary>
        Result GetPreviousValue(string fieldName);

        /// <summary>Resolves an accessor such as <c>Account.Name</c> or <c>$User.Id</c>.</summary>
        Result Resolve(params AccessorComponent[] accessors);
    }
}
