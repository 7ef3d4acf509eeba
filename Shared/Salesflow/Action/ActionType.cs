/*
 * Lowercase string identifiers for action kinds. Comparisons against these values depend on that
 * exact casing.
 */
namespace Shared.Salesflow.Action
{
    public static class ActionType
    {
        public const string View = "view";
        public const string Create = "create";
        public const string Edit = "edit";
        public const string Delete = "delete";
        public const string PunchOut = "punchout";
        public const string Assistant = "assistant";
    }
}
