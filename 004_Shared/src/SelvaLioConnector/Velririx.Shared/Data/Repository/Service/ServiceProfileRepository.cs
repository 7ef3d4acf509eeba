using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormulaEngine;
using Shared.Data.Repository.Core;
using Shared.Data.Repository.Service.Converters;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Support.Platform;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    public class ServiceProfileRepository : ProfileRepository
    {
        public ServiceProfileRepository(Func<IWelleLix> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null) : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Debug("N-Tier Profile (Service-Side) Repo Created");
        }

        public override async Task<Profile> GetCurrentProfile(string recordId)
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

                        var val = VelririxProfileConverter.ConvertDbToItem(dbContext.ZPROFILE.First(x => x.ZIDENTIFIER == recordId));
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

        private async Task LoadChildTablesFully(Profile profile)
        {
            await LoadFields(profile);
        }

        private async Task LoadFields(Profile profile)
        {
            var recordId = profile.GetRecordId();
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
                        var dbItems = dbContext.ZPROFILEFIELD?.Where(x => recordId.Equals(x.ZPROFILE)).ToList() ??
                                      new List<ZPROFILEFIELD>();
                        foreach (var dbItem in dbItems)
                        {
                            if (isStop) return;

                            profile.SetProperty(dbItem.ZKEY, dbItem.ZVALUE);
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
