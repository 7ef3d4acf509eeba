/*
 * Prepares the app at startup: it reads or creates a per-user app id in the registry, sets up the
 * data directory, the key store and the app database, and writes browser feature settings.
 * InitializeIdentity must run first, because it creates the logger the other methods use and sets
 * FirstRun. A missing or mismatched id counts as a first run and deletes the old data directory. A
 * key store that fails to load also sets FirstRun, and InitializeDataCore then passes that flag to
 * the app database.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using SelreRia.Db;
using SelreRia.Db.Contexts;
using SelreRia.Utilities;


namespace SelreRia.Models
{
    /// <summary>
    /// Init
    /// </summary>
    public class AppInitializer
    {
        private readonly ServiceContext _svc;
        private Logger _logger;

        /// <summary>
        /// Settled by InitializeIdentity and possibly raised by InitializeKeyStore, so both must
        /// run before InitializeDataCore reads it.
        /// </summary>
        public bool FirstRun { get; private set; }
        public string AppId { get; set; }

        public AppInitializer(ServiceContext svc)
        {
            _svc = svc;
        }


        public void InitializeIdentity()
        {
            _logger = Logger.Create(this);
            _logger.Info("Initialize");

            // Check App-Key
            var appKey = GetAppId();
            // GetAppId returns null for a missing key, ID or H value, or for a hash mismatch, so
            // each of these counts as a first run.
            FirstRun = string.IsNullOrEmpty(appKey);
            if (FirstRun)
            {
                _logger.Info("This is the first run!");
                // A fresh id replaces any invalid one, and data left under the previous id is
                // discarded below.
                appKey = CreateAppId();

                //delete directory
                try
                {
                    if (Directory.Exists(_svc.DataDirectory))
                    {
                        Directory.Delete(_svc.DataDirectory, true);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to cleanup old data. Ignoring error.", ex);
                }
            }
            AppId = appKey;


            // Create data-directory
            if (!Directory.Exists(_svc.DataDirectory))
            {
                _logger.Info("Data Directory doesn't exit. Creating it...");
                // Runs on every start, so the directory is recreated right after a first-run
                // delete.
                Directory.CreateDirectory(_svc.DataDirectory);
            }
        }

        public void InitializeKeyStore()
        {
            _logger.Info("Initializing Key Store");
            var ks = _svc.KeyStore;
            ks.Init();
            // A first run has no store to open, so only an existing store is checked by loading
            // it.
            if (!FirstRun)
            {
                // Check if DB password is valid
                try
                {
                    ks.Load();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to open key-store. Resetting App", ex);
                    // Unlike the first-run path in InitializeIdentity, this path deletes no
                    // directory and leaves AppId and the registry id as they were.
                    FirstRun = true;
                }
            }

            _logger.Debug("Initialized KeyStore");
        }

        public void InitializeDataCore()
        {
            _logger.Info("Initialize Startup Objects");

            // Receives FirstRun as settled by both earlier steps.
            DbHelper.AppDb.Init(FirstRun);
            _logger.Debug("Initialized AppDb");


            _svc.AppDataSource.Init();

            _logger.Debug("Initialized DataCore");
        }


        public void InitializeBrowserEngine()
        {
            // Writes per-user Internet Explorer feature-control DWORDs keyed by the executable
            // name SelreRia.exe, so a renamed executable is not matched.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION",
                "SelreRia.exe", 11001, RegistryValueKind.DWord);
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_96DPI_PIXEL",
                "SelreRia.exe", 1, RegistryValueKind.DWord);
        }



        /// <summary>
        /// Returns the stored id only when the Velririx key holds both ID and H and H equals the
        /// uppercase hex MD5 of ID with dashes stripped. For example, bytes 0x0A,0xFF become
        /// "0A-FF" and then "0AFF". Every other case yields null.
        /// </summary>
        private string GetAppId()
        {
            // Check Registry
            var key = Registry.CurrentUser.OpenSubKey(@"Software\Velririx");
            if (key == null)
            {
                return null;
            }

            _logger.Debug("Velririx Key Found");

            // Get ID
            var idValue = key.GetValue("ID");
            if (idValue == null)
            {
                return null;
            }

            _logger.Debug("Velririx Application ID Found");

            //Get hash
            var hashValue = key.GetValue("H");
            if (hashValue == null)
            {
                return null;
            }

            _logger.Debug("Velririx Hash Found");

            // Compute Hash & Compare with Stored Hash
            var hash = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(idValue.ToString()))).Replace("-", "");
            // The comparison is case-sensitive, so a correct hash stored in lowercase is still
            // rejected.
            if (hash != hashValue.ToString())
            {
                return null;
            }
            _logger.Debug("Velririx Hash Match");

            return idValue.ToString();
        }

        /// <summary>
        /// Overwrites ID and H with a new GUID in its hyphenated form and its hash in the exact
        /// format GetAppId checks, so the next start finds a matching pair.
        /// </summary>
        private string CreateAppId()
        {
            var subKey = Registry.CurrentUser.CreateSubKey(@"Software\Velririx", true);
            var guid = Guid.NewGuid().ToString();

            subKey.SetValue("ID", guid);
            subKey.SetValue("H",
                BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(guid))).Replace("-", ""));

            return guid;
        }
    }
}
