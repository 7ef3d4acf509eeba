namespace Shared.Salesflow.Action
{
    public enum SalesflowType
    {
        PinMenu,
        Salesflow
    }
}
