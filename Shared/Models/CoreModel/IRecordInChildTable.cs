/*
 * Contract for records in a child table: key/value fields tied to a parent record, with cloning,
 * copying, lookup by key within a list, labels and an emptiness check.
 */
using Shared.Models.Model;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Shared.Models.CoreModel
{
    public interface IRecordInChildTable : IModelField
    {
        T Clone<T>() where T : IRecordInChildTable;

        void CopyFrom<T>(T item) where T : IRecordInChildTable;

        object FindInListByKey<T>(IList<T> list, string keyToFind) where T : IRecordInChildTable;

        IList<string> GetAdditionalKeyValues();

        ImmutableList<string> GetEffectivePrimaryKeyValues<T>(IList<T> list, string parentRecordId) where T : IRecordInChildTable;

        string GetLabel();

        bool IsEmpty();
    }
}
