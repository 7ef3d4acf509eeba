/*
 * Handles installing and updating the Squirrel-packaged application. SquirrelEventHandler maps the
 * Squirrel command-line argument to an action and runs the matching hooks. SquirrelUpdater polls
 * the update source once a day and restarts the app after applying a newer release.
 * InstallerSupport writes the per-user registry entries, URL handlers, desktop and Start menu
 * links, and icon files. The controller's one HTTP action only logs what is posted to api/install,
 * and the updater and event handler take loggers from HttpBridge.ServiceInteractions when it is
 * set, otherwise a generic logger.
 */
using Newtonsoft.Json.Linq;
using Shared;
using Squirrel;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Win32;

namespace ServiceBridge
{
	public class InstallerController : ApiController
	{
		public enum SquirrelActions
		{
			/// <summary>
			/// GetOperation only ever yields Install, Uninstall, FirstRun, Updated or Undefined;
			/// nothing shown here produces Obsolete.
			/// </summary>
			Obsolete = 0, Install, Uninstall, FirstRun, Updated, Undefined
		}

		internal class SquirrelUpdater
		{
			IVelririxLogger logger;

			private readonly string _updateSource;
			/// <summary>
			/// One day: 24 × 60 × 60 × 1000 = 86,400,000 ms between update checks.
			/// </summary>
			private static int UpdateIntervalInMillseconds = 86400000;
			public SquirrelUpdater(string updateSource)
			{
				// Falls back to a generic logger when HttpBridge.ServiceInteractions is still
				// null, so the updater can be built before the web bridge is configured.
				logger = HttpBridge.ServiceInteractions?.GetHttpLogger("Update", "installer") ?? SelreRia.Utilities.Logger.Generic("Update|installer");
				_updateSource = updateSource;
			}

			/// <summary>
			/// Returns an unstarted Task, so the caller must Start it. The token is checked only
			/// between iterations, and Thread.Sleep does not observe it, so after cancellation the
			/// thread can stay asleep for up to a day before the loop ends.
			/// </summary>
			public Task CreateUpdateThread(CancellationToken token)
			{
				logger.Debug($"Starting Update Thread...");

				return new Task(() =>
				{
					int counter = 0;

					while (!token.IsCancellationRequested)
					{
						logger.Debug($"Update Task: iteration: {counter}");

						// CheckAndApplyUpdatesIfAvailable is async void. This call returns at its
						// first await, so the sleep begins while the check is still running, and
						// its errors never reach this loop.
						CheckAndApplyUpdatesIfAvailable();
						counter++;
						Thread.Sleep(UpdateIntervalInMillseconds);
					}
				}, token, TaskCreationOptions.LongRunning);
			}

			/// <summary>
			/// Asks the update source for release info. Only when the latest release is newer than
			/// the installed one does it download and apply the pending releases and then restart
			/// the app. Any exception from the check, download or apply is logged here, and nothing
			/// is restarted.
			/// </summary>
			public async void CheckAndApplyUpdatesIfAvailable()
			{
				try
				{
					using (var mgr = new UpdateManager(_updateSource))
					{
						var updateInfo = await mgr.CheckForUpdate();

						logger.Debug($"Installed Version: {updateInfo.CurrentlyInstalledVersion.Version} -- Latest Version: {updateInfo.FutureReleaseEntry.Version}");

						bool shouldRestart = false;

						// Example: installed 1.2.0 and latest 1.3.0 lead to download, apply and
						// restart. Equal versions skip to the up-to-date log and return.
						if (updateInfo.CurrentlyInstalledVersion.Version < updateInfo.FutureReleaseEntry.Version)
						{
							shouldRestart = true;
							logger.Debug($"Downloading update...");

							await mgr.DownloadReleases(updateInfo.ReleasesToApply);
							logger.Debug($"Applying update...");

							await mgr.ApplyReleases(updateInfo);
							logger.Debug($"Update applied successfully. Now running version {updateInfo.FutureReleaseEntry.Version}.");
						}

						if (!shouldRestart)
						{
							logger.Debug("Application is current and up to date.");
							return;
						}
						logger.Debug("Update completed, Restarting...");
						UpdateManager.RestartApp();
						logger.Debug($"Post UpdateManager.RestartApp() ...");
					}
				}
				catch (Exception e)
				{
					logger.Error($"caught {e.GetType()}, Message={e.Message}", e);
				}
			}

		}

