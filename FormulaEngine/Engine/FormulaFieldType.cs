namespace FormulaEngine.Engine
{
    /// <summary>
    /// The data type of a formula's result or of a field it reads. The metadata of each part names the same
    /// types in its own words; those names are aliases of the engine's.
    /// </summary>
    public enum FormulaFieldType
    {
        Unknown,
        Text,
        Number,
        Percent,
        Boolean,
        Date,
        DateTime,
        PickList,
        MultiPicklist,
        Reference,
        ParsableVelririxObject,
        FORMULA,
        Null,
        Invalid,

        /// <summary>
        /// Aliases share their target's value, so they compare equal to it, and ToString on such a
        /// value may print either name.
        /// </summary>
        String = Text,
        SINGLELINETEXT = Text,
        Numeric = Number,
        Integer = Number,
        Picklist = PickList,
        MultiSelectPicklist = MultiPicklist
    }
}
