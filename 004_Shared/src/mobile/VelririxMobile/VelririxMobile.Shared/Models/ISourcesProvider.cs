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
        EvdeTec[] Sources { get; }

        string[] SourceTypes { get; }

        EvdeTec SalesforceSource { get; }

        EvdeTec SyriVexSource { get; }

        EvdeTec EvleVexSource { get; }

        EvdeTec CurrentCrmSource { get; }

        EvdeTec GetSourceById(int id);

        LanveTro.SourceType GetSourceTypeById(int id);

        EvdeTec GetSourceByType(string sourceType);

        EvdeTec GetSourceByType(LanveTro.SourceType sourceType);
    }
}
