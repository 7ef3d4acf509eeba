using System.Data.Entity;
using SelreRia.Db.Entities;
using System.Collections.Concurrent;
using System;
using System.IO;
using SelreRia.Models;
using SelreRia.Utilities;
using NLog;

namespace SelreRia.Db.Contexts
{
    /// <summary>
    /// Maintains a static reference of all the active Content-db connections.
    /// This is useful when we need to force-open all the connections for say when we have to replace/change the db-file
    /// </summary>
    public static class ContentDbConnections
    {
        /// <summary>
        /// Thread-safe collection of all the db-context references we have (either currently alive or lying around waiting for GC).
        /// </summary>
        private static readonly ConcurrentBag<WeakReference<ContentDbContext>> ContextReferences = new ConcurrentBag<WeakReference<ContentDbContext>>();

        /// <summary>
        /// Whenever the content-db connection is opened this will be called with <paramref name="ctx"/> parameter holding the instance that used it.
        /// We will add a weak-reference to the instance which acts as the reference to the object in our collection.
        /// </summary>
        /// <param name="ctx"></param>
        public static void Add(ContentDbContext ctx)
        {
            // A weak reference lets a registered context still be collected, and false stops
            // tracking once finalization starts.
            ContextReferences.Add(new WeakReference<ContentDbContext>(ctx, false));
        }

        /// <summary>
        /// Closes up all the ContentDb references that are still alive
        /// </summary>
        public static void CloseAllConnections()
        {
            //Go through our references
            while (!ContextReferences.IsEmpty)
            {
                //Get and remove reference
                if (ContextReferences.TryTake(out var reference))
                {
                    // A context may already be disposed or may fail while closing. Errors are
                    // swallowed so the rest of the bag is still drained. References whose target
                    // is gone are removed too.
                    try
                    {
                        //Attempt to get the actual object the reference points to
                        if (reference.TryGetTarget(out var ctx))
                        {
                            //If we're successful close the connection
                            ctx.Dispose();
                        }
                    }
                    catch
                    {
                        //We don't worry about errors
                    }
                }
            }

            //Clear up the memory
            GC.Collect();
            // The collect and wait let contexts reachable only through dropped references be
            // finalized before this method returns.
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// Uses a fixed app.db in the data directory, while the assistant db path comes from the
    /// current user.
    /// </summary>
    public class AppDbContext : BaseDbContext
    {
        public AppDbContext()
            : base(Path.Combine(ServiceContext.Instance.DataDirectory, "app.db"))
        {
        }

        public DbSet<AppDataEntity> AppData { get; set; }
        public DbSet<AppUserEntity> AppUsers { get; set; }
        public DbSet<AppUserDataEntity> AppUserData { get; set; }
        public DbSet<FavoriteContactEntity> FavoriteContacts { get; set; }
        public DbSet<RecentContactEntity> RecentContacts { get; set; }
    }
}
