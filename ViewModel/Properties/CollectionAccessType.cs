using System;

namespace ViewModel.Properties
{
    /// <summary>
    /// CollectionAccessType can be used to indicate the way the method uses collection-type argument.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>
        /// Method does not use or modify content of the collection.
        /// </summary>
        None = 0,

        /// <summary>
        /// Method only reads content of the collection but does not modify it.
        /// </summary>
        Read = 1,

        /// <summary>
        /// Method can change content of the collection but does not add new elements.
        /// </summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// Equals ModifyExistingContent (2) plus 4, a bit with no named member, and excludes Read
        /// (1).
        /// </summary>
        UpdatedContent = 6
    }
}
