namespace Shared.Models.CoreModel
{
    /// <summary>
    /// Entity numbers (Z_ENT) of the content database, as its Z&lt;entity&gt;_ columns name them
    /// (ZCONTACTFIELD.Z3_CONTACT, ZOPPORTUNITY*.Z37_OPPORTUNITY).
    /// </summary>
    public static class EntityType
    {
        /// <summary>
        /// Must equal the Z_ENT number behind the Z37_ column prefix.
        /// </summary>
        public const int Opportunity = 37;
    }
}
