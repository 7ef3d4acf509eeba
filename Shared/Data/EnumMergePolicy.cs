namespace Shared.Data
{
    /// <summary>
    /// Unknown is 0, so a field of this type that is left unset reads as Unknown.
    /// </summary>
    public enum MergePolicy
    {
        Unknown = 0,

        // incoming record will replace previously existing record
        OverwriteAll = 1,

        // incoming data will replace non-blank fields in the existing record
        OverwriteChanges = 2
    }
}