		/// <summary>
		/// Decides at construction which Squirrel action the command-line argument names.
		/// SquirrelExecute then runs the Squirrel hooks and reports through ShouldExit whether the
		/// process should stop afterwards.
		/// </summary>
		public class SquirrelEventHandler
		{
			internal IVelririxLogger logger;
			private SquirrelActions operation;
			public bool ShouldExit { get; private set; }

			/// <summary>
			/// args must not be null, because GetOperation calls Equals on it.
			/// </summary>
			public SquirrelEventHandler(string args)
			{
				logger = HttpBridge.ServiceInteractions?.GetHttpLogger("SquirrelEventHandler", "installer") ?? SelreRia.Utilities.Logger.Generic("SquirrelEventHandler|installer");
				operation = GetOperation(args);
				logger.Debug($"{this.operation}");
			}

			/// <summary>
			/// Returns false without calling Squirrel when the argument was not recognised or the
			/// update source is blank. Otherwise ShouldExit is reset to true, overriding what
			/// GetOperation set. Only the FirstRun hook clears it again, so the value returned
			/// after HandleEvents is false only when FirstRun ran.
			/// </summary>
			public bool SquirrelExecute(string updateSource)
			{
				if (this.operation.Equals(SquirrelActions.Undefined))
				{
					return false;
				}

				if (string.IsNullOrWhiteSpace(updateSource))
				{
					return false;
				}
				ShouldExit = true;

				using (var mgr = new UpdateManager(updateSource, null))
				{
					SquirrelAwareApp.HandleEvents(
						v => Install(v),
						v => Update(v),
						onAppUninstall: v => UnInstall(v),
						onFirstRun: () => FirstRun());
				}
				return ShouldExit;
			}

			#region Squirrel Event handlers
			void Install(Version ver)
			{
				logger.Debug($"{ver}");
			}

			void UnInstall(Version ver)
			{
				logger.Debug($"{ver}");
			}

			/// <summary>
			/// Records the new version and icon through SelreRia.Utilities.InstallerSupport, a
			/// different type from the nested InstallerSupport below, with its own newly created
			/// logger.
			/// </summary>
			void Update(Version ver)
			{
				logger.Debug($"{ver}");

				using (var installerSupport = new SelreRia.Utilities.InstallerSupport(SelreRia.Utilities.Logger.Create("SquirrelEventHandler"), ver))
				{
					installerSupport.UpdateInstalledVersion(ver);
					installerSupport.UpdateInstalledDisplayIcon();
				}
			}
			/// <summary>
			/// The only hook that clears ShouldExit, which makes SquirrelExecute return false after
			/// a first run.
			/// </summary>
			void FirstRun()
			{
				logger.Debug($"First Run");
				ShouldExit = false;
			}

			/// <summary>
			/// Writes a fresh GUID to packages\.betaid beside the executing assembly, but only if
			/// that file does not exist yet, so the id stays fixed across runs. Example: Location
			/// C:\Apps\app-1.2.3\X.dll gives C:\Apps\app-1.2.3\X.dll\..\packages, which resolves to
			/// C:\Apps\app-1.2.3\packages. IO errors are logged, not thrown.
			/// </summary>
			void CreateBetaId()
			{
				try
				{
					var id = Guid.NewGuid().ToString();
					var location = Assembly.GetExecutingAssembly().Location + $"\\..\\packages";

					if (!Directory.Exists(location))
					{
						Directory.CreateDirectory(location);
					}
					var filename = location + $"\\.betaid";

					if (!File.Exists(filename))
					{
						using (StreamWriter w = new StreamWriter(filename))
						{
							w.WriteLine(id);
							w.Close();
						}
						logger.Debug("Wrote id=" + id + $" to {filename}. Done!");
					}
				}
				catch (Exception e)
				{

					logger.Error($"caught {e.GetType()}, Message={e.Message}", e);
				}
			}

			#endregion

