namespace FormulaEngine.Engine
{
    /// <summary>
    /// How a field treats a blank value. The metadata of each part names the same behaviours in its own words;
    /// those names are aliases of the engine's.
    /// </summary>
    public enum BlankBehavior
    {
        Unknown,
        TreatAsBlank,
        TreatAsZero,
        TreatAsFalse,
        BLANK,

        /// <summary>
        /// Aliases share their target's value, so a name taken from part metadata compares equal to
        /// the engine's behaviour.
        /// </summary>
        NotDefined = Unknown,
        DefaultNull = Unknown,
        BlankStringIsValue = TreatAsBlank,
        NULLAsEmptyString = TreatAsBlank,
        BlankNumberIsZero = TreatAsZero,
        NULLAsZero = TreatAsZero,
        BlankBooleanIsFalse = TreatAsFalse,
        NULLAsFalse = TreatAsFalse
    }
}
