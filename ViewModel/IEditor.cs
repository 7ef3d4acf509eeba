namespace ViewModel
{
    /// <summary>
    /// Marks a view model that edits something: the stack treats it as an editor,
    /// and navigation pops editors off the stack before it moves on.
    /// </summary>
    public interface IEditor
    {
    }
}
