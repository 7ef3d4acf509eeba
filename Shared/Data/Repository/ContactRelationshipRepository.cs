using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Contact;
using Shared.Data.Repository.Service.Converters;
using NorvoRo;
using System;
using System.Collections.Immutable;

namespace Shared.Data.Repository
{
    /// <summary>
    /// Reads contact relationship rows from a content database context and returns them as
    /// converted ContactRelationship items, either all of them or filtered in memory by contact,
    /// key or type.
    /// </summary>
    public class ContactRelationshipRepository
    {
        /// <summary>
        /// Name passed to the context's Lock, so readers using the same name are serialised against
        /// each other.
        /// </summary>
        private const string CONTACT_RELATIONSHIP_DB_LOCK_NAME = "ContactRelationshipRepository";
        private static ImmutableList<string> TABLE_FIELDS;
        private static ImmutableDictionary<string, string> SEARCH_FIELDS;

        /// <summary>
        /// Called once per query; each call yields a new context that the query disposes when done.
        /// </summary>
        private readonly Func<IContentDbContext> _dbContextGenerator;
        private readonly IMetadataProvider _metadataProvider;
        private readonly ISourcesProvider _sourcesProvider;
        private readonly IVelririxLogFactory _logFactory;
        private readonly IVelririxLogger _logger;
        private readonly IClientServiceProvider _clientServiceProvider;

        public ContactRelationshipRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider,
            ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null)
        {
            _dbContextGenerator = dbContextGenerator;
            _metadataProvider = metadataProvider;
            _sourcesProvider = sourcesProvider;
            _logFactory = logFactory;
            _clientServiceProvider = csp;
            _logger = _logFactory.Create(this);
            _logger.Debug("Email Repo Created", ".ctor");

            // These static lists are rebuilt on every construction, so the last instance
            // constructed sets them for all instances.
            TABLE_FIELDS = new List<string>()
            {
                "ZCONTACT",
                "ZIDENTIFIER",
                "ZKEY",
                "ZTYPE",
            }.ToImmutableList();

            SEARCH_FIELDS = new Dictionary<string, string>()
            {
                {"ZCONTACT", "contact"},
                {"ZIDENTIFIER", "identifier"},
                {"ZTYPE", "type"},
            }.ToImmutableDictionary();
        }

        /// <summary>
        /// Blocks the caller until the query finishes; Task.Run moves the async work onto the
        /// thread pool before .Result waits on it.
        /// </summary>
        public IList<T> GetAll<T>()
        {
            return Task.Run(() => _GetAll<T>()).Result;
        }

        public IList<T> GetAllByContact<T>(string contactId)
        {
            return Task.Run(() => _GetAllByContact<T>(contactId)).Result;
        }

        public IList<ContactRelationship> GetAllByKey(string key)
        {
            return Task.Run(() => _GetAllByKey(key)).Result;
        }

        public IList<ContactRelationship> GetAllByType(string type)
        {
            return Task.Run(() => _GetAllByType(type)).Result;
        }

        /// <summary>
        /// The result is cast with as, so it is a list only when T is ContactRelationship; any
        /// other T gives null.
        /// </summary>
        private async Task<List<T>> _GetAll<T>(bool isClient = true)
        {
            // The default call re-enters itself with isClient false on a pool thread, and the
            // second pass does the actual query.
            if (isClient)
                return await Task.Run(() => _GetAll<T>(false));

            return await Task.Run(async () =>
            {
                // The context is disposed only after the lock is released, because the using
                // blocks unwind in reverse order.
                using (IContentDbContext dbContext = _dbContextGenerator())
                using (await dbContext.Lock(CONTACT_RELATIONSHIP_DB_LOCK_NAME))
                {
                    // The whole table is materialised before conversion, so every row is loaded
                    // and converted on each call.
                    List<ContactRelationship> items =
                        dbContext.ZCONTACTRELATIONSHIP.ToList().Select(VelririxContactRelationshipConverter.ConvertDbToItem).ToList();

                    // An empty table still yields a non-null, fresh empty list.
                    return items.Any() ? items : new List<ContactRelationship>();
                }
            }) as List<T>;
        }

        /// <summary>
        /// Same two-pass pattern and as-cast to List&lt;T&gt; as _GetAll, but this path takes no
        /// lock.
        /// </summary>
        private async Task<IList<T>> _GetAllByContact<T>(string contactId, bool isClient = true)
        {
            if (isClient)
                return await Task.Run(() => _GetAllByContact<T>(contactId, false));

            return await Task.Run(() =>
            {
                using (IContentDbContext dbContext = _dbContextGenerator())
                {
                    // Filtering runs in memory after conversion; for rows whose contact ids are A,
                    // B and A, a contactId of A returns two items.
                    List<ContactRelationship> items =
                        dbContext.ZCONTACTRELATIONSHIP.ToList()
                            .Select(VelririxContactRelationshipConverter.ConvertDbToItem).Where(x => x.GetContactId().Equals(contactId)).ToList();

                    return items.Any() ? items : new List<ContactRelationship>();
                }
            }) as List<T>;
        }

        /// <summary>
        /// Returns IList&lt;ContactRelationship&gt; directly, so it needs no cast, unlike the
        /// generic readers.
        /// </summary>
        private async Task<IList<ContactRelationship>> _GetAllByKey(string key, bool isClient = true)
        {
            if (isClient)
            {
                return await Task.Run(() => _GetAllByKey(key, false));
            }

            return await Task.Run(() =>
            {
                using (IContentDbContext dbContext = _dbContextGenerator())
                {
                    // Matches keys with string Equals, which is case-sensitive, so a key of k does
                    // not match a stored key of K.
                    List<ContactRelationship> items =
                        dbContext.ZCONTACTRELATIONSHIP.ToList()
                            .Select(VelririxContactRelationshipConverter.ConvertDbToItem).Where(x => x.GetKey().Equals(key)).ToList();

                    return items.Any() ? items : new List<ContactRelationship>();
                }
            });
        }

        /// <summary>
        /// Its public wrapper is GetAllByType, but the filter compares the given type with each
        /// item's GetSalesforceType value.
        /// </summary>
        private async Task<IList<ContactRelationship>> _GetAllByType(string type, bool isClient = true)
        {
            if (isClient)
            {
                return await Task.Run(() => _GetAllByType(type, false));
            }

            return await Task.Run(() =>
            {
                using (IContentDbContext dbContext = _dbContextGenerator())
                {
                    // When no item's type matches, the ternary below returns a fresh empty list.
                    List<ContactRelationship> items =
                        dbContext.ZCONTACTRELATIONSHIP.ToList()
                            .Select(VelririxContactRelationshipConverter.ConvertDbToItem).Where(x => x.GetSalesforceType().Equals(type)).ToList();

                    return items.Any() ? items : new List<ContactRelationship>();
                }
            });
        }
    }
}
