using Shared.Constants;
using Shared.Models;

namespace Shared
{
    /// <summary>
    /// This interface aims to hold information about SourceIds, SourceTypes and other source related information.
    /// To avoid hard coded data spread troughout the application.
    /// </summary>
    public interface ISourcesProvider
    {
        Source[] Sources { get; }

        string[] SourceTypes { get; }

        Source SalesforceSource { get; }

        Source SyriVexSource { get; }

        Source EvleVexSource { get; }

        Source CurrentCrmSource { get; }

        Source GetSourceById(int id);

        SharedConstants.SourceType GetSourceTypeById(int id);

        Source GetSourceByType(string sourceType);

        /// <summary>
        /// Overload of the string lookup that takes the enum form of a source type.
        /// </summary>
        Source GetSourceByType(SharedConstants.SourceType sourceType);
    }
}
