/*
 * Runs an incremental pull sync in three phases that must be called in order. Compose reads the
 * stored version of each enabled object type. Exchange sends those versions to the server and
 * polls until the request succeeds. Process merges every type whose returned version differs,
 * saves the new versions and confirms the request. The enabled-type map decides which stored
 * versions are sent, which name each type has in the response, and which repository merge handles
 * its data. _versions, _objects, _requestId and the shared _faulted flag carry state between
 * phases; once _faulted is set, later phases return without work.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.DbConfig;
using Shared.Models;
using Shared.Repos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static SelreRia.Models.Sync.SyncServer;
using NorvoRo;
using SelreRia.Db.Contexts;
using SelreRia.Utilities;
using static SelreRia.Models.Sync.SyncServer.TrickleReadSyncStatus;

namespace SelreRia.Models.Sync
{
  public class TrickleRead : SyncTaskBase
  {
    /// <summary>
    /// Keyed by request name. The built-in set depends on whether any user source is Salesforce,
    /// and one entry is added per custom object config.
    /// </summary>
    private readonly Dictionary<string, TrickleObject> _enabledObjects;

    /// <summary>
    /// Stored version per enabled type, filled by Compose and sent unchanged to the server.
    /// </summary>
    private KeyValuePair<string, long>[] _versions;
    /// <summary>
    /// Server reply keyed by response name; it stays null unless polling ends in Success, and then
    /// Process returns at once.
    /// </summary>
    private Dictionary<string, TrickleReadSyncStatus.TrickledData> _objects;

    public TrickleRead()
    {
      _logger = Logger.Create<TrickleRead>(this);
      _syncName = "TrickleRead";
      _lockOwnershipTag = "SyncTask:TrickleRead";

      // With a Salesforce source some response names differ from request names (Contact is
      // answered as Contacts), so Process must look data up through ResponseName, not the key.
      if (ServiceContext.Instance.User.Sources.Any(x => x.IsSalesforce()))
      {
        // salesforce specific place holders
        _enabledObjects = new TrickleObject[]
        {
          new TrickleObject { RequestName = "Contact", ResponseName = "Contacts", Handler = ProcessContacts },
          new TrickleObject { RequestName = "Opportunity", ResponseName = "Opportunities", Handler = ProcessOpportunities },
          new TrickleObject { RequestName = "User", ResponseName = "Users", Handler = ProcessUsers },
          new TrickleObject { RequestName = SharedConstants.META_USER_PROFILE, ResponseName = SharedConstants.META_USER_PROFILE, Handler = ProcessProfiles },
          new TrickleObject { RequestName = SharedConstants.META_USER_ROLE, ResponseName = SharedConstants.META_USER_ROLE, Handler = ProcessUserRoles },
          new TrickleObject { RequestName = SharedConstants.META_ORGANIZATION, ResponseName = SharedConstants.META_ORGANIZATION, Handler = ProcessOrganizations }
        }.ToDictionary(x => x.RequestName, y => y);
      }
      else
      {
        _enabledObjects = new TrickleObject[]
        {
          new TrickleObject { RequestName = "Contact", ResponseName = "Contact", Handler = ProcessContacts },
          new TrickleObject { RequestName = "Opportunity" , ResponseName = "Opportunity", Handler = ProcessOpportunities },
          new TrickleObject { RequestName = SharedConstants.META_USER, ResponseName = SharedConstants.META_USER, Handler = ProcessUsers },
          new TrickleObject { RequestName = SharedConstants.META_USER_PROFILE, ResponseName = SharedConstants.META_USER_PROFILE, Handler = ProcessProfiles },
          new TrickleObject { RequestName = SharedConstants.META_USER_ROLE, ResponseName = SharedConstants.META_USER_ROLE, Handler = ProcessUserRoles },
          new TrickleObject { RequestName = SharedConstants.META_ORGANIZATION, ResponseName = SharedConstants.META_ORGANIZATION, Handler = ProcessOrganizations }
        }.ToDictionary(x => x.RequestName, y => y);
      }

      var customObjConfigs = ServiceContext.Instance.ServiceInteractions.DbConfigProvider.GetAllCustomObjectConfig();

      // Without custom configs only the built-in types are enabled.
      if (customObjConfigs == null) return;

      foreach (var config in customObjConfigs)
      {
        // Indexer assignment lets a custom type named like a built-in one replace it instead of
        // throwing on a duplicate key.
        _enabledObjects[config.Type] = new TrickleObject
        {
          RequestName = config.Type,
          ResponseName = config.Type,
          Handler = ProcessCustomObjects
        };
      }
    }

    public override async Task Compose()
    {
      SetupUserCtx();

      using (await Lock())
      {
        try
        {
          using (var dbContext = new ContentDbContext())
          {
            // The whole table is loaded, then only rows of enabled types are kept; an enabled type
            // with no row is never requested.
            _versions = dbContext.ZSYNCSTATUS.ToArray().Where(x => _enabledObjects.ContainsKey(x.ZTYPE))
              .Select(x => new KeyValuePair<string, long>(x.ZTYPE, x.ZVERSION)).ToArray();
          }

          _logger.Debug($"{_syncName}::Composition completed", "Compose");
        }
        catch (Exception ex)
        {
          _logger.Error($"{_syncName}::Error in composition phase", ex, "Compose");

          // A fault here makes Exchange and Process return without work for this task.
          _faulted = true;
          Crashes.TrackError(ex);

          throw;
        }
      }
    }

    public override async Task Exchange()
    {
      if (ServiceContext.Instance.DisableSyncs) return;

      if (_faulted || _cancellationToken.IsCancellationRequested) return;

      _logger.Debug($"{_syncName}::Exchange Started", "Exchange");

      try
      {
        var result = await _server.RequestTrickleRead(_versions);
        _requestId = result.RequestId;

        // Error code 119 or an empty request id is treated as needing a full resync, which is
        // logged and rethrown below.
        if (result.ErrorCode == 119 || string.IsNullOrEmpty(_requestId))
        {
          throw new RequiresReSyncException($"Trickle Read ErrorCode: {result.ErrorCode} - _requestId: {_requestId}");
        }

        await Task.Run(async () =>
        {
          var completed = false;
          // Polls until Success, cancellation or any other status; a null status falls into the
          // last case and aborts.
          while (!completed && !_cancellationToken.IsCancellationRequested)
          {
            var status = await _server.GetTrickleReadStatus(_requestId);

            if ("Success" == status?.Status)
            {
              _logger.Debug($"Success({_requestId})({status.Objects.Count()})", "Exchange");

              completed = true;
              // Only a successful poll fills _objects, so Process does work only after this.
              _objects = status.Objects;
            }
            else if ("Pending".Equals(status?.Status))
            {
              // retryInterval is in milliseconds and is integer-divided for the log, so 5000 shows
              // as retry in 5s.
              _logger.Debug($"Pending({_requestId})::retry in {retryInterval / 1000}s", "Exchange");
              try
              {
                // A cancelled delay is swallowed; the loop condition then sees the token and
                // exits.
                await Task.Delay(retryInterval);
              }
              catch (Exception)
              {
                // do nothing
              }
            }
            else
            {
              _logger.Debug($"Abort -- Error({_requestId}) Status({status?.Status})", "Exchange");
              // Any other status faults the task without throwing, so Exchange still logs
              // completion and Process returns early.
              _faulted = true;
              break;
            }
          }

        }, _cancellationToken);
      }
      catch (RequiresReSyncException excp)
      {
        _logger.Info($"Resync Required. Aborting {excp.Message}", "Exchange");

        _faulted = true;
        // Rethrown so the caller can start a resync.
        throw;
      }
      catch (TaskCanceledException)
      {
        // Cancellation faults the task quietly, without logging or rethrowing.
        _faulted = true;
      }
      catch (OperationCanceledException)
      {
        _faulted = true;
      }
      catch (Exception ex)
      {
        _logger.Error($"{_syncName}::Error({ex.GetType()}, {ex.Message}) in exchange phase", ex, "Exchange");

        _faulted = true;
        Crashes.TrackError(ex);
        throw;
      }

      _logger.Debug($"{_syncName}::Exchange Completed", "Exchange");
    }

    public override async Task Process()
    {
      if (ServiceContext.Instance.DisableSyncs) return;

      if (_faulted || _cancellationToken.IsCancellationRequested || _objects == null) return;

      _logger.Debug($"{_syncName}::Processing Data", "Process");

      // Keeps a type only if its response entry exists and its version differs: stored 12 and
      // returned 15 gives an item, while a missing entry or equal version gives null and is
      // dropped.
      var modifiedItems = _versions.Select(x =>
      {
        if (_objects.TryGetValue(_enabledObjects[x.Key].ResponseName, out var objData) && objData.Version != x.Value)
        {
          // The logged count adds record, merged-contact and unlinked-contact lengths, with null
          // arrays counting as zero.
          _logger.Debug($"{_syncName}:: {x.Key} is modified - {(objData.Data?.Length ?? 0) + (objData.MergedContacts?.Length ?? 0) + (objData.UnlinkedContacts?.Length ?? 0)}", "Process");
          return new TrickledItem { Key = x.Key, Value = objData };
        }
        else return null;
      }).Where(x => x != null).ToArray();

      if (!modifiedItems.Any())
      {
        _logger.Info($"{_syncName}:: No modifications / updates", "Process");
        return;
      }

      // sync with DB
      foreach (var item in modifiedItems)
      {
        // Handlers run one at a time in _versions order, before any version is stored, so a failed
        // merge leaves the old versions and the same data is requested on the next run.
        await _enabledObjects[item.Key].Handler(item);
      }

      using (await Lock())
      {
        try
        {
          using (var dbContext = new ContentDbContext())
          {
            foreach (var item in modifiedItems)
            {
              // First expects the row read in Compose to still exist; the version is narrowed to
              // int when stored.
              dbContext.ZSYNCSTATUS.First(x => x.ZTYPE == item.Key).ZVERSION = (int)item.Value.Version;
            }

            dbContext.SaveChanges();

            _logger.Debug($"{_syncName}::DB updated with new revision numbers", "Process");
          }
        }
        catch (Exception ex)
        {
          _logger.Error($"Error({ex.GetType()}, {ex.Message}) writing new revisions to DB", ex, "Process");
          Crashes.TrackError(ex);
          throw;
        }
      }

      try
      {
        // Confirmation happens only after versions are saved. Any failure other than resync or
        // cancellation is logged and the completion event still fires.
        await _server.ConfirmTrickleRead(_requestId);
      }
      catch (RequiresReSyncException excp)
      {
        _logger.Info($"Resync Required. Aborting {excp.Message}", "Process");
        throw;
      }
      catch (OperationCanceledException)
      {
        // Cancellation while confirming returns before the completion event is raised.
        return;
      }
      catch (Exception ex)
      {
        _logger.Error($"{_syncName}::Error when confirming Trickle Read", ex, "Process");
        Crashes.TrackError(ex);
      }

      ServiceContext.Instance.EventBus.NotifyEvent(new AppSyncEventData(AppSyncEventData.UpdateType.FULL_SYNC_COMPLETE));

      _logger.Debug($"{_syncName}::Process completed", "Process");
    }

    private async Task ProcessOpportunities(TrickledItem trickleData)
    {
      await ServiceContext.Instance.ServiceInteractions.AmoRuntime.OpportunityRepo.MergeSyncItems(trickleData.Value.Data);
    }

    private async Task ProcessCustomObjects(TrickledItem trickleData)
    {
      await ServiceContext.Instance.ServiceInteractions.AmoRuntime.CustomObjectRepo.MergeSyncItems(trickleData.Value.Data);
    }

    private async Task ProcessContacts(TrickledItem trickleData)
    {
      // The cast gives the overload that takes merge maps. MergedContacts maps a record id to its
      // original ids and UnlinkedContacts maps an original id to its merged id; each map is null
      // when its array is null, and duplicate ids make ToDictionary throw.
      var contactRepo = ServiceContext.Instance.ServiceInteractions.AmoRuntime.ContactRepo as CxContactRepo;
      await contactRepo.MergeSyncItems(trickleData.Value.Data, 
        trickleData.Value.MergedContacts?.ToDictionary(x => x.RecordId, y => y.OriginalRecordIdCollection), 
        trickleData.Value.UnlinkedContacts?.ToDictionary(x => x.OriginalRecordId, y => y.MergedRecordId));
    }

    private async Task ProcessUsers(TrickledItem trickleData)
    {
      await ServiceContext.Instance.ServiceInteractions.AmoRuntime.UserRepo.MergeUserSyncItems(trickleData.Value.Data);
    }

    private async Task ProcessUserRoles(TrickledItem trickleData)
    {
      await ServiceContext.Instance.ServiceInteractions.AmoRuntime.UserRepo.MergeUserRoleSyncItems(trickleData.Value.Data);
    }

    private async Task ProcessOrganizations(TrickledItem trickleData)
    {
      await ServiceContext.Instance.ServiceInteractions.AmoRuntime.UserRepo.MergeOrganizationSyncItems(trickleData.Value.Data);
    }

    private async Task ProcessProfiles(TrickledItem trickleData)
    {
      await ServiceContext.Instance.ServiceInteractions.AmoRuntime.UserRepo.MergeProfileSyncItems(trickleData.Value.Data);
    }

    /// <summary>
    /// Pairs an enabled-type key with the server data returned for that type.
    /// </summary>
    private class TrickledItem
    {
      public string Key;
      public TrickledData Value;
    }

    /// <summary>
    /// RequestName is the key sent with versions, ResponseName finds the type's data in the reply,
    /// and Handler merges that data.
    /// </summary>
    private class TrickleObject
    {
      public string RequestName { get; set; }
      public string ResponseName { get; set; }
      public Func<TrickledItem, Task> Handler { get; set; }
    }
  }
}
