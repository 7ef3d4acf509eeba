/*
 * String tokens that name query comparison, text-match and logical operators.
 */
namespace Shared.Repos
{
    public static class CxQueryOperators
    {
        public const string CONTAINS = "CONTAINS";
        public const string BEGINSWITH = "BEGINSWITH";
        public const string ENDSWITH = "ENDSWITH";

        public const string EQUAL = "EQUAL";
        /// <summary>
        /// Token values drop underscores, so NOT_EQUAL is NOTEQUAL. Match these strings, not the
        /// constant names.
        /// </summary>
        public const string NOT_EQUAL = "NOTEQUAL";

        public const string GREATER_THAN = "GREATERTHAN";
        public const string GREATER_THAN_OR_EQUAL = "GREATERTHANOREQUAL";
        public const string LESSER_THAN = "LESSERTHAN";
        /// <summary>
        /// Shares the LESSER spelling with LESSER_THAN, which gives LESSERTHANOREQUAL.
        /// </summary>
        public const string LESS_THAN_OR_EQUAL = "LESSERTHANOREQUAL";

        public const string NOT = "NOT";

        public const string AND = "AND";
        public const string OR = "OR";
        public const string SEARCH = "SEARCH";
    }
}
