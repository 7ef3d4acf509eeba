namespace Shared
{
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using Shared.Models;

    /// <summary>
    /// Resolves a type:id reference to the record's names, through <see cref="ReferenceObject"/>.
    /// </summary>
    public class ReferenceProvider : IReferenceProvider
    {
        private readonly IServiceInteractions _serviceInteractions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceProvider"/> class.
        /// </summary>
        /// <param name="serviceInteractions">service interactions whose client service provider resolves references.</param>
        public ReferenceProvider(IServiceInteractions serviceInteractions)
        {
            _serviceInteractions = serviceInteractions;
        }

        /// <summary>
        /// Resolves a type:id reference.
        /// </summary>
        /// <param name="type">type.</param>
        /// <param name="id">record id.</param>
        /// <returns>Name, RecordId, RemoteId and SalesforceType of the record, or null when it is not found.</returns>
        public async Task<JObject> Resolve(string type, string id)
        {
            var reference = new ReferenceObject(type, id);
            // The callbacks must be set before GetReference, which resolves the record through
            // them.
            reference.SetClientServiceCallbacks(_serviceInteractions.ClientServiceProvider);
            var record = await reference.GetReference(true);
            if (record == null)
            {
                return null;
            }

            // The result carries exactly four keys: Name, RecordId, RemoteId and SalesforceType.
            return new JObject
            {
                ["Name"] = record.GetDisplayName(),
                ["RecordId"] = record.GetRecordId(),
                ["RemoteId"] = record.GetRemoteId(),
                ["SalesforceType"] = record.GetSalesforceType(),
            };
        }
    }
}
