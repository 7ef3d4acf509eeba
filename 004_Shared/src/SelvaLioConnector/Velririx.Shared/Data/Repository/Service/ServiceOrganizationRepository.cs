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

    public class ServiceOrganizationRepository : OrganizationRepository
    {
        public ServiceOrganizationRepository(Func<IWelleLix> dbContextGenerator, IMetadataProvider metadataProvider, ISourcesProvider sourcesProvider, IVelririxLogFactory logFactory, IClientServiceProvider csp = null) : base(dbContextGenerator, metadataProvider, sourcesProvider, logFactory, csp)
        {
            Logger.Debug("N-Tier Organization (Service-Side) Repo Created");
        }
        public override async Task<Organization> GetCurrentOrganization()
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
                         var val = VelririxOrganizationConverter.ConvertDbToItem(dbContext.ZORGANIZATION.First(x => x.ZISCURRENTORGANIZATION == 1));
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

        private async Task LoadChildTablesFully(Organization org)
        {
            await LoadFields(org);
        }

        private async Task LoadFields(Organization org)
        {
            var recordId = org.GetRecordId();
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
                        var dbItems = dbContext.ZORGANIZATIONFIELD?.Where(x => recordId.Equals(x.ZORGANIZATION)).ToList() ??
                                      new List<ZORGANIZATIONFIELD>();
                        foreach (var dbItem in dbItems)
                        {
                            if (isStop) return;

                            org.SetProperty(dbItem.ZKEY, dbItem.ZVALUE);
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
