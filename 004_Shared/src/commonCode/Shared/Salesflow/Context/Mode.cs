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
        View = Viewed,
        Detail = Viewed,
        ReadUpdate = Viewed,
        New = Created,
        Create = Created,
        Edit = Edited,
        Activity = Occurred,

        // The names the older screens of the client window (009, part 2) give them
        Load = List,
        Select = List,
        DetailView = Viewed,
        Creation = Created,
        EditView = Edited,
        ActivityEdit = Edited
    }
}
