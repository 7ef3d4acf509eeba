namespace FormulaEngine
{
    /// <summary>
    /// What is being done with the record that a formula reads: ISNEW, ISCHANGED and PRIORVALUE depend on it.
    /// </summary>
    public enum Mode
    {
        /// <summary>
        /// As the first member, SIMPLE is the enum's default value.
        /// </summary>
        SIMPLE,
        Create,
        New,
        Edit,
        Read,
        View,
        Activity
    }
}
