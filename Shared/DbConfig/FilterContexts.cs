/*
 * Names the two filter contexts, "tab" and "picker".
 */
namespace Shared.DbConfig
{
    public static class FilterContexts
    {
        public const string Tab = "tab";
        public const string Picker = "picker";
    }
}
