namespace Shared
{
    using System.Collections.Generic;
    using Metadata;

    /// <summary>
    /// Sales cloud metadata.
    /// </summary>
    public interface IMetadataProvider
    {
        /// <summary>
        /// Division map.
        /// </summary>
        Dictionary<string, int> DivisionMap { get; }

        /// <summary>
        /// Provides a metadata object by name.
        /// </summary>
        /// <param name="objectName">object name.</param>
        /// <returns>object descriptor.</returns>
        MetadataObject GetObjectMetadata(string objectName);
    }
}
