/*
 * Sets up and guards the app's SQLite databases. Connection strings carry an optional password
 * made from an MD5 hex of the key-store "DB" key and the file name. The code restores app.db from
 * an embedded blank copy, creates tables and a view in the content and assistant databases, and
 * serialises access to each through its own AutoResetEvent. AppDb.Init creates the "DB" key when
 * the store lacks it; the other methods only read that key. Because EncryptionAvailable is false,
 * every connection string omits Password and EncryptDatabaseFile only opens and closes the file.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared.DbConfig;

namespace SelreRia.Db
{
    public static class DbHelper
    {
        private const string TAG = "DbHelper";

        /// <summary>
        /// Whether the SQLite build can encrypt (Password=, ChangePassword: SQLite's paid SEE). No served build can, so
        /// the keys are made and kept but the databases open and stay without a password.
        /// </summary>
        private static readonly bool EncryptionAvailable = false;

        /// <summary>
        /// Wraps a release action as an IDisposable so a using block frees a database lock; each
        /// Acquire builds one whose action sets that lock's event.
        /// </summary>
        public class DbLockContainer : IDisposable
        {
            private Action _releaseAction = null;

            public DbLockContainer(Action releaseAction)
            {
                _releaseAction = releaseAction;
            }

            /// <summary>
            /// Clearing the action after the first call makes any later Dispose do nothing, so
            /// disposing twice can't signal the event again and let a second owner in while another
            /// holds the lock.
            /// </summary>
            public void Dispose()
            {
                _releaseAction?.Invoke();
                _releaseAction = null;
            }
        }

        #region Helpers

        public static bool? DoesTableExist(string dbPath, string tableName)
        {
            // SQLite's open creates a missing file by default, so this check keeps a probe from
            // leaving an empty database behind.
            if (!File.Exists(dbPath) || string.IsNullOrWhiteSpace(tableName))
                return null;

            try
            {
                using (var connection = new SQLiteConnection(GetConnectionString(dbPath)))
                {
                    connection.Open();
                    var checkQuery = connection.CreateCommand();
                    checkQuery.CommandText = "SELECT count(*) FROM sqlite_master" +
                                             " WHERE type='table' AND name=@tableName;";
                    checkQuery.Parameters.AddWithValue("@tableName", tableName);

                    var checkExist = checkQuery.ExecuteReader();
                    // count(*) without GROUP BY always yields one row, so in practice this is just
                    // count > 0.
                    var doesExist = checkExist.Read() && checkExist.GetInt32(0) > 0;

                    connection.Close();

                    return doesExist;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the connection string for the database located in <paramref name="dbFile"/> using the currently stored keys
        /// </summary>
        /// <param name="dbFile">The full path to the database file</param>
        /// <returns>A connection string for the database file</returns>
        public static string GetConnectionString(string dbFile)
        {
            // The key is read on every call, so a key replaced in the store applies to the next
            // connection string built.
            var storeKey = ServiceContext.Instance.KeyStore.GetKey("DB");
            var hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(storeKey + "::" + Path.GetFileName(dbFile)))).Replace("-", "");

            // DateTimeKind=Utc makes the provider return stored DateTimes as UTC; with
            // EncryptionAvailable false, a file x\app.db gives just "Data
            // Source=x\app.db;DateTimeKind=Utc".
            return "Data Source=" + dbFile + ";DateTimeKind=Utc" + (EncryptionAvailable ? ";Password=" + hash : string.Empty);
        }

        /// <summary>
        /// Gets the connection string for the database located in <paramref name="dbFile"/> using the provided <paramref name="dbKey"/>
        /// </summary>
        /// <param name="dbFile">The full path to the database file</param>
        /// <param name="dbKey">The dbKey to be used to generate db password</param>
        /// <returns>A connection string for the database file</returns>
        private static string GetConnectionString(string dbFile, string dbKey)
        {
            // Same derivation as the public overload, but it takes the key as an argument, so Init
            // and TestConnection build the string from a key they already hold.
            var hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(dbKey + "::" + Path.GetFileName(dbFile)))).Replace("-", "");

            return "Data Source=" + dbFile + ";DateTimeKind=Utc" + (EncryptionAvailable ? ";Password=" + hash : string.Empty);
        }

        /// <summary>
        /// Opens the file with no password, so it expects an unencrypted file, and calls
        /// ChangePassword only when EncryptionAvailable is true; callers pass the same hash
        /// GetConnectionString derives for that file, so later keyed connections would match.
        /// </summary>
        private static void EncryptDatabaseFile(string file, string password)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file + ";DateTimeKind=Utc"))
            {
                connection.Open();
                if (EncryptionAvailable)
                {
                    connection.ChangePassword(password);
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Looks for db-config.json in the user's content folder, beside db.sqlite.
        /// </summary>
        public static DbConfig ParseDbConfig()
        {
            return ParseDbConfig(Path.Combine(
                ServiceContext.Instance.User.DataFolder,
                "content",
                "db-config.json"));
        }

        public static DbConfig ParseDbConfig(string dbConfigPath)
        {
            var logger = Utilities.Logger.Create("DbConfigParser");

            logger.Info("Parsing DbConfig", nameof(ParseDbConfig));
            // A missing file gives null; a file that exists but isn't valid JSON for DbConfig lets
            // Json.NET's exception reach the caller.
            if (!File.Exists(dbConfigPath))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<DbConfig>(File.ReadAllText(dbConfigPath));
        }

        #endregion
        #region BaseDb

        /// <summary>
        /// Prepares app.db in the data directory, the file AppDbContext opens.
        /// </summary>
        public static class AppDb
        {
            /// <summary>
            /// Works in three stages: wipe on first run, make sure a "DB" key exists, then keep an
            /// existing app.db that opens, or replace it. Returning early on a successful open
            /// means the embedded copy and encryption run only for a new or rejected file.
            /// </summary>
            public static void Init(bool firstRun)
            {
                var logger = Utilities.Logger.Create(TAG);

                // CHECK IF CLEAN-ENV (FIRST-RUN)
                var dbPath = Path.Combine(ServiceContext.Instance.DataDirectory, "app.db");
                // First run deletes app.db but keeps any stored key, so the fresh copy below is
                // keyed with that old key.
                if (firstRun)
                {
                    logger.Info("First Run. Clearing out old db", nameof(Init));
                    if (File.Exists(dbPath))
                    {
                        File.Delete(dbPath);
                    }
                }

                // SET UP KEY-STORE
                var keyStore = ServiceContext.Instance.KeyStore;
                string dbKey;

                // Every derived password depends on this key, so a new GUID is made only when none
                // is stored and is reused on later runs.
                if (!keyStore.ContainsKey("DB"))
                {
                    logger.Info("Creating new db key", nameof(Init));
                    dbKey = Guid.NewGuid().ToString();
                    keyStore.Add("DB", dbKey);
                }
                else
                {
                    dbKey = keyStore.GetKey("DB");
                }

                if (File.Exists(dbPath))
                {
                    logger.Info("App db already exists. Verifying integrity..", nameof(Init));
                    // The check is only that a connection opens and closes with this key's
                    // connection string; no table is read.
                    try
                    {
                        using (var con = new SQLiteConnection(GetConnectionString(dbPath, dbKey)))
                        {
                            con.Open();
                            con.Close();
                        }

                        logger.Info("App db integrity verified", nameof(Init));
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any failure to open deletes the file and falls through to the fresh
                        // copy, so the rows in a rejected app.db are gone.
                        logger.Error("Failed to connect with app db", ex, nameof(Init));
                        logger.Info("App db integrity failed. Will create new.", nameof(Init));
                        //integrity-check not successful: create a fresh instance
                        File.Delete(dbPath);
                    }
                }

                //Database doesn't exist. Get a clean content from resource and write that.
                logger.Info("Creating fresh instance of app db", nameof(Init));

                var assembly = Assembly.GetExecutingAssembly();
                const string resourcePath = "SelreRia.Db.app.db";
                // The blank database is embedded as SelreRia.Db.app.db; a missing resource throws
                // instead of writing an empty file.
                using (var resource = assembly.GetManifestResourceStream(resourcePath))
                {
                    using (var br = new BinaryReader(resource ?? throw new NullReferenceException("Fresh-Instance not found in resources")))
                    {
                        var resourceContent = br.ReadBytes((int)br.BaseStream.Length);
                        File.WriteAllBytes(dbPath, resourceContent);
                    }
                }


                //Encrypt
                var hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(dbKey + "::app.db"))).Replace("-", "");
                // The input "<key>::app.db" equals what GetConnectionString builds for this path,
                // because its file name is app.db, so the password set here is the one later
                // connections send.
                EncryptDatabaseFile(dbPath, hash);

                logger.Info("App db encrypted", nameof(Init));
            }
        }

        #endregion

        #region ContentDb

        /// <summary>
        /// Handles the user's content/db.sqlite and guards it with a lock of its own, separate from
        /// the assistant database's.
        /// </summary>
        public static class ContentDb
        {
            /// <summary>
            /// Starts signalled so the first Acquire passes at once; each WaitOne resets it, so
            /// only one owner holds the database until its container is disposed.
            /// </summary>
            private static readonly AutoResetEvent DbLock = new AutoResetEvent(true);

            public static void Encrypt()
            {
                var logger = Utilities.Logger.Create(TAG);

                logger.Info("Encrypting content db", nameof(Encrypt));

                var file = Path.Combine(ServiceContext.Instance.User.DataFolder, "content", "db.sqlite");
                var storeKey = ServiceContext.Instance.KeyStore.GetKey("DB");
                // The input "<key>::db.sqlite" matches GetConnectionString for this file, keeping
                // the password and later connection strings in step.
                var hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(storeKey + "::db.sqlite"))).Replace("-", "");

                EncryptDatabaseFile(file, hash);

                logger.Info("Content db encrypted", nameof(Encrypt));
            }

            /// <summary>
            /// Tests if the connection for the content-db can be established
            /// </summary>
            /// <returns>True if the connection could be established, false otherwise</returns>
            public static bool TestConnection()
            {
                var logger = Utilities.Logger.Create(TAG);
                logger.Info("Testing Content-db connection", nameof(TestConnection));

                var file = Path.Combine(ServiceContext.Instance.User.DataFolder, "content", "db.sqlite");
                var dbKey = ServiceContext.Instance.KeyStore.GetKey("DB");

                // Any error is logged and turned into false, so callers never see an exception
                // from this check.
                try
                {
                    using (var con = new SQLiteConnection(GetConnectionString(file, dbKey)))
                    {
                        con.Open();
                        con.Close();
                    }

                    logger.Info("Content-db connection succeeded", nameof(TestConnection));
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to connect with Content-db", ex, nameof(TestConnection));
                    return false;
                }
            }

            /// <summary>
            /// Waits on a thread-pool thread so the awaiting caller's own thread isn't blocked. The
            /// wait has no timeout, so a container that is never disposed keeps every later Acquire
            /// waiting.
            /// </summary>
            public static async Task<DbLockContainer> Acquire(string ownerName)
            {
                return await Task.Run(() =>
                {
                    var logger = Utilities.Logger.Create(TAG);

                    // The container is built before the wait, but its action runs only on Dispose,
                    // which the caller can reach only after WaitOne has returned.
                    var container = new DbLockContainer(() =>
                    {
                        logger.Debug($"Content-DB Unlocked by {ownerName}", nameof(Acquire));
                        DbLock.Set();
                    });

                    logger.Debug($"{ownerName} is waiting for Content-DB Access", nameof(Acquire));
                    DbLock.WaitOne();
                    logger.Debug($"Content-DB Locked by {ownerName}", nameof(Acquire));

                    return container;
                });
            }

            /// <summary>
            /// Each CREATE uses IF NOT EXISTS, so running this again leaves existing tables and
            /// rows alone, and a changed column list won't reach a table that already exists.
            /// </summary>
            public static void CreateActivityTables()
            {
                var logger = Utilities.Logger.Create(TAG);
                logger.Info("Creating Activity Tables", nameof(CreateActivityTables));

                try
                {
                    using (var connection = new SQLiteConnection(GetConnectionString(
                        Path.Combine(ServiceContext.Instance.User.DataFolder,
                            "content",
                            "db.sqlite"))))
                    {
                        connection.Open();

                        // One command object is reused; each new CommandText replaces the last
                        // before its ExecuteNonQuery.
                        var cmd = connection.CreateCommand();
                        cmd.CommandText = @"
                            CREATE TABLE IF NOT EXISTS ZFROZENACTIVITYITEM ( 
	                            Z_PK INTEGER PRIMARY KEY, 
	                            ZISACTIVITY INTEGER, 
	                            ZISHIDDEN INTEGER, 
	                            ZISTOMBSTONED INTEGER, 
	                            ZNEEDSYNC INTEGER, 
	                            ZSOURCEID INTEGER, 
	                            ZCREATEDAT TIMESTAMP, 
	                            ZLASTMODIFIEDAT TIMESTAMP, 
	                            ZTIMESTAMP TIMESTAMP, 
	                            ZIDENTIFIER VARCHAR, 
	                            ZTYPE VARCHAR, 
	                            ZORIGINALJSON VARCHAR,
                                ZSYNCSTATUS VARCHAR,
                                ZSYNCERRORCODE VARCHAR,
                                ZSYNCERRORFIELDS VARCHAR,
                                ZSYNCERRORMESSAGE VARCHAR
                            );
                        ";

                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"
                            CREATE TABLE IF NOT EXISTS ZACTIVITYITEMRELATIONSHIP ( 
	                            Z_PK INTEGER PRIMARY KEY, 
	                            ZIDENTIFIER VARCHAR, 
	                            ZRELATEDIDENTIFIER VARCHAR 
                            );
                        ";

                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"
                            CREATE TABLE IF NOT EXISTS ZCUDLSYNCVERSION ( 
	                            Z_PK INTEGER PRIMARY KEY, 
	                            ZVERSION INT,
                                ZLOWERBOUNDS TIMESTAMP,
                                ZTIMESTAMP TIMESTAMP,
                                ZUPPERBOUNDS TIMESTAMP 
                            );
                        ";

                        cmd.ExecuteNonQuery();

                        connection.Close();
                    }

                    logger.Info("Activity Tables created", nameof(CreateActivityTables));
                }
                catch (Exception ex)
                {
                    // Rethrown with throw; so the original stack trace is kept and the failure
                    // still stops the caller.
                    logger.Error("Failed to create Activity Tables", ex, nameof(CreateActivityTables));
                    throw;
                }
            }

            /// <summary>
            /// Drops and recreates VW_OPPTYSEARCH on every call, so the definition below always
            /// replaces whatever view the database held; both statements sit in one command text,
            /// which System.Data.SQLite runs in order.
            /// </summary>
            public static void CreateOpportunitiesSearchView()
            {
                var logger = Utilities.Logger.Create(TAG);
                logger.Info("Creating Opportunities Search View", nameof(CreateOpportunitiesSearchView));

                try
                {
                    using (var connection = new SQLiteConnection(GetConnectionString(
                        Path.Combine(ServiceContext.Instance.User.DataFolder,
                            "content",
                            "db.sqlite"))))
                    {
                        connection.Open();

                        var cmd = connection.CreateCommand();
                        // Only opportunities whose ZISTOMBSTONED is 0 or null are included. The
                        // first SELECT pairs each one with its ZCOMPANY contact, and its LEFT JOIN
                        // keeps opportunities with no match, giving a null text. The second SELECT
                        // adds a row per contact linked through ZOPPORTUNITYROLE. UNION drops
                        // duplicate rows, so a company also listed as a role yields one row, not
                        // two. The view's column list renames the alias TEXT to ZTEXT.
                        cmd.CommandText = @"
                            DROP VIEW IF EXISTS VW_OPPTYSEARCH;

                            CREATE VIEW VW_OPPTYSEARCH (
                                ZNAME,
                                ZIDENTIFIER,
                                ZNEXTSTEP,
                                ZOPPORTUNITYDESCRIPTION,
                                ZSTAGENAME,
                                ZTEXT
                            )
                            AS
                                SELECT O.ZNAME,
                                       O.ZIDENTIFIER,
                                       O.ZNEXTSTEP,
                                       O.ZOPPORTUNITYDESCRIPTION,
                                       O.ZSTAGENAME,
                                       C.ZNAME AS TEXT
                                FROM ZOPPORTUNITY O
		                            LEFT JOIN
		                            ZCONTACT C ON C.ZRECORDID = O.ZCOMPANY
	                            WHERE O.ZISTOMBSTONED == 0 OR O.ZISTOMBSTONED IS NULL
                                UNION
                                SELECT O.ZNAME,
                                       O.ZIDENTIFIER,
                                       O.ZNEXTSTEP,
                                       O.ZOPPORTUNITYDESCRIPTION,
                                       O.ZSTAGENAME,
                                       C.ZNAME AS TEXT
                                FROM ZOPPORTUNITY O
                                       INNER JOIN ZOPPORTUNITYROLE R ON R.ZOPPORTUNITY = O.ZIDENTIFIER
                                       INNER JOIN ZCONTACT C ON C.ZRECORDID = R.ZCONTACT
                                WHERE O.ZISTOMBSTONED == 0 OR O.ZISTOMBSTONED IS NULL
                        ";

                        cmd.ExecuteNonQuery();

                        connection.Close();
                    }

                    logger.Info("Opportunities Search View created", nameof(CreateOpportunitiesSearchView));
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to create Opportunities Search View", ex, nameof(CreateOpportunitiesSearchView));
                    throw;
                }
            }
        }
        #endregion

        #region AssistantDb

        /// <summary>
        /// Creates and guards the assistant database that AssistantDbContext opens; its lock is
        /// separate from ContentDb's, so holding one never blocks the other.
        /// </summary>
        public static class AssistantDb
        {
            private static readonly Utilities.Logger Logger = Utilities.Logger.Create("AssistantDbHelper");

            private static readonly AutoResetEvent DbLock = new AutoResetEvent(true);

            /// <summary>
            /// Builds a missing database in this order: folder, empty file, CHAT_MESSAGES, then
            /// Encrypt, then the ZNOTIFICATION table.
            /// </summary>
            public static void CreateIfNonExistent(string folderPath, string dbPath)
            {
                // Check if Db exists
                if (Directory.Exists(folderPath) && File.Exists(dbPath))
                {
                    // When both folder and file are present, nothing is done, not even a check for
                    // the tables; CreateNotificationTableIfNotExist adds ZNOTIFICATION to such
                    // files.
                    return;
                }

                Logger.Info("Assistant folder and/or Db doesn't exist.. creating it at " + dbPath,
                    nameof(CreateIfNonExistent));

                // Create folder
                Directory.CreateDirectory(folderPath);
                
                // Create Db file
                SQLiteConnection.CreateFile(dbPath);

                // Create TABLE
                using (var con = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    // The Version=3 connection carries no password, matching the file CreateFile
                    // has just made; ChatMessageEntity maps onto these columns by name, with Id as
                    // the key.
                    var crtCmd = new SQLiteCommand(@"CREATE TABLE CHAT_MESSAGES (
	Id              BLOB,
	MessageGroupId  BLOB,
	SequenceNumber  INTEGER,
	Timestamp       INTEGER,
	Origin          INTEGER,
	ContentData     TEXT,
	ContentMimeType TEXT,
	Filename        TEXT,
	MessageType     INTEGER,
	ImageWidth      INTEGER,
	ImageHeight     INTEGER,
	Status          INTEGER,
	PRIMARY KEY (
		Id
	)
)", con);

                    con.Open();
                    crtCmd.ExecuteNonQuery();

                    con.Close();
                }

                Logger.Info("Empty assistant file with table successfully created", nameof(CreateIfNonExistent));

                // Runs before CreateNotificationTable, so that table would be made through the
                // keyed connection string the app uses afterwards if encryption were on.
                Encrypt(dbPath);

                CreateNotificationTable(dbPath);
            }

            /// <summary>
            /// Folds DoesTableExist's null (missing file, blank name or error) into false, so false
            /// means "not found or couldn't tell".
            /// </summary>
            public static bool DoesNotificationTableExist(string dbPath)
            {
                var result = DbHelper.DoesTableExist(dbPath, "ZNOTIFICATION");
                return result.HasValue ? result.Value : false;
            }

            /// <summary>
            /// Can be called repeatedly: the SQL uses IF NOT EXISTS, and a missing file returns
            /// without creating one.
            /// </summary>
            public static void CreateNotificationTableIfNotExist(string dbPath)
            {
                CreateNotificationTable(dbPath);
            }

            private static void CreateNotificationTable(string dbPath)
            {
                // Returning on a missing file keeps the connection from creating an empty database
                // that holds only this table.
                if (File.Exists(dbPath) == false)  { return; }

                Logger.Info("Creating Notification Tables", nameof(CreateNotificationTable));

                try
                {
                    using (var connection = new SQLiteConnection(GetConnectionString(dbPath)))
                    {
                        connection.Open();

                        var cmd = connection.CreateCommand();
                        // IF NOT EXISTS keeps an existing table's rows and leaves its columns as
                        // they were.
                        cmd.CommandText = @"
                            CREATE TABLE IF NOT EXISTS ZNOTIFICATION ( 
                                ZID TEXT PRIMARY KEY NOT NULL, 
                                ZICONID TEXT, 
                                ZTYPE TEXT NOT NULL, 
                                ZTITLE TEXT NOT NULL,
                                ZMESSAGE TEXT,  
                                ZISREAD INTEGER NOT NULL,  
                                ZISDISMISSED INTEGER NOT NULL,  
                                ZMAINACTION TEXT,  
                                ZSUBACTIONS TEXT,  
                                ZCREATEAT INTEGER NOT NULL,  
                                ZTIMESTAMP INTEGER NOT NULL,  
                                ZCREATIONDAY INTEGER NOT NULL,  
                                ZLASTMODIFIEDDATE INTEGER NOT NULL,  
                                ZVAULTVERSION INTEGER NOT NULL,  
                                ZNEEDSSYNC INTEGER NOT NULL,  
                                ZSYNCERRORITEMTYPE TEXT,  
                                ZSYNCERRORCODE TEXT,  
                                ZSYNCERRORMESSAGE TEXT,  
                                ZSYNCERRORFIELDS TEXT                          
                            );
                        ";

                        cmd.ExecuteNonQuery();

                        connection.Close();
                    }

                    Logger.Info("Notification Tables created", nameof(CreateNotificationTable));
                }
                catch (Exception ex)
                {
                    // The error is rethrown; when reached from CreateIfNonExistent, the file and
                    // CHAT_MESSAGES already exist, so a later CreateIfNonExistent returns early
                    // and only CreateNotificationTableIfNotExist can still add this table.
                    Logger.Error("Failed to create Notification Tables", ex, nameof(CreateNotificationTable));
                    throw;
                }
            }

            public static void Encrypt(string dbPath)
            {
                var logger = Utilities.Logger.Create("AssistantDbHelper");

                logger.Info("Encrypting AssistanDb", nameof(Encrypt));

                var storeKey = ServiceContext.Instance.KeyStore.GetKey("DB");
                // Hashing the file name of dbPath gives the same value GetConnectionString(dbPath)
                // derives, whatever the assistant file is called.
                var hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(storeKey + "::" + Path.GetFileName(dbPath)))).Replace("-", "");

                EncryptDatabaseFile(dbPath, hash);

                logger.Info("AssistantDb encrypted", nameof(Encrypt));
            }

            /// <summary>
            /// Same pattern as ContentDb.Acquire, but on this class's own event and with the shared
            /// Logger; AssistantDbContext.Lock hands the container back as an IDisposable.
            /// </summary>
            public static async Task<DbLockContainer> Acquire(string ownerName)
            {
                return await Task.Run(() =>
                {
                    var container = new DbLockContainer(() =>
                    {
                        Logger.Debug($"Assistant-DB Unlocked by {ownerName}", nameof(Acquire));
                        DbLock.Set();
                    });

                    Logger.Debug($"{ownerName} is waiting for Assistant-DB Access", nameof(Acquire));
                    DbLock.WaitOne();
                    Logger.Debug($"Assistant-DB Locked by {ownerName}", nameof(Acquire));

                    return container;
                });
            }

        }
        #endregion

    }
}
