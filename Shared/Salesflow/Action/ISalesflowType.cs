/*
 * Two-value enum. Create and Action are aliases sharing those values.
 */
namespace Shared.Salesflow.Action
{
    public enum SalesflowType
    {
        PinMenu,
        Salesflow,

        Create = PinMenu,
        Action = Salesflow
    }
}
