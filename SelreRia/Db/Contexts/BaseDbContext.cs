/*
 * Base EF context that opens a SQLite file through DbHelper's connection string and keeps table
 * names singular.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SQLite;
using NLog;

namespace SelreRia.Db.Contexts
{
    public class BaseDbContext : DbContext
    {
        private static SQLiteConnection GetConnection(string dbPath)
        {
            return new SQLiteConnection(DbHelper.GetConnectionString(dbPath));
        }

        /// <summary>
        /// Passing true lets the context own the connection, so disposing the context also disposes
        /// it.
        /// </summary>
        public BaseDbContext(string dbPath) : base(GetConnection(dbPath), true)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
            base.OnModelCreating(modelBuilder);
        }
    }
}
