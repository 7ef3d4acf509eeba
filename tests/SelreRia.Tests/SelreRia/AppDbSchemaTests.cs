using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using SelreRia.Db.Entities;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// The fresh app.db that the program ships (the embedded resource DbHelper.AppDb.Init writes): every table and
    /// column that the entities of AppDbContext map, and keys that SQLite numbers.
    /// </summary>
    public class AppDbSchemaTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test instance its own copy, so tests never share one
        /// database file.
        /// </summary>
        private readonly string _dbPath = Path.Combine(Path.GetTempPath(), "appdb-" + Guid.NewGuid().ToString("N") + ".db");

        public AppDbSchemaTests()
        {
            using (var resource = typeof(AppDataEntity).Assembly.GetManifestResourceStream("SelreRia.Db.app.db"))
            using (var file = File.Create(_dbPath))
            {
                // Fails with a clear assertion if the resource name does not match, before CopyTo
                // would throw on null.
                Assert.NotNull(resource);
                resource.CopyTo(file);
            }
        }

        public void Dispose()
        {
            // Clears pooled connections first, since a pooled connection can keep the file open
            // and make the delete fail.
            SQLiteConnection.ClearAllPools();
            File.Delete(_dbPath);
        }

        public static IEnumerable<object[]> Entities()
        {
            yield return new object[] { typeof(AppDataEntity) };
            yield return new object[] { typeof(AppUserEntity) };
            yield return new object[] { typeof(AppUserDataEntity) };
            yield return new object[] { typeof(FavoriteContactEntity) };
            yield return new object[] { typeof(RecentContactEntity) };
        }

        [Theory]
        [MemberData(nameof(Entities))]
        public void HasTheTableAndColumnsAnEntityMaps(Type entity)
        {
            var table = entity.GetCustomAttribute<TableAttribute>().Name;
            // Every public property counts, named by its Column attribute or else by the property
            // name.
            var mapped = entity.GetProperties()
                .Select(p => p.GetCustomAttribute<ColumnAttribute>()?.Name ?? p.Name)
                .ToArray();

            var columns = Columns(table);

            Assert.NotEmpty(columns);
            // Compared ignoring case, as SQLite does with column names.
            Assert.All(mapped, column => Assert.Contains(column, columns, StringComparer.OrdinalIgnoreCase));
        }

        [Fact]
        public void NumbersNewSettingsAndKeepsOneValueAKey()
        {
            using (var connection = Open())
            {
                // KEY is quoted because it is an SQLite keyword.
                Execute(connection, "INSERT INTO APP_DATA (\"KEY\", VALUE) VALUES ('ACTIVE_USER', 'u1')");
                Execute(connection, "INSERT INTO APP_DATA (\"KEY\", VALUE) VALUES ('SEND_CRASH_REPORTS', 'True')");

                using (var command = new SQLiteCommand("SELECT PK FROM APP_DATA ORDER BY PK", connection))
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // A fresh, empty table numbers its first row 1 and the next 2.
                    Assert.Equal(1L, reader.GetInt64(0));
                    Assert.True(reader.Read());
                    Assert.Equal(2L, reader.GetInt64(0));
                }

                // A second row with a KEY already present must be refused by a constraint.
                Assert.Throws<SQLiteException>(() => Execute(connection, "INSERT INTO APP_DATA (\"KEY\", VALUE) VALUES ('ACTIVE_USER', 'u2')"));
            }
        }

        private string[] Columns(string table)
        {
            using (var connection = Open())
            using (var command = new SQLiteCommand("PRAGMA table_info(\"" + table + "\")", connection))
            using (var reader = command.ExecuteReader())
            {
                var columns = new List<string>();
                while (reader.Read())
                {
                    columns.Add(reader.GetString(1));
                }

                return columns.ToArray();
            }
        }

        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection("Data Source=" + _dbPath);
            connection.Open();
            return connection;
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
