/*
 * Turns record references into loaded objects by routing on the type name to the contact,
 * opportunity, user or custom-object repository, and keeps the results in a per-instance
 * MemoryCache keyed by identifier. Building a new runtime, under a static lock, disposes the cache
 * and event subscription of the previously built one, so only the latest instance keeps them. The
 * subscription keeps the cache current: data-modified events evict every non-create item by id and
 * refresh the current user and organization when user, profile, role or organization types change,
 * and favorite events evict the listed ids. Save and ListRelatedItems route by type the same way
 * but bypass the cache.
 */
namespace Shared
{
    using Models.Abstract;
    using Models.Concrete;
    using Repos;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Runtime.Caching;
    using System.Threading.Tasks;
    using NorvoRo;
    using static Shared.Constants.SharedConstants;
    using DataChangedEventType = DataModifiedEvent.ModificationType;

    public class AmoRuntime
    {
        /// <summary>
        /// Static lock, so two runtimes built at once cannot both read and replace _oldInstance.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// The most recently built runtime; the next constructor disposes its cache and event
        /// subscription.
        /// </summary>
        private static AmoRuntime _oldInstance;
        private readonly MemoryCache _cache;
        private readonly IServiceInteractions _serviceInteractions;
        private readonly Func<IContentDbContext> _dbContextGenerator;
        private readonly IDisposable _dataObserver;

        public CxCustomObjectRepo CustomObjectRepo { get; set; }
        public CxUser CurrentUser { get; private set; }
        public CxOrganization CurrentOrganization { get; private set; }

        /// <summary>
        /// Custom object type names, read once from configuration in the constructor; types
        /// configured later are not recognized by this instance.
        /// </summary>
        private readonly HashSet<string> _customTypes;

        private bool IsCustomObject(string type) => _customTypes.Contains(type);

        /// <summary>
        /// Returns x typed as T when it is a non-null T; for a non-null x of another type it throws
        /// InvalidCastException naming the runtime type and T.
        /// </summary>
        private T AutoCast<T>(object x)
        {
            if (x is T x2)
                return x2;
            else
                throw new InvalidCastException("Unable to convert " + x.GetType().Name + " to " + typeof(T).Name);
        }

        /// <summary>
        /// Null results are not stored, so a missing record is fetched again on each lookup.
        /// MemoryCache.Add does not replace an existing key, and the sliding expiry drops an entry
        /// ten minutes after its last access.
        /// </summary>
        private CruxObject Cache(string id, CruxObject amo)
        {
            if (amo == null)
                return null;
            _cache.Add(id, amo, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(10) });
            return amo;
        }

        /// <summary>
        /// Loads the user first and then the organization, setting each property as soon as its own
        /// call returns.
        /// </summary>
        private async Task UpdateCurrentUser()
        {
            CurrentUser = await UserRepo.GetCurrentUser();
            CurrentOrganization = await UserRepo.GetCurrentOrg();
        }

        public AmoRuntime(IServiceInteractions serviceInteractions, Func<IContentDbContext> dbContextGenerator)
        {
            lock (_locker)
            {
                if(_oldInstance != null)
                {
                    _oldInstance._cache.Dispose();
                    _oldInstance._dataObserver?.Dispose();
                    _oldInstance = null;
                }
                // A Guid in the name gives each runtime its own cache, separate from any earlier
                // instance's.
                _cache = new MemoryCache($"AMO:{Guid.NewGuid()}");
                _serviceInteractions = serviceInteractions;
                _dbContextGenerator = dbContextGenerator;

                ContactRepo = new CxContactRepo(_serviceInteractions, _dbContextGenerator);
                OpportunityRepo = new CxOpportunityRepo(_serviceInteractions, _dbContextGenerator);
                UserRepo = new CxUserRepo(_serviceInteractions, _dbContextGenerator);
                CustomObjectRepo = new CxCustomObjectRepo(_serviceInteractions, _dbContextGenerator);

                // Missing configuration, whether a null list or a null projection, leaves an empty
                // set, so no type counts as custom.
                _customTypes = _serviceInteractions.DbConfigProvider.GetAllCustomObjectConfig()?.Select(x => x.Type)?.ToHashSet() ?? new HashSet<string>();
                // Not awaited, so CurrentUser and CurrentOrganization stay null until this
                // background load finishes.
                _ = Task.Run(async () => await UpdateCurrentUser());
                _dataObserver = _serviceInteractions.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
                {
                    if (e is DataModifiedEvent data)
                    {
                        // Creates are skipped because nothing is cached under a new id yet; edits,
                        // deletes, id changes, merges and references evict the entry under the
                        // item's Id.
                        foreach (var item in data.ModifiedItems.Where(x => x.Modification != DataChangedEventType.Create))
                        {
                            _cache.Remove(item.Id);
                        }

                        // Any change to user, profile, role or organization data can alter the
                        // current user or organization, so both are reloaded in the background.
                        if (data.ModifiedItems.Any(x => x.Type == META_USER || x.Type == META_USER_PROFILE || x.Type == META_USER_ROLE || x.Type == META_ORGANIZATION))
                        {
                            _ = Task.Run(async () => await UpdateCurrentUser());
                        }
                    }
                    else if (e is FavoriteEvent favorite)
                    {
                        // Evicts each favorited or unfavorited id, so the next ResolveReference
                        // reloads it from its repository.
                        foreach (var item in favorite.Ids)
                        {
                            _cache.Remove(item);
                        }
                    }
                }));

