/*
 * Holds in-memory snapshots of eight child tables read from the database, each kept as an
 * ImmutableList in its own field, where null means "not loaded". InitializeCachedChildTableSet
 * fills each field that is still null and whose entry in CachedChildren has a value, awaiting one
 * loader at a time. Each Load method runs on the thread pool, creates a fresh context from the
 * supplied generator, reads the whole table in a fixed sort order, and disposes the context before
 * returning. The Invalidate methods set fields back to null, so the next initialize call reads
 * those tables again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Shared.Constants;
using NorvoRo;

namespace Shared.Data.Repository.Service
{
    using Constants;
    using Data;

    /// <summary>
    /// Class encapsulating a set of ImmutableLists, each containing the selected child tables from the database.
    /// This class is a Service-only Class.
    /// </summary>
    public class ChildTableDataSet : IDisposable
    {
        /// <summary>
        /// Each list holds a whole table as it stood when it was loaded, so later database changes
        /// show up only after the list is invalidated and reloaded. Null is the "needs loading"
        /// marker that InitializeCachedChildTableSet tests.
        /// </summary>
        internal ImmutableList<ZADDRESS>                Addresses;
        internal ImmutableList<ZCONTACTEMAIL>           Emails;
        internal ImmutableList<ZCONTACTFIELD>           Fields;
        internal ImmutableList<ZCONTACTPHONE>           Phones;
        internal ImmutableList<ZCONTACTRELATIONSHIP>    Relations;
        internal ImmutableList<ZOPPORTUNITYFIELD>       OpptyFields;
        internal ImmutableList<ZOPPORTUNITYROLE>        OpptyRoles;
        internal ImmutableList<ZSALESFORCEUSERFIELD>    SalesforceUserFields;

        /// <summary>
        /// Called once per Load call to get a new context, which that call owns and disposes. It
        /// may return null; most loaders turn that into NoDbConnectionException.
        /// </summary>
        private Func<IContentDbContext>    DbContextGenerator { get; }
        private IMetadataProvider       MetadataProvider   { get; }
        private ISourcesProvider        SourcesProvider    { get; }
        private IVelririxLogFactory         LogFactory         { get; }
        private IVelririxLogger             Logger             { get; }

        /// <summary>
        /// Keyed by table. An entry whose bool? has a value, true or false alike, marks that table
        /// for preloading and for the parameterless invalidate. A null value or a missing key
        /// leaves the table out of both.
        /// </summary>
        public Dictionary<SharedConstants.ChildTableCacheElements, bool?> CachedChildren        { get; }
        private IClientServiceProvider                                  ClientServiceProvider { get; }

        /// <summary>
        /// Constructor: Used ONLY by Service-based Data sets.
        /// </summary>
        internal ChildTableDataSet(Func<IContentDbContext>             dbContextGenerator,
                                   IMetadataProvider                metadataProvider,
                                   ISourcesProvider                 sourcesProvider,
                                   IVelririxLogFactory                  logFactory,
                                   Dictionary<SharedConstants.ChildTableCacheElements, bool?> cachedChildren,
                                   IClientServiceProvider csp = null)
        {
            // Only stores the collaborators. No table is read here; the caller must await
            // InitializeCachedChildTableSet before any list holds data.
            DbContextGenerator   = dbContextGenerator;
            MetadataProvider     = metadataProvider;
            SourcesProvider      = sourcesProvider;
            LogFactory           = logFactory;
            CachedChildren       = cachedChildren;
            ClientServiceProvider = csp;

            // The logger depends on LogFactory, so it has to be created after that property is
            // assigned just above.
            Logger = LogFactory.Create(this);
            Logger.Info("Service-side Contact Child-Table Pre-load Interface Created");
        }


        /// <summary>
        /// Dispose this set.
        /// </summary>
        public void Dispose()
        {
            // Dropping the references lets the cached lists be collected. No context is held
            // between calls, so there is nothing else to release here. A later
            // InitializeCachedChildTableSet reloads any of these lists whose CachedChildren entry
            // has a value.
            Addresses = null;
            Emails    = null;
            Fields    = null;
            Phones    = null;
            Relations = null;
        }

        /// <summary>
        /// Preload all the current cached values.
        /// </summary>
        internal async Task InitializeCachedChildTableSet()
        {
            // Every block follows the same pattern, and each one reads CachedChildren with the
            // indexer. That indexer throws KeyNotFoundException if the dictionary lacks the key,
            // so the dictionary needs an entry for all eight tables, even if the value is null. A
            // list that is already loaded is not read again, so calling this twice without
            // invalidating costs nothing. The awaits run one after another, and an exception from
            // any loader ends the method, leaving the later lists as they were.
            if (Addresses == null &&
                CachedChildren[SharedConstants.ChildTableCacheElements.AddressTable].HasValue)
            {
                Addresses = await LoadAddresses();
                // The null-conditional Count keeps the log line from throwing if a loader ever
                // yields null. The count part of the message is then empty.
                Logger.Info($"{Addresses?.Count} Addresses loaded");
            }

            if (Emails == null &&
                CachedChildren[SharedConstants.ChildTableCacheElements.EmailTable].HasValue)
            {
                Emails = await LoadEmails();
                Logger.Info($"{Emails?.Count} Emails loaded");
            }

            if (Fields == null &&
                CachedChildren[SharedConstants.ChildTableCacheElements.FieldTable].HasValue)
            {
                Fields = await LoadFields();
                Logger.Info($"{Fields?.Count} Fields loaded");
            }

            if (Phones == null &&
                CachedChildren[SharedConstants.ChildTableCacheElements.PhoneTable].HasValue)
            {
                Phones = await LoadPhones();
                Logger.Info($"{Phones?.Count} Phones loaded");
            }

            if (Relations == null &&
                CachedChildren[SharedConstants.ChildTableCacheElements.RelationshipsTable].HasValue)
            {
                Relations = await LoadContactRelationships();
                Logger.Info($"{Relations?.Count} Contact Relationships loaded");
            }

            // The opportunity and Salesforce-user blocks are handled the same way as the contact
            // tables. They depend only on their own CachedChildren keys.
            if (OpptyFields == null && 
                CachedChildren[SharedConstants.ChildTableCacheElements.OpptyFields].HasValue)
            {
                OpptyFields = await LoadOpportunityFields();
                Logger.Info($"{OpptyFields?.Count} Opportunity Fields loaded");
            }

            if (OpptyRoles == null && 
                CachedChildren[SharedConstants.ChildTableCacheElements.OpptyRoles].HasValue)
            {
                OpptyRoles = await LoadOpportunityRoles();
                Logger.Info($"{OpptyRoles?.Count} Opportunity Roles loaded");
            }

            if (SalesforceUserFields == null && 
                CachedChildren[SharedConstants.ChildTableCacheElements.SalesforceUserFields].HasValue)
            {
                SalesforceUserFields = await LoadSalesforceuserFields();
                Logger.Info($"{SalesforceUserFields?.Count} SalesforceUser Fields loaded");
            }
        }

        /// <summary>
        /// Remove all loaded child-table queries.
        /// </summary>
        public void InvalidateChildTableCacheSet()
        {
            // Only entries with a value are invalidated, which matches the set that
            // InitializeCachedChildTableSet would load. The loop changes only the list fields and
            // never the dictionary, so enumerating CachedChildren while doing it is allowed.
            foreach (var c in CachedChildren)
            {
                // Example: with AddressTable=true, EmailTable=null and PhoneTable=false, Addresses
                // and Phones are cleared and Emails is kept.
                if (c.Value != null)
                    InvalidateChildTableCacheSet(c.Key);
            }
        }

        /// <summary>
        /// Remove just one loaded child-table query.
        /// </summary>
        public void InvalidateChildTableCacheSet(SharedConstants.ChildTableCacheElements table)
        {
            // A table absent from CachedChildren is ignored, even if its list field holds data.
            // This single-table form does not check whether the entry's value is null.
            if (!CachedChildren.ContainsKey(table))
                return;

            // An enum value with no case here falls through the switch and nothing happens.
            switch (table)
            {
                case SharedConstants.ChildTableCacheElements.AddressTable:
                    Addresses = null;
                    break;

                case SharedConstants.ChildTableCacheElements.EmailTable:
                    Emails = null;
                    break;

                case SharedConstants.ChildTableCacheElements.FieldTable:
                    Fields = null;
                    break;

                case SharedConstants.ChildTableCacheElements.PhoneTable:
                    Phones = null;
                    break;

                case SharedConstants.ChildTableCacheElements.RelationshipsTable:
                    Relations = null;
                    break;

                case SharedConstants.ChildTableCacheElements.OpptyFields:
                    OpptyFields = null;
                    break;

                case SharedConstants.ChildTableCacheElements.OpptyRoles:
                    OpptyRoles = null;
                    break;

                case SharedConstants.ChildTableCacheElements.SalesforceUserFields:
                    SalesforceUserFields = null;
                    break;
            }
        }


        /// <summary>
        /// Get a list of the ZADDRESS entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZADDRESS>> LoadAddresses()
        {
            // Task.Run moves the synchronous query and its materialization onto a pool thread, so
            // the awaiting caller is not blocked while the table is read.
            return await Task.Run(() =>
                                  {
                                      // The context lives only for this call. The list must be
                                      // fully built inside the using block, because the query runs
                                      // lazily and a disposed context cannot run it.
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          // A null context is logged, then reported as
                                          // NoDbConnectionException rather than a
                                          // NullReferenceException from the query below.
                                          if (dbContext == null)
                                          {
                                              Logger.Info("dbContext is null");
                                              throw new NoDbConnectionException();
                                          }

                                          try
                                          {
                                              // ToImmutableList runs the query and copies every
                                              // row. Sorting by ZCONTACT puts each contact's
                                              // addresses next to each other in the list.
                                              return dbContext
                                                         .ZADDRESS
                                                         .OrderBy(x => x.ZCONTACT)
                                                         .ToImmutableList();
                                          }
                                          catch (Exception ex)
                                          {
                                              // The log records the context, the exception type,
                                              // the message and the stack. The bare throw that
                                              // follows rethrows the same exception with its stack
                                              // unchanged, and it reaches the awaiting caller
                                              // through the task.
                                              Logger.Info($"dbContext : {dbContext} - Caught  {ex.GetType()}: {ex.Message}. Stack={ex.StackTrace}");
                                              throw;
                                          }
                                      }
                                  });
        }

        /// <summary>
        /// Get a list of the ZCONTACTEMAIL entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZCONTACTEMAIL>> LoadEmails()
        {
            return await Task.Run(() =>
                                  {
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          if (dbContext == null)
                                          {
                                              Logger.Info("dbContext is null");
                                              throw new NoDbConnectionException();
                                          }

                                          try
                                          {
                                              // Emails are grouped by ZCONTACT only, so the order
                                              // of rows within one contact is left to the
                                              // database.
                                              return dbContext
                                                         .ZCONTACTEMAIL
                                                         .OrderBy(x => x.ZCONTACT)
                                                         .ToImmutableList();
                                          }
                                          catch (Exception ex)
                                          {
                                              Logger.Info($"dbContext : {dbContext} - Caught  {ex.GetType()}: {ex.Message}. Stack={ex.StackTrace}");
                                              throw;
                                          }
                                      }
                                  });
        }

        /// <summary>
        /// Get a list of the ZCONTACTFIELD entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZCONTACTFIELD>> LoadFields()
        {
            return await Task.Run(() =>
                                  {
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          if (dbContext == null)
                                          {
                                              Logger.Info("dbContext is null");
                                              throw new NoDbConnectionException();
                                          }

                                          try
                                          {
                                              // Sorting on ZCONTACT and then ZKEY gives a stable
                                              // order within each contact. For example, contact 5
                                              // with keys "b" and "a" lists "a" before "b", right
                                              // after all of contact 4's fields.
                                              return dbContext
                                                         .ZCONTACTFIELD
                                                         .OrderBy(x => x.ZCONTACT)
                                                         .ThenBy(x => x.ZKEY)
                                                         .ToImmutableList();
                                          }
                                          catch (Exception ex)
                                          {
                                              // Same log-and-rethrow handling as the other
                                              // loaders. The caller sees the original exception.
                                              Logger.Info($"dbContext : {dbContext} - Caught  {ex.GetType()}: {ex.Message}. Stack={ex.StackTrace}");
                                              throw;
                                          }
                                      }
                                  });
        }

        /// <summary>
        /// Get a list of the ZCONTACTPHONE entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZCONTACTPHONE>> LoadPhones()
        {
            return await Task.Run(() =>
                                  {
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          if (dbContext == null)
                                          {
                                              Logger.Info("dbContext is null");
                                              throw new NoDbConnectionException();
                                          }

                                          try
                                          {
                                              // Phones are grouped by contact in the same way as
                                              // addresses and emails, with no secondary key.
                                              return dbContext
                                                         .ZCONTACTPHONE
                                                         .OrderBy(x => x.ZCONTACT)
                                                         .ToImmutableList();
                                          }
                                          catch (Exception ex)
                                          {
                                              Logger.Info($"dbContext : {dbContext} - Caught  {ex.GetType()}: {ex.Message}. Stack={ex.StackTrace}");
                                              throw;
                                          }
                                      }
                                  });
        }

        /// <summary>
        /// Get a list of the ZCONTACTRELATIONSHIP entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZCONTACTRELATIONSHIP>> LoadContactRelationships()
        {
            return await Task.Run(() =>
                                  {
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          if (dbContext == null)
                                          {
                                              Logger.Info("dbContext is null");
                                              throw new NoDbConnectionException();
                                          }

                                          try
                                          {
                                              // Relationships are ordered by owning contact, then
                                              // by ZIDENTIFIER, so repeated loads of unchanged
                                              // data list them in the same order.
                                              return dbContext
                                                         .ZCONTACTRELATIONSHIP
                                                         .OrderBy(x => x.ZCONTACT)
                                                         .ThenBy(x => x.ZIDENTIFIER)
                                                         .ToImmutableList();
                                          }
                                          catch (Exception ex)
                                          {
                                              Logger.Info($"dbContext : {dbContext} - Caught  {ex.GetType()}: {ex.Message}. Stack={ex.StackTrace}");
                                              throw;
                                          }
                                      }
                                  });
        }

        /// <summary>
        /// Get a list of the ZOPPORTUNITYFIELD entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZOPPORTUNITYFIELD>> LoadOpportunityFields()
        {
            return await Task.Run(() =>
                                  {
                                      // This loader does not check the generated context for null
                                      // and has no catch block. Any failure comes straight out of
                                      // the query and reaches the caller through the awaited task
                                      // without being logged here.
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          // Rows are grouped by ZOPPORTUNITY rather than by
                                          // contact, then ordered by ZKEY within each opportunity.
                                          return dbContext
                                                     .ZOPPORTUNITYFIELD
                                                     .OrderBy(x => x.ZOPPORTUNITY)
                                                     .ThenBy(x => x.ZKEY)
                                                     .ToImmutableList();
                                      }
                                  });
        }

        /// <summary>
        /// Get a list of the ZOPPORTUNITYROLE entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZOPPORTUNITYROLE>> LoadOpportunityRoles()
        {
            return await Task.Run(() =>
                                  {
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          // Roles are sorted by ZCONTACT first and ZOPPORTUNITY
                                          // second. Every role a contact holds across
                                          // opportunities is therefore contiguous in the list.
                                          return dbContext
                                                     .ZOPPORTUNITYROLE
                                                     .OrderBy(x => x.ZCONTACT)
                                                     .ThenBy(x => x.ZOPPORTUNITY)
                                                     .ToImmutableList();
                                      }
                                  });
        }


        /// <summary>
        /// Get a list of the ZSALESFORCEUSERFIELD entities on the Service.
        /// </summary>
        public async Task<ImmutableList<ZSALESFORCEUSERFIELD>> LoadSalesforceuserFields()
        {
            return await Task.Run(() =>
                                  {
                                      // Same per-call context ownership as the contact loaders.
                                      // The list has to be materialized before the using block
                                      // disposes the context.
                                      using (var dbContext = DbContextGenerator())
                                      {
                                          if (dbContext == null)
                                          {
                                              // Logged before the throw, so a missing connection
                                              // leaves a trace in the log even if the caller
                                              // swallows the exception.
                                              Logger.Info("dbContext is null");
                                              throw new NoDbConnectionException();
                                          }

                                          try
                                          {
                                              // Rows are grouped by ZUSER and ordered by ZKEY
                                              // within each user, which mirrors how contact fields
                                              // are ordered by ZCONTACT and ZKEY.
                                              return dbContext
                                                  .ZSALESFORCEUSERFIELD
                                                  .OrderBy(x => x.ZUSER)
                                                  .ThenBy(x => x.ZKEY)
                                                  .ToImmutableList();
                                          }
                                          catch (Exception ex)
                                          {
                                              // The exception is logged with its stack, then
                                              // rethrown unchanged. SalesforceUserFields is
                                              // assigned only after this call returns
                                              // successfully, so on failure it stays null.
                                              Logger.Info($"dbContext : {dbContext} - Caught  {ex.GetType()}: {ex.Message}. Stack={ex.StackTrace}");
                                              throw;
                                          }
                                      }
                                  });
        }
    }
}