			/// <summary>
			/// Compares the whole argument case-insensitively, so "--squirrel-install 1.2.3" or
			/// "--squirrel-obsolete" maps to Undefined. ShouldExit ends true only for the uninstall
			/// argument.
			/// </summary>
			private SquirrelActions GetOperation(string args)
			{
				ShouldExit = true;

				if (args.Equals("--squirrel-install", StringComparison.OrdinalIgnoreCase))
				{
					ShouldExit = false;
					return SquirrelActions.Install;
				}

				if (args.Equals("--squirrel-uninstall", StringComparison.OrdinalIgnoreCase))
				{
					return SquirrelActions.Uninstall;
				}

				if (args.Equals("--squirrel-firstrun", StringComparison.OrdinalIgnoreCase))
				{
					ShouldExit = false;
					return SquirrelActions.FirstRun;
				}

				if (args.Equals("--squirrel-updated", StringComparison.OrdinalIgnoreCase))
				{
					ShouldExit = false;
					return SquirrelActions.Updated;
				}
				ShouldExit = false;
				return SquirrelActions.Undefined;
			}
		}

		public class SquirrelData
		{
			public SquirrelActions action { get; set; }
			public Version version { get; set; }
		}

		/// <summary>
		/// Logs the posted JSON body at Info level and does nothing else.
		/// </summary>
		[RouteAttribute("api/install")]
		[HttpPostAttribute]
		public void SquirrelInstall([FromBodyAttribute] JObject data)
		{
			var logger = HttpBridge.ServiceInteractions.GetHttpLogger("Squirrel", "installer");

			logger.Info($"Squirrel http request [{data}]");
		}

		/// <summary>
		/// Per-user install helpers. Paths come from the entry executable's location or per-user
		/// folders, and registry writes go to HKEY_CURRENT_USER. Most methods log and swallow
		/// exceptions and report failure through a false or empty return.
		/// </summary>
		public class InstallerSupport : IDisposable
		{
			private const string AppShortName = "SyriVex";
			private const string ApplicationLinkFileName = AppShortName + ".lnk";
			public const string ApplicationFileName = "SelreRia.exe";
			private const string REGISTRY_SCHEME_ROOT = "SOFTWARE\\Classes";

			private const string RegPath = "HKEY_CURRENT_USER\\Software\\Velririx";
			/// <summary>
			/// Per-user uninstall entry whose DisplayVersion and DisplayIcon values, SubKeys[0] and
			/// SubKeys[1], are rewritten by UpdateInstalledVersion and UpdateInstalledDisplayIcon.
			/// </summary>
			private const string UninstallKeyPath = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\SyriVex\\";
			private static readonly string[] SubKeys = new string[] { "DisplayVersion", "DisplayIcon" };
			private const string IconFileName = "velririx_pin.ico";
			private readonly IVelririxLogger _logger;

			/// <summary>
			/// Full file path of the entry assembly. It is the target of the desktop link, the
			/// command of the domain handler and the base of the icon copy.
			/// </summary>
			private readonly string WhereWeAre;

			private readonly string ShortcutFolder;

			private IVelririxLogger logger
			{
				get
				{
					return _logger;
				}
			}

			private Version version;

			public InstallerSupport(IVelririxLogger l, Version ver)
			{
				version = ver;
				_logger = l;

				WhereWeAre = Assembly.GetEntryAssembly().Location;
				logger.Info($"Folder = {WhereWeAre}");
				// Start menu subfolder under the user's Programs folder that holds the application
				// link.
				ShortcutFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Example Vendor");
			}

			/// <summary>
			/// Removes LocalApplicationData\Velririx one level deep: files inside each first-level
			/// subfolder, then that subfolder, then the root. If the root still holds files or
			/// deeper folders, the non-recursive Directory.Delete throws and the error is logged.
			/// The method returns true in every case.
			/// </summary>
			public bool DeleteDataDirectory()
			{
				logger.Debug("");
				var dataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Velririx";

				logger.Debug("Data folder = " + dataPath + ".");
				try
				{
					foreach (var folder in Directory.EnumerateDirectories(dataPath))
					{
						foreach (var file in Directory.EnumerateFiles(folder))
						{
							File.Delete(file ?? "");
						}
						Directory.Delete(folder);
					}
					Directory.Delete(dataPath);
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}, {e.StackTrace}", e);
				}
				return true;
			}

