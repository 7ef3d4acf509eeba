/*
 * Trigger modes. The aliases below map many names onto the seven base values, so each alias
 * compares equal to its base.
 */
namespace Shared.Salesflow.Context
{
    public enum Mode
    {
        List,
        Viewed,
        Created,
        Edited,
        Occurred,
        Continue,
        NavigateTo,

        // The names the client window (009) gives the same triggers
        Show = List,
        Plan = List,
        Landing = List,
        Browse = List,
        Unspecified = List,
        Default = List,
        Load = List,
        Select = List,
        View = Viewed,
        Detail = Viewed,
        DetailView = Viewed,
        ReadUpdate = Viewed,
        New = Created,
        Create = Created,
        Creation = Created,
        Edit = Edited,
        EditView = Edited,
        ActivityEdit = Edited,
        Activity = Occurred
    }
}
