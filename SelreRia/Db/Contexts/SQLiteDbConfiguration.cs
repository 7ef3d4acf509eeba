using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace SelreRia.Db.Contexts
{
    /// <summary>
    /// Entity Framework's set-up for the program's SQLite databases, in code since the program has no config file
    /// registering providers: the ADO.NET factories and provider services of System.Data.SQLite, and no database
    /// initializer (app.db ships with its tables, the content database comes from the server, DbHelper makes the
    /// assistant's). EF finds it beside the contexts in this assembly.
    /// </summary>
    public class SQLiteDbConfiguration : DbConfiguration
    {
        /// <summary>
        /// Registers the SQLite provider and turns database initialization off.
        /// </summary>
        public SQLiteDbConfiguration()
        {
            // The EF services come from the EF6 factory and are registered under both invariant
            // names, so a connection resolving to either name gets the same services.
            var providerServices = (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", providerServices);
            SetProviderServices("System.Data.SQLite.EF6", providerServices);
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());

            // Initializers are looked up per context type, so each context is given null. EF then
            // neither creates nor checks the schema of these databases.
            SetDatabaseInitializer<BaseDbContext>(null);
            SetDatabaseInitializer<AppDbContext>(null);
            SetDatabaseInitializer<AssistantDbContext>(null);
            SetDatabaseInitializer<ContentDbContext>(null);
        }

        /// <summary>
        /// Tells EF the factory of a SQLite connection: the served System.Data.SQLite is its .NET Standard build, whose
        /// connections don't name their factory.
        /// </summary>
        private class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
        {
            /// <inheritdoc />
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteFactory.Instance;
                }

                // Connections other than SQLite fall back to the standard lookup.
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
