/*
 * Reads one user role row by identifier from the content database and builds a UserRole model with
 * its key/value field rows applied. GetCurrentUserRole opens a context from DbContextGenerator,
 * converts the matching ZUSERROLE row and attaches the client service provider. It then awaits
 * LoadFields, which opens its own context and applies the ZUSERROLEFIELD rows whose ZUSERROLE
 * equals the model's record id. Failures are logged, not thrown: a failed read returns null, and a
 * failed field load leaves the role partly filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Data.Repository.Service.Converters;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    public class ServiceUserRoleRepository : UserRoleRepository
    {
        /// <summary>
        /// csp has no default here, so callers must pass it explicitly, though null still compiles;
        /// all dependencies go to UserRoleRepository unchanged.
        /// </summary>
        public ServiceUserRoleRepository(Func<IContentDbContext> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp) : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Debug("N-Tier User Role (Service-Side) Repo Created");
        }

        public override async Task<UserRole> GetCurrentUserRole(string recordId)
        {
            // Everything runs in one thread-pool task, and the field load is awaited inside it, so
            // the result holds its fields on return.
            return await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            // Caught by the handler below, which turns a missing context into the
                            // same null result as other errors.
                            throw new NoDbConnectionException();
                        }

                        // First throws if no ZUSERROLE row has ZIDENTIFIER equal to recordId, and
                        // that becomes null through the catch. Field rows are matched later on the
                        // converted role's own record id.
                        var val = VelririxUserRoleConverter.ConvertDbToItem(dbContext.ZUSERROLE.First(x => x.ZIDENTIFIER == recordId));
                        if (val != null)
                        {
                            // Providers are attached before the field rows are applied.
                            val.SetClientServicesProviders(ServiceProvider);
                            await LoadChildTablesFully(val);
                        }
                        return val;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info(
                        $"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                    // Null is returned both for an absent role and for a database error; the Info
                    // log holds the difference.
                    return null;
                }
            });
        }

        /// <summary>
        /// Only field rows are loaded as child data, and GetCurrentUserRole awaits them through
        /// this one call.
        /// </summary>
        private async Task LoadChildTablesFully(UserRole role)
        {
            await LoadFields(role);
        }

        private async Task LoadFields(UserRole role)
        {
            var recordId = role.GetRecordId();
            // A null or whitespace id ends the load with an error log and a normal return, so the
            // role is still returned without fields.
            if (string.IsNullOrWhiteSpace(recordId))
            {
                const string r = "record id is invalid";
                Logger.Error(r, new ArgumentException(r));
                return;
            }

            await Task.Run(() =>
            {
                try
                {
                    // A second context, separate from the one GetCurrentUserRole keeps open, and
                    // disposed by its own using block.
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            return;
                        }

                        // A null ZUSERROLEFIELD set becomes an empty list, and the loop then
                        // applies nothing. Rows are fully read by ToList before any property
                        // changes.
                        var dbItems = dbContext.ZUSERROLEFIELD?.Where(x => recordId.Equals(x.ZUSERROLE)).ToList() ?? new List<ZUSERROLEFIELD>();
                        foreach (var dbItem in dbItems)
                        {
                            // Stopping between rows keeps the fields already set, and
                            // GetCurrentUserRole still returns that partial role.
                            if (isStop) return;
                            // One property per row, keyed by ZKEY and holding ZVALUE. For example,
                            // four matching rows set four properties.
                            role.SetProperty(dbItem.ZKEY, dbItem.ZVALUE);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged and dropped, so the caller still receives the role
                    // with any fields applied before it.
                    Logger.Info(
                        $"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                }
            });
        }
    

        #region Not reached

        // RepoFactory reads only the current user role through this repository (GetCurrentUserRole); the sync merges user roles
        // through the Cx repositories. The members below are reached by no caller.

        public override Task<bool> Create<T>(T amo) => throw NotReached(nameof(Create));
        /// <summary>
        /// Because these members are not async, the throw happens on the call itself rather than
        /// when a returned task is awaited.
        /// </summary>
        public override Task<bool> Delete<T>(T amo) => throw NotReached(nameof(Delete));
        public override Task<IList<T>> GetAll<T>(string whereClause = "", IList<string> bindVars = null, bool findHidden = true, string sortClause = "", int limit = 100) => throw NotReached(nameof(GetAll));
        public override Task<IList<T>> GetAllNonHidden<T>(string whereClause = "", IList<string> bindVars = null, string sortClause = "", int limit = 100) => throw NotReached(nameof(GetAllNonHidden));
        public override Task<T> GetByRecordId<T>(string recordId, bool findHidden = false, bool skipMarkAsVisited = true) => throw NotReached(nameof(GetByRecordId));
        public override Task<T> GetLatestRecordInDb<T>(bool skipMarkAsVisited) => throw NotReached(nameof(GetLatestRecordInDb));
        public override Task<IList<T>> GetMultiple<T>(IList<string> recordList) => throw NotReached(nameof(GetMultiple));
        public override Task<IList<T>> GetRecentRecordsNonHidden<T>(string whereClause, IList<string> bindVars, int limit = 100) => throw NotReached(nameof(GetRecentRecordsNonHidden));
        public override Task<int> GetRecordsCount() => throw NotReached(nameof(GetRecordsCount));
        public override Task<IList<T>> GetRecordsToSyncFullyLoaded<T>(int limit = 100) => throw NotReached(nameof(GetRecordsToSyncFullyLoaded));
        public override Task<SearchIndexDetails> GetSearchIndexDetails() => throw NotReached(nameof(GetSearchIndexDetails));
        public override Task<bool> MergeToDb<T>(IList<T> amo) => throw NotReached(nameof(MergeToDb));
        public override Task<IList<T>> Search<T>(string term, IList<string> subtypes, string whereClause, IList<string> bindVars) => throw NotReached(nameof(Search));
        public override Task<List<T>> SearchByFirstNameLastName<T>(string searchText, int maxResults = 20) => throw NotReached(nameof(SearchByFirstNameLastName));
        public override Task<bool> Update<T>(T modelObject) => throw NotReached(nameof(Update));
        public override Task UpdateRecordsAsSynced(Dictionary<string, long> recordIdToLocalModifiedDateMap) => throw NotReached(nameof(UpdateRecordsAsSynced));

        /// <summary>
        /// Creates the exception thrown by each member above; its message combines this class name
        /// with the called member.
        /// </summary>
        private static NotSupportedException NotReached(string member)
        {
            return new NotSupportedException($"{nameof(ServiceUserRoleRepository)}.{member}: only GetCurrentUserRole() is used.");
        }

        #endregion
    }
}
