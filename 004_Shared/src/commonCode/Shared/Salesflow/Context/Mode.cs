namespace Shared.Salesflow.Context
{
    public enum Mode
    {
        List,
        Viewed,
        Created,
        Edited,
        Occurred
    }
}
