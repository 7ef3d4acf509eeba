/*
 * Reads and writes a record's field values by key, with or without a data type. It also reports
 * metadata type, Salesforce flags and sync status, refreshes asynchronously and resolves reference
 * fields into objects.
 */
using System.Threading.Tasks;
using Shared;
using Shared.Models;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;

namespace ViewModel.Models.Interface
{
    public interface IFieldValueProvider
    {
        object GetValue(string key);

        object GetValue(string key, string dataType);

        string MetaDataTypeName { get; }

        bool IsSalesForce { get; }

        bool IsSalesforceEditable { get; }

        void SetValue(string key, object value);

        Task RefreshAsync();

        RecordSyncStatus GetRecordSyncStatus();

        Task<IReferenceable> GetResolvedReferenceAsync(string fieldName, IClientServiceProvider csp = null);

        ReferenceObject AsReferenceObject();
    }
}