			/// <summary>
			/// Registers the velririx URL scheme for the current user under Software\Classes, or
			/// removes it when installing is false. The empty "URL Protocol" value marks the key as
			/// a protocol handler, and shell\open\command launches the executable with the URL as
			/// %1. If the Classes key cannot be opened, the null-conditional chain writes nothing
			/// and logs no error.
			/// </summary>
			public void SetupCustomUriSupport(bool installing = true)
			{
				logger.Debug($"Installing={installing}");

				if (installing)
				{
					try
					{
						var key = Registry.CurrentUser?.OpenSubKey(REGISTRY_SCHEME_ROOT, true)?.CreateSubKey("velririx");

						key?.SetValue(string.Empty, "URL: velririx Protocol");
						key?.SetValue("URL Protocol", string.Empty);

						var defaultIconKey = key?.CreateSubKey("DefaultIcon");

						defaultIconKey?.SetValue(string.Empty, "SelreRia.exe,1");

						var command = key?
							.CreateSubKey("shell")?
							.CreateSubKey("open")?
							.CreateSubKey("command");

						// Built from the version given to the constructor. For 1.2.3 it reads
						// "<LocalAppData>\SyriVex\app-1.2.3\SelreRia.exe" "%1", with the quotes
						// keeping paths that contain spaces intact.
						var commandCommand = "\"" +
											Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
											$"\\SyriVex\\app-{version}\\SelreRia.exe" +
											"\" \"%1\"";

						command?.SetValue(string.Empty, commandCommand, RegistryValueKind.ExpandString);
					}
					catch (Exception e)
					{
						logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);
					}
				}
				else
				{
					try
					{
						// DeleteSubKeyTree throws when the key is absent; that is caught and
						// logged like any other failure.
						Registry.CurrentUser?.OpenSubKey(REGISTRY_SCHEME_ROOT, true)?.DeleteSubKeyTree("velririx");
					}
					catch (Exception e)
					{
						logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);
					}
				}
			}

			/// <summary>
			/// Same registration as SetupCustomUriSupport, but the key is named after the web
			/// address and the command runs WhereWeAre instead of a versioned path.
			/// </summary>
			public void SetupCustomDomainSupport(bool installing = true)
			{
				logger.Debug($"Installing={installing}");

				if (installing)
				{
					try
					{

						var key =
							Registry.CurrentUser?.OpenSubKey(REGISTRY_SCHEME_ROOT, true)?.CreateSubKey("https://app.vendor.example/app");
						key?.SetValue(string.Empty, "URL: velririx Protocol");
						key?.SetValue("URL Protocol", string.Empty);

						var defaultIconKey = key?.CreateSubKey("DefaultIcon");

						defaultIconKey?.SetValue(string.Empty, "SelreRia.exe,1");

						var command = key?
							.CreateSubKey("shell")?
							.CreateSubKey("open")?
							.CreateSubKey("command");
						var commandCommand = "\"" + WhereWeAre + "\" \"%1\"";

						command?.SetValue(string.Empty, commandCommand, RegistryValueKind.ExpandString);
					}
					catch (Exception e)
					{
						logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);
					}
				}
				else
				{
					try
					{
						Registry.CurrentUser?.OpenSubKey(REGISTRY_SCHEME_ROOT, true)?.DeleteSubKeyTree("https://app.vendor.example/app");
					}
					catch (Exception e)
					{
						logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);
					}
				}
			}

			/// <summary>
			/// Finds the desktop through the Windows Script Host shell object and checks for the
			/// link file. Any COM or IO error counts as absent.
			/// </summary>
			public bool IsDesktopShortcutPresent()
			{
				try
				{
					object desktop = "Desktop";
					var wsh = new IWshRuntimeLibrary.WshShell();
					string ShortcutAddress = wsh.SpecialFolders.Item(ref desktop) + "\\" + ApplicationLinkFileName;
					return System.IO.File.Exists(ShortcutAddress);
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}, {e.StackTrace}", e);
				}
				return false;
			}

			/// <summary>
			/// Installing replaces any existing desktop link with a new one targeting WhereWeAre
			/// and returns its path. Removing deletes the link and returns an empty string. Errors
			/// also return an empty string, so an empty result alone does not tell removal from
			/// failure.
			/// </summary>
			public string DesktopShortcutCreate(bool installing = true)
			{
				logger.Debug($"Installing={installing}");

				try
				{
					object desktop = "Desktop";
					var wsh = new IWshRuntimeLibrary.WshShell();

					string ShortcutAddress = wsh.SpecialFolders.Item(ref desktop) + "\\" + ApplicationLinkFileName;

					if (installing)
					{
						if (IsDesktopShortcutPresent())
						{
							File.Delete(ShortcutAddress);
						}
						IWshRuntimeLibrary.IWshShortcut shortcut = wsh.CreateShortcut(ShortcutAddress);
						shortcut.Description = "Velririx Bundle for Windows";
						logger.Debug($"location of binary = {WhereWeAre}");
						shortcut.TargetPath = WhereWeAre;

						shortcut.Save();
						logger.Debug("ShortcutAddress = " + ShortcutAddress);
						return ShortcutAddress;
					}
					else
					{
						if (IsDesktopShortcutPresent())
						{
							logger.Debug("Deleting ShortcutAddress = " + ShortcutAddress);
							File.Delete(ShortcutAddress);
						}
						return string.Empty;
					}
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}, {e.StackTrace}", e);
				}
				return string.Empty;
			}

			public bool IsStartMenuFolderPresent()
			{
				try
				{
					var exists = Directory.Exists(ShortcutFolder);
					logger.Debug($"Shortcut folder = {ShortcutFolder}, exists = {exists}");
					return exists;
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);
				}
				return false;
			}

			/// <summary>
			/// Installing makes sure the folder exists, builds the Start menu link and returns true
			/// whatever StartMenuItemCreate reports. Removing deletes the link and then deletes the
			/// folder non-recursively. Any other file left inside, or a missing folder, makes
			/// Directory.Delete throw and the method return false.
			/// </summary>
			public bool StartMenuFolderCreate(bool installing = true)
			{
				try
				{
					if (installing)
					{
						logger.Debug("Startup folder = " + ShortcutFolder + ", creating shortcut.");
						if (!Directory.Exists(ShortcutFolder))
						{
							logger.Debug("Folder doesn't exist -- Creating Startup folder = " + ShortcutFolder);
							Directory.CreateDirectory(ShortcutFolder);
						}

						StartMenuItemCreate();
						return true;
					}
					if (IsStartMenuItemPresent())
					{
						// delete the startmenu item if it's there
						StartMenuItemCreate(false);
					}
					Directory.Delete(ShortcutFolder);
					return true;
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);
				}
				return false;
			}

			public bool IsStartMenuItemPresent()
			{
				try
				{
					if (!Directory.Exists(ShortcutFolder))
					{
						logger.Debug(ShortcutFolder +" does not exist.");
						return false;
					}
					var lnk = Path.Combine(ShortcutFolder, ApplicationLinkFileName);
					var exists = File.Exists(lnk);
					logger.Debug($"FileIO.Exists({lnk}) is {exists}.");
					return exists;
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);

					return false;
				}
			}

			/// <summary>
			/// The Start menu link is a copy of the desktop link, so order matters. The icon copy
			/// must succeed first, then a desktop link is made if missing, and only then is it
			/// copied into ShortcutFolder, replacing any older copy. The desktop path is resolved
			/// before the try, so a failure there reaches the caller. Removal deletes the link and
			/// returns false either way.
			/// </summary>
			public bool StartMenuItemCreate(bool installing = true)
			{
				object desktop = "Desktop";
				var wsh = new IWshRuntimeLibrary.WshShell();

				string ShortcutAddress = wsh.SpecialFolders.Item(ref desktop) + "\\" + ApplicationLinkFileName;

				try
				{
					if (installing)
					{
						// A non-empty path means the source icon was found. It does not prove the
						// copy succeeded.
						if (string.IsNullOrEmpty(CopyDisplayIconToParentDirectory()))
						{
							logger.Debug($"CopyDisplayIconToParentDirectory() failed.");
							return false;
						}

						if (!IsDesktopShortcutPresent())
						{
							logger.Debug($"Calling DesktopShortcutCreate().");
							DesktopShortcutCreate();
						}

						if (!IsStartMenuItemPresent())
						{
							// if the desktop shortcut has been created copy it to the startmenu and rename it
							if (!Directory.Exists(ShortcutFolder))
							{
								Directory.CreateDirectory(ShortcutFolder);
							}

							logger.Debug($"Copying shortcut from {ShortcutAddress} to {ShortcutFolder}\\{ApplicationLinkFileName}");
							File.Copy(ShortcutAddress, ShortcutFolder + $"\\{ApplicationLinkFileName}");
						}
						else
						{
							// if there's an installed startmenu shortcut, just copy it over to make sure 
							// it's current; shortcut may have changed
							File.Delete(ShortcutFolder + $"\\{ApplicationLinkFileName}");
							File.Copy(ShortcutAddress, ShortcutFolder + $"\\{ApplicationLinkFileName}");
						}
						return true;
					}
					else
					{
						if (IsStartMenuItemPresent())
						{
							File.Delete(Path.Combine(ShortcutFolder, ApplicationLinkFileName));
						}
						return false;
					}
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}, Stacktrace={e.StackTrace}", e);
				}
				return false;
			}

			/// <summary>
			/// Runs the icon copy, the DisplayIcon update and the DisplayVersion update in that
			/// order, and ignores their results.
			/// </summary>
			public void UpdateInstallInformation(Version version)
			{
				CopyDisplayIconToParentDirectory();
				UpdateInstalledDisplayIcon();
				UpdateInstalledVersion(version);
			}

			/// <summary>
			/// Writes DisplayVersion under the uninstall key, and Registry.SetValue creates the key
			/// if it is missing. A null version throws inside the try and, like any other failure,
			/// returns false without logging.
			/// </summary>
			public bool UpdateInstalledVersion(Version version)
			{
				logger.Debug($"\tSetting DisplayVersion to [{version}].");

				try
				{
					Registry.SetValue($"{UninstallKeyPath}", SubKeys[0], version.ToString());
				}
				catch
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Points DisplayIcon at velririx_pin.ico in the app domain's base directory, not at
			/// the app.ico copy. Returns false when the base directory is blank, the file is
			/// missing or the write fails.
			/// </summary>
			public bool UpdateInstalledDisplayIcon()
			{
				logger.Debug("");
				try
				{
					logger.Debug("\tSetting icon");
					var basedir = AppDomain.CurrentDomain.BaseDirectory;

					if (string.IsNullOrWhiteSpace(basedir))
					{
						logger.Debug("\tlocation = [" + basedir + "]. Yikes!");

						return false;
					}
					logger.Debug("\tlocation = [" + basedir + "]");

					var icofile = Path.Combine(basedir,IconFileName);

					if (!File.Exists(icofile))
					{
						logger.Debug("\ticon file [" + icofile + "] not found. Yikes!");

						return false;
					}

					logger.Debug("\ticon file [" + icofile + $"] is present");

					logger.Debug($"\t\tNew icon set from {icofile}");
					Registry.SetValue($"{UninstallKeyPath}", SubKeys[1], icofile);

					return true;
				}
				catch (Exception e)
				{
					logger.Error($"{e.GetType()}, {e.Message}", e);
				}
				return false;
			}

			/// <summary>
			/// Copies velririx_pin.ico from the executable's folder to app.ico one folder up.
			/// Example: C:\Apps\SyriVex\app-1.2.3\SelreRia.exe gives source
			/// C:\Apps\SyriVex\app-1.2.3\velririx_pin.ico and target C:\Apps\SyriVex\app.ico. A
			/// missing source returns empty. The target path is set before File.Copy and every
			/// exception is swallowed, so a failed copy still returns that path. One example is an
			/// existing app.ico, since File.Copy does not overwrite.
			/// </summary>
			public string CopyDisplayIconToParentDirectory()
			{
				var iconFilePath = string.Empty;
				try
				{
					string icosource = WhereWeAre.Substring(0, WhereWeAre.LastIndexOf('\\') + 1) + IconFileName;

					if (!File.Exists(icosource))
					{
						var estr = "Icon " + icosource + " not found.";

						logger.Error("Icon " + icosource + " not found.", new FileNotFoundException(estr));

						return iconFilePath;
					}
					logger.Debug("icon source = " + icosource);
					var icoParentPath = icosource.Substring(0, icosource.LastIndexOf('\\'));
					icoParentPath = icoParentPath.Substring(0, icoParentPath.LastIndexOf('\\'));
					iconFilePath = icoParentPath + @"\app.ico";
					File.Copy(icosource, iconFilePath);

					logger.Debug("icon copied to " + iconFilePath);
				}
				catch
				{
				}
				return iconFilePath;
			}

			/// <summary>
			/// Has no body, so a using block around this class releases nothing.
			/// </summary>
			public void Dispose()
			{
			}
		}
	}
}
