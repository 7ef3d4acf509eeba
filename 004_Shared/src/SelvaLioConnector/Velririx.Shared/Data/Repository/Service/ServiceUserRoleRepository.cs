using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Data.Repository.Core;
using Shared.Data.Repository.Service.Converters;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Support.Platform;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    public class ServiceUserRoleRepository : UserRoleRepository
    {
        public ServiceUserRoleRepository(Func<IWelleLix> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp) : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Debug("N-Tier User Role (Service-Side) Repo Created");
        }

        public override async Task<UserRole> GetCurrentUserRole(string recordId)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            throw new NoDbConnectionException();
                        }

                        var val = VelririxUserRoleConverter.ConvertDbToItem(dbContext.ZUSERROLE.First(x => x.ZIDENTIFIER == recordId));
                        if (val != null)
                        {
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
                    return null;
                }
            });
        }

        private async Task LoadChildTablesFully(UserRole role)
        {
            await LoadFields(role);
        }

        private async Task LoadFields(UserRole role)
        {
            var recordId = role.GetRecordId();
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
                    using (var dbContext = DbContextGenerator.Invoke())
                    {
                        if (dbContext == null)
                        {
                            Logger.Info("dbContext is null");
                            return;
                        }

                        var dbItems = dbContext.ZUSERROLEFIELD?.Where(x => recordId.Equals(x.ZUSERROLE)).ToList() ?? new List<ZUSERROLEFIELD>();
                        foreach (var dbItem in dbItems)
                        {
                            if (isStop) return;
                            role.SetProperty(dbItem.ZKEY, dbItem.ZVALUE);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Info(
                        $"Caught  {e.GetType()}: {e.Message}. Stack={e.StackTrace}");
                }
            });
        }
    }
}
