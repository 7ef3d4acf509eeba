/*
 * Contract for a configurable action: identity, label and colour, type strings, value
 * dictionaries, a validity check against service interactions, and a UI flag.
 */
namespace Shared.Salesflow.Action
{
    using System.Collections.Generic;

    public interface IVelririxAction
    {
        string Id { get; }
        string Label { get; }
        string Type { get; }
        string ModelType { get; }
        string LabelColor { get; }
        bool IsAuxiliary { get; }

        Dictionary<string, string> FormulaValues { get; }
        Dictionary<string, object> CustomValues { get; }

        bool IsValid(IServiceInteractions serviceInteractions);
        bool ShouldShowUi();
    }
}
