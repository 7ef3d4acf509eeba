/*
 * Holds one signed-in user's persisted state: auth tokens, login domain, device id, assigned
 * sources, data folder, metadata, customizations and the content database flags. Init must run
 * first. It opens the per-user key/value store, reads the stored values, creates missing folders
 * and ids, and records in PendingOnBoardings which items still have to be fetched. The Save
 * methods later write fetched items to files under DataFolder and to the store. Logout deletes the
 * content folder and files, removes the auth and content keys, and disconnects the store, leaving
 * UserData null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.DbConfig;
using Shared.Metadata;
using Shared.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SelreRia.Db;
using SelreRia.Utilities;

namespace SelreRia.Models
{
    public class UserContext
    {
        private readonly Logger _logger;

        /// <summary>
        /// Null before Init and again after Logout, so every member that touches it needs Init to
        /// have run.
        /// </summary>
        public AppUserData UserData { get; private set; }

        /// <summary>
        /// Set once in the constructor. Init reads UserId from it to scope the store and writes the
        /// final data folder back into it.
        /// </summary>
        public UserInfo Info { get; }


        /// <summary>
        ///     Authorization information for interacting with the VELRIRIX system
        /// </summary>
        public AuthContext AuthInfo { get; private set; }

        /// <summary>
        ///     Login API Domain
        /// </summary>
        public string Domain { get; private set; }

        /// <summary>
        ///     User's data folder for this device
        /// </summary>
        public string DataFolder { get; set; }

        /// <summary>
        /// Assistant Folder where all assistant messages
        /// DB Lives - assistant has its own DB cuz its a different domain altogether :D
        /// </summary>
        public string AssistantFolder { get { return DataFolder != null ? Path.Combine(DataFolder, "Assistant") : null; } }


        /// <summary>
        /// Null whenever DataFolder is null, because AssistantFolder is then null too. For example,
        /// DataFolder data/u1 gives data/u1/Assistant/Messages.db.
        /// </summary>
        public string AssistantDbPath { get { return AssistantFolder != null ? Path.Combine(AssistantFolder, "Messages.db") : null; } }

        /// <summary>
        ///     The version of the downloaded db - if any
        /// </summary>
        public int DbVersion { get; set; }

        /// <summary>
        ///     If any content downloaded
        /// </summary>
        public bool ContentDownloaded { get; set; }

        /// <summary>
        ///     Metadata representation of the user's CRM
        /// </summary>
        public Metadata Metadata { get; private set; }

        /// <summary>
        ///     Velririx configurable customizatoins
        /// </summary>
        public Customizations Customizations { get; private set; }

        /// <summary>
        ///     Sources assigned to the user
        /// </summary>
        public Source[] Sources { get; private set; }

        /// <summary>
        ///     The unique id for this device
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Replaced by a fresh instance on each Init call. Its flags start false, and Init sets one
        /// for each item it finds missing or invalid.
        /// </summary>
        public OnBoardingItems PendingOnBoardings { get; private set; }

        /// <summary>
        /// Null until Init finds valid content or SaveContentData extracts it. SaveMetadata applies
        /// the customizer only when this is non-null.
        /// </summary>
        public DbConfig DbConfig { get; private set; }

        /// <summary>
        /// Only stores the user and creates the logger; nothing touches the disk or the store until
        /// Init.
        /// </summary>
        public UserContext(UserInfo userInfo)
        {
            Info = userInfo;
            _logger = Logger.Create(this);
        }

        /// <summary>
        /// Initializes the user context
        /// </summary>
        /// <returns></returns>
        public void Init()
        {
            // Order matters here. UserData must be opened before any GetValue, and DataFolder is
            // read before the content check and the file lookups that build paths from it. Near
            // the end, the Database flag is set to !ContentDownloaded, overriding the values set
            // above, so cleared or never-downloaded content always leaves it pending.
            _logger.Info("Initializing", nameof(Init));

            UserData = new AppUserData(Info.UserId);
            UserData.Init();

            PendingOnBoardings = new OnBoardingItems();

            // Tokens are read back exactly as stored. A missing TokenExpiry becomes
            // default(DateTime), because GetValue<TE> returns default for null or empty values.
            AuthInfo = new AuthContext()
            {
                AccessToken = UserData.GetValue<string>(ContextKeys.AccessToken),
                RefreshToken = UserData.GetValue<string>(ContextKeys.RefreshToken),
                TokenExpiry = UserData.GetValue<DateTime>(ContextKeys.TokenExpiry)
            };

            Domain = UserData.GetValue<string>(ContextKeys.Domain);

            // The device id is created once per user store and saved at once, so later Init calls
            // reuse the same value.
            DeviceId = UserData.GetValue<string>(ContextKeys.DeviceId);
            if (string.IsNullOrEmpty(DeviceId))
            {
                DeviceId = Guid.NewGuid().ToString();
                UserData.SetValue(ContextKeys.DeviceId, DeviceId);
            }

            // Sources are stored as a JSON array string. When the key is absent, Sources is not
            // assigned here.
            var sources = UserData.GetValue<string>(ContextKeys.Sources);
            if (!string.IsNullOrEmpty(sources))
            {
                Sources = JsonConvert.DeserializeObject<Source[]>(sources);
            }

            // Picks the shared source name: the first name if any source's IsSalesforce() is true,
            // the second otherwise. With no stored sources, the first name is used.
            if (Sources != null)
            {
                SharedConstants.SetSource(Sources.Any(x => x.IsSalesforce()) ? "salesforce" : "evlevex");
            }
            else
            {
                SharedConstants.SetSource( "salesforce" );
            }

            DataFolder = UserData.GetValue<string>(ContextKeys.DataFolder);
            // False when the key is missing, since GetValue<bool> returns default for null or
            // empty values.
            ContentDownloaded = UserData.GetValue<bool>(ContextKeys.ContentDownloaded);

            if (ContentDownloaded)
            {
                // Content counts as valid only if the folder exists, db.sqlite exists inside it
                // and a test connection succeeds. Any failure clears the folder and persists
                // ContentDownloaded as false.
                var contentFolder = Path.Combine(DataFolder, "content");

                // if data folder missing or database missing or invalid -> reset database flow and remove everything innit
                if (!Directory.Exists(contentFolder) || !File.Exists(Path.Combine(contentFolder, "db.sqlite")) || !DbHelper.ContentDb.TestConnection())
                {
                    _logger.Info("Content in invalid state. Clearing it out. Will require on-boarding", nameof(Init));
                    PendingOnBoardings.Database = true;
                    ClearContentData();
                }
                else
                {
                    // this is specific to logged in user
                    DbVersion = UserData.GetValue<int>(ContextKeys.DbVersion);

                    // this db config is also specific to user' database download :)
                    _logger.Debug("Parsing db-config", nameof(Init));
                    // DbConfig is parsed only here and in SaveContentData. On the other paths it
                    // stays null for a newly built context, and the metadata load below receives
                    // that null.
                    DbConfig = DbHelper.ParseDbConfig();
                }
            }

            // A missing folder value means this user has no folder yet. A new GUID-named folder is
            // created under the service data directory and saved, and all three onboarding items
            // are marked pending.
            if (string.IsNullOrEmpty(DataFolder))
            {
                _logger.Info("No DataFolder set!", nameof(Init));
                DataFolder = Path.Combine(ServiceContext.Instance.DataDirectory, Guid.NewGuid().ToString());

                if (!Directory.Exists(DataFolder)) Directory.CreateDirectory(DataFolder);

                _logger.Info("DataFolder set to " + DataFolder, nameof(Init));
                UserData.SetValue(ContextKeys.DataFolder, DataFolder);

                PendingOnBoardings.Customizations = true;
                PendingOnBoardings.Database = true;
                PendingOnBoardings.Metadata = true;
            }
            else
            {
                // we need a data folder first, so that we know where is the user content stored
                // create it if it does not exists (could be delete by a version change
                if (!Directory.Exists(DataFolder))
                {
                    // A folder that vanished since the last run has lost all its files, so every
                    // item is marked pending again.
                    Directory.CreateDirectory(DataFolder);
                    PendingOnBoardings.Customizations = true;
                    PendingOnBoardings.Database = true;
                    PendingOnBoardings.Metadata = true;
                }

                var metadataPath = Path.Combine(DataFolder, "metadata.json");
                if (File.Exists(metadataPath))
                {
                    _logger.Info("Metadata exists. Loading.. ", nameof(Init));
                    // Stored metadata is deserialized, then passed through the customizer together
                    // with DbConfig, which is null here unless the valid-content branch above
                    // parsed it.
                    Metadata = VelririxMetadataCustomizer.ApplyVelririxCustomization( JsonConvert.DeserializeObject<Metadata>(File.ReadAllText(metadataPath)), DbConfig);
                    _logger.Info("Metadata Loaded", nameof(Init));

                    // 19 is the same value SaveMetadata stamps into DownloadedVersion. A file with
                    // any other stamp is discarded and re-fetched, so changing one of the two
                    // numbers without the other forces a metadata re-sync on every start.
                    if (Metadata.DownloadedVersion != 19)
                    {
                        _logger.Info("Stored Metadata Version is outdated. Requires re-sync", nameof(Init));
                        Metadata = null;
                        PendingOnBoardings.Metadata = true;
                    }
                }
                else
                {
                    _logger.Info("No Metadata Found. Needs on-boarding?", nameof(Init));
                    PendingOnBoardings.Metadata = true;
                }
            }

            // force download/reset content
            PendingOnBoardings.Database = !ContentDownloaded;

            // Customizations are looked up whichever folder branch ran above, and a missing file
            // marks them pending.
            var customizationsPath = Path.Combine(DataFolder, "customizations.json");

            if (File.Exists(customizationsPath))
            {
                _logger.Info("Customizations exist in content directory. Will try to load", nameof(Init));
                try
                {
                    // A file that fails to parse is deleted so the next Init does not hit the same
                    // error, and the item is marked pending.
                    Customizations = new Customizations(File.ReadAllText(customizationsPath));
                }
                catch (Exception e)
                {
                    _logger.Error("Error parsing customizations", e, nameof(Init));
                    if(File.Exists(customizationsPath)) File.Delete(customizationsPath);
                    Customizations = null;
                    PendingOnBoardings.Customizations = true;
                }
            }
            else
            {
                // no customizations file made
                PendingOnBoardings.Customizations = true;
            }

            // Exposes the final folder through the shared UserInfo, after any new folder above has
            // been created.
            Info.UserDataFolderPath = DataFolder;

            // Runs last because AssistantFolder and AssistantDbPath derive from DataFolder, which
            // is set by this point.
            DbHelper.AssistantDb.CreateIfNonExistent(AssistantFolder, AssistantDbPath);
        }

        /// <summary>
        /// Writes the user authentication information to disk
        /// </summary>
        public void SaveAuth()
        {
            _logger.Info("Saving Auth Data", nameof(SaveAuth));

            // All three values go through SetValues, which writes them with a single SaveChanges.
            // The expiry is stored as an invariant string so that GetValue<DateTime>, which
            // converts with InvariantCulture, can read it back in Init.
            UserData.SetValues(new[]
            {
                new KeyValuePair<string, string>(ContextKeys.AccessToken, AuthInfo.AccessToken),
                new KeyValuePair<string, string>(ContextKeys.RefreshToken, AuthInfo.RefreshToken),
                new KeyValuePair<string, string>(ContextKeys.TokenExpiry, AuthInfo.TokenExpiry.GetInvariantString())
            });
        }

        public void SaveDomain(string domain)
        {
            // Updates memory and the store together, so the next Init reads the same domain.
            Domain = domain;
            UserData.SetValue(ContextKeys.Domain, domain);
        }

        /// <summary>
        /// Writes the user metadata to disk
        /// </summary>
        /// <param name="m"></param>
        public void SaveMetadata(Metadata m)
        {
            _logger.Info("Saving User Metadata", nameof(SaveMetadata));
            Metadata = m;
            // Metadata and m are the same object, so the stamp is written into the passed metadata
            // before it is serialized. The file therefore carries the version that Init checks.
            Metadata.DownloadedVersion = 19;
            File.WriteAllText(Path.Combine(DataFolder, "metadata.json"), JsonConvert.SerializeObject(m, Formatting.Indented));
            // The file holds the uncustomized metadata. Customization is applied only to the
            // in-memory copy and only when DbConfig exists, and Init applies it again on load.
            if(DbConfig != null)
                Metadata = VelririxMetadataCustomizer.ApplyVelririxCustomization(Metadata, DbConfig);
        }


        /// <summary>
        /// Merges the incoming sources with held sources that have IsMockSource set, adding each
        /// mock whose Id is not already present. Example: held {A mock, B} and incoming {B, C} give
        /// {B, C, A}; the old B is not kept because it is not a mock.
        /// </summary>
        public void SaveSources(Source[] incomingSources)
        {
            var mockSources = Sources?.Where(x => x.IsMockSource)?.ToList() ?? new List<Source>();

            var sources = incomingSources.ToList();

            foreach (var mockSource in mockSources)
            {
                if (!sources.Any(x => x.Id == mockSource.Id))
                {
                    sources.Add(mockSource);
                }
            }

            var source = sources.ToArray();

            Sources = source;
            // Persisted as a JSON array, the same form Init deserializes.
            UserData.SetValue(ContextKeys.Sources, JsonConvert.SerializeObject(source));
        }

        /// <summary>
        /// Extracts the downloaded zip to the user project folder
        /// </summary>
        /// <param name="zipFile"></param>
        public void SaveContentData(string zipFile)
        {
            _logger.Info("Saving User Content (zip)", nameof(SaveContentData));
            var targetFolder = Path.Combine(DataFolder, "content");
            // ExtractToDirectory throws IOException if any extracted file already exists in the
            // target, so the content folder must not already hold those files. DataFolder must be
            // set, so Init has to have run.
            ZipFile.ExtractToDirectory(zipFile, targetFolder);

            // The downloaded flag is persisted right after extraction, before encryption, config
            // parsing and zip deletion.
            UserData.SetValue(ContextKeys.ContentDownloaded, true.GetInvariantString());
            ContentDownloaded = true;

            _logger.Info("Saved User Content. Extraction was success", nameof(SaveContentData));

            DbHelper.ContentDb.Encrypt();
            
            _logger.Debug("Encrypted after download", nameof(SaveContentData));

            _logger.Debug("Parsing db-config", nameof(SaveContentData));
            DbConfig = DbHelper.ParseDbConfig();

            // Metadata saved before content arrived is customized now that DbConfig exists.
            if (Metadata != null)
                Metadata = VelririxMetadataCustomizer.ApplyVelririxCustomization(Metadata, DbConfig);

            // A failed delete is only logged. With 120 retries at 2 seconds each, this call can
            // block for about four minutes.
            if (DeleteFile(zipFile, 120))
            {
                _logger.Debug("Deleted zip", nameof(SaveContentData));
            }
            else
            {
                _logger.Debug("Deleted zip : Failed", nameof(SaveContentData));
            }

            // read db metadata
            var obj = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(Path.Combine(targetFolder, "db-metadata")));

            // DbVersion is updated only when db-metadata has a db_data_version property; otherwise
            // the previous value stays.
            if (obj.TryGetValue("db_data_version", out var version))
            {
                var dbVersion = version.ToObject<int>();
                UserData.SetValue(ContextKeys.DbVersion, dbVersion.GetInvariantString());
                DbVersion = dbVersion;
            }
        }

        /// <summary>
        /// On rare occasion this file is randomly locked so use this to retry up to a period of time.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="maxRetry"></param>
        public bool DeleteFile(string filePath, int maxRetry = 120)
        {
            // A missing file counts as success. Each failed attempt sleeps 2 seconds and adds one
            // retry, and the limit is checked after the body. So maxRetry 3 allows three failed
            // attempts and about 6 seconds of waiting before returning false, and maxRetry 0 still
            // makes one attempt.
            bool success = false;
            int retries = 0;
            do
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    success = true;
                }
                catch (Exception e)
                {
                    _logger.Info($"File Delete failed - {filePath} : {e.Message} : retrying", nameof(DeleteFile));
                    retries++;
                    Thread.Sleep(2000);
                }
            } while (!success && retries < maxRetry);

            return success;
        }

        /// <summary>
        /// Saves Velririx Customizations.
        /// </summary>
        /// <param name="customizations"></param>
        public bool SaveCustomizations(string customizations)
        {
            // Returns false without writing when the file exists and its MD5 over UTF-8 bytes
            // matches that of the new text, so unchanged customizations are not parsed again.
            // Otherwise it writes the file, parses it into Customizations and returns true.
            _logger.Info("Saving customizations", nameof(SaveCustomizations));

            var path = Path.Combine(DataFolder, "customizations.json");

            if (File.Exists(path))
            {
                var existingCustomizations = File.ReadAllText(path);
                using (MD5 md5Hash = MD5.Create())
                {
                    // Both hashes use the same lower-case hex form without dashes, so equal text
                    // gives equal strings.
                    string existingCustomizationsHashedString = BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(existingCustomizations))).Replace("-", "").ToLowerInvariant();
                    string newCustomizationsHashedString = BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(customizations))).Replace("-", "").ToLowerInvariant();
                    
                    if(existingCustomizationsHashedString == newCustomizationsHashedString)
                    {
                        _logger.Info("Customizations not modified", nameof(SaveCustomizations));
                        return false;
                    }
                }
            }

            File.WriteAllText(Path.Combine(DataFolder, "customizations.json"), customizations);
            Customizations = new Customizations(customizations);
            _logger.Info("Saved customizations", nameof(SaveCustomizations));
            return true;
        }

        /// <summary>
        /// Clears any db down load state and the db folder
        /// </summary>
        public void ClearContentData()
        {
            // Uses the same retry pattern as DeleteFile with a fixed limit of 120 failed attempts.
            // The flag is set to false even if the folder could not be removed, and the caller is
            // not told of that failure.
            _logger.Info("Clearing User Content", nameof(ClearContentData));

            var folder = Path.Combine(DataFolder, "content");
            bool success = false;

            int retries = 0;
            do
            {
                try
                {
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }

                    success = true;
                }
                catch (Exception e)
                {
                    _logger.Info($"Directory Delete failed {folder} : {e.Message} : retrying", nameof(ClearContentData));
                    retries++;
                    Thread.Sleep(2000);
                }
            } while (!success && retries < 120);

            UserData.SetValue(ContextKeys.ContentDownloaded, false.GetInvariantString());
            ContentDownloaded = false;

            _logger.Info("Cleared User Content", nameof(ClearContentData));
        }

        /// <summary>
        /// Logs the user of - clears out the auth and nukes the db and other caches
        /// </summary>
        public void Logout()
        {
            // Content is cleared first because ClearContentData writes through UserData, which is
            // disconnected and set to null at the end.
            ClearContentData();

            // Nuke User Metadata
            try
            {
                // Both file deletes and the clearing of the custom actions store share one try
                // block. A failure on the metadata file therefore skips the rest, and the error is
                // only logged.
                var path = Path.Combine(DataFolder, "metadata.json");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                var cpath = Path.Combine(DataFolder, "customizations.json");
                if (File.Exists(cpath))
                {
                    File.Delete(cpath);
                }

                ServiceContext.Instance.ServiceInteractions?.CustomActionsStore.Clear();
            }
            catch (Exception e)
            {
                _logger.Error("Error deleting metadata", e, nameof(Logout));
            }

            // Removes the auth and content keys. DataFolder, DeviceId and Domain stay in the
            // store, so a later Init for the same user reuses the same folder and device id.
            UserData.Remove(ContextKeys.AccessToken);
            UserData.Remove(ContextKeys.RefreshToken);
            UserData.Remove(ContextKeys.TokenExpiry);
            UserData.Remove(ContextKeys.Sources);
            UserData.Remove(ContextKeys.ContentDownloaded);
            UserData.Remove(ContextKeys.DbVersion);
            // After this, UserData is null, so a new Init is needed before any member that uses
            // it.
            UserData.Disconnect();

            UserData = null;
        }

        /// <summary>
        /// Users authorization data
        /// </summary>
        public class AuthContext
        {
            /// <summary>
            ///     Velririx Access Token
            /// </summary>
            public string AccessToken { get; set; }

            /// <summary>
            ///     Velririx Refresh Token
            /// </summary>
            public string RefreshToken { get; set; }

            /// <summary>
            ///     Expiration DateTime of the access token
            /// </summary>
            public DateTime TokenExpiry { get; set; }

            /// <summary>
            /// Makes sure a random GUID key exists in the service key store under TOKENS. It then
            /// stores both tokens encrypted with that key joined to a fixed suffix, and Decrypted
            /// must use the same key and suffix.
            /// </summary>
            public void Set(string access, string refresh, DateTime expiry)
            {
                var ks = ServiceContext.Instance.KeyStore;

                if (!ks.ContainsKey("TOKENS"))
                {
                    ks.Add("TOKENS", Guid.NewGuid().ToString());
                }

                var key = ks.GetKey("TOKENS");

                AccessToken = StringProtector.Base64Encrypt(access, key + "::auth.service.example");
                RefreshToken = StringProtector.Base64Encrypt(refresh, key + "::auth.service.example");
                TokenExpiry = expiry;
            }

            /// <summary>
            /// Returns null when either stored token is empty. Otherwise it returns a new
            /// AuthContext with plain tokens, and this instance keeps the encrypted ones.
            /// </summary>
            public AuthContext Decrypted()
            {
                if (string.IsNullOrEmpty(AccessToken) || string.IsNullOrEmpty(RefreshToken))
                {
                    return null;
                }
                var ks = ServiceContext.Instance.KeyStore;

                var key = ks.GetKey("TOKENS") + "::auth.service.example";
                return new AuthContext
                {
                    AccessToken = StringProtector.DecryptBase64(AccessToken, key),
                    RefreshToken = StringProtector.DecryptBase64(RefreshToken, key),
                    TokenExpiry = TokenExpiry
                };
            }
        }

        /// <summary>
        /// Flags that Init sets for items that still need fetching; all start false.
        /// </summary>
        public class OnBoardingItems
        {
            /// <summary>
            ///     If pending - the user has no metadata
            /// </summary>
            public bool Metadata { get; set; }

            /// <summary>
            /// If the user has not yet sync'd sources ( MobileFramework ). store it so we
            /// We dont sync again when the app tries. Its pain in the circle.
            /// </summary>
            public SourcesResponse PreFetchedSources { get; set; }

            /// <summary>
            ///     If pending - the user has no content db
            /// </summary>
            public bool Database { get; set; }

            /// <summary>
            ///     If pending - the user has no customizations
            /// </summary>
            public bool Customizations { get; set; }

            /// <summary>
            ///     If we have any pending on boarding. A utility for the 5AM model
            /// </summary>
            /// <returns></returns>
            public bool Any()
            {
                // PreFetchedSources is not counted; only the three flags decide the result.
                return Metadata || Database || Customizations;
            }
        }
        
        /// <summary>
        /// Key names in the per-user key/value store. Renaming one leaves existing stored values
        /// unreachable under the new key.
        /// </summary>
        private static class ContextKeys
        {
            public const string AccessToken = "ACCESS_TOKEN";
            public const string RefreshToken = "REFRESH_TOKEN";
            public const string TokenExpiry = "TOKEN_EXPIRY";
            public const string DataFolder = "DATA_FOLDER";
            public const string ContentDownloaded = "CONTENT_DOWNLOADED";
            public const string Sources = "USER_SOURCES";
            public const string DbVersion = "DB_VERSION";
            public const string DeviceId = "DEVICE_ID";
            public const string Domain = "LOGIN_DOMAIN";
        }
    }

    /// <summary>
    /// Every value-type property is nullable, so an unset value stays distinct from false or 0.
    /// </summary>
    public class LayoutElementNullable
    {
        public object DefaultValue { get; set; }

        public bool? DefaultedOnCreate { get; set; }
        public bool? Editable { get; set; }

        public string Label { get; set; }

        public List<PicklistItem> PicklistValues { get; set; }

        public bool? Required { get; set; }

        public string SectionHeading { get; set; }

        public int? SectionOrder { get; set; }

        public int? TabOrder { get; set; }
        public string[] PicklistLabels { get; set; }
    }
}