                // Recorded under the lock, so the next runtime built disposes this one's
                // resources.
                _oldInstance = this;
            }
        }

        public CxContactRepo ContactRepo { get; }

        public CxOpportunityRepo OpportunityRepo { get; }

        public CxUserRepo UserRepo { get; }
        /// <summary>
        /// Reads the repositories directly, never touching the cache. Types it does not recognize,
        /// including the user type, return null instead of throwing. Custom objects go through the
        /// runtime held by the service interactions, not through this instance's repository.
        /// </summary>
        public async Task<CruxObject> ResolveUnCached(AmoReference reference)
        {
            if (reference == null)
            {
                return null;
            }

            switch (reference.Type)
            {
                case "Account":
                case "Lead":
                case "Contact":
                    return await ContactRepo.Get(reference.Identifier);

                case "Opportunity":
                    return await OpportunityRepo.Get(reference.Identifier);

                default:
                    if (IsCustomObject(reference.Type))
                    {
                        return await _serviceInteractions.AmoRuntime.CustomObjectRepo.Get(reference.Identifier);
                    }
                    break;
            }
            return null;
        }
        /// <summary>
        /// The cache key is the Identifier alone, not type plus identifier: a cached Contact with
        /// id "42" is returned for any reference whose Identifier is "42". Hits return at once;
        /// misses load from the matching repository and cache a non-null result. An unknown type
        /// throws InvalidOperationException, unlike ResolveUnCached.
        /// </summary>
        public async Task<CruxObject> ResolveReference(AmoReference reference)
        {
            if (reference == null)
            {
                return null;
            }

            var id = reference.Identifier;
            if (_cache.Contains(id))
            {
                // The null-conditional covers an entry that expires between the Contains check and
                // this read, which then yields null.
                return (_cache.GetCacheItem(id)?.Value as CruxObject);
            }

            switch (reference.Type)
            {
                case "Account":
                case "Contact":
                case "Lead":
                    {
                        var tmp = id;
                        var result = await ContactRepo.Get(id);
                        return Cache(tmp, result);
                    }
                case "Opportunity":
                    {
                        var tmp = id;
                        var result = await OpportunityRepo.Get(id);
                        return Cache(tmp, result);
                    }
            }
            if (reference.Type == META_USER)
            {
                var tmp = id;
                var result = await UserRepo.Get(id);
                return Cache(tmp, result);
            }
            if (IsCustomObject(reference.Type))
            {
                var tmp = id;
                var result = await CustomObjectRepo.Get(id);
                return Cache(tmp, result);
            }
            throw new InvalidOperationException("Unknown object type " + reference.Type);
        }

        /// <summary>
        /// Objects of any other type, such as a CxUser, match no case and are ignored without
        /// error. The cache is not updated here.
        /// </summary>
        public async Task Save(CruxObject amo, bool needsSync)
        {
            switch (amo)
            {
                case CxContact contact:
                    await ContactRepo.Save(contact, needsSync);
                    break;
                case CxOpportunity opp:
                    await OpportunityRepo.Save(opp, needsSync);
                    break;
                case CxCustomObject customObject:
                    await CustomObjectRepo.Save(customObject, needsSync);
                    break;
            }
        }

        /// <summary>
        /// The opportunity repository is not passed targetModel. An unrecognized model returns null
        /// rather than an empty array.
        /// </summary>
        public async Task<CruxObject[]> ListRelatedItems(string targetModel, string relationKey, string amoId)
        {
            switch (targetModel)
            {
                case "Account":
                case "Contact":
                case "Lead":
                    return await ContactRepo.ListRelatedItems(targetModel, relationKey, amoId);
                case "Opportunity":
                    return await OpportunityRepo.ListRelatedItems(relationKey, amoId);
                default:
                    if (IsCustomObject(targetModel))
                        return await CustomObjectRepo.ListRelatedItems(targetModel, relationKey, amoId);
                    break;
            }
            return null;
        }
    }
}
