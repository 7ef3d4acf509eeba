/*
 * Carries out the per-user registry and file-system steps an installer runs when it adds or
 * removes the program. It registers two URL handlers under the current user's Classes key, creates
 * or deletes a desktop shortcut and a copy of it in a Start menu folder, writes the display icon
 * and version to the current user's uninstall entry, and deletes local data folders. Most methods
 * take an installing flag that switches between the add and remove paths. The Start menu item is
 * copied from the desktop shortcut, so StartMenuItemCreate creates that shortcut first when it is
 * absent. Most failures are logged and returned as false or an empty string rather than thrown.
 */
namespace SelreRia.Utilities
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;
    using IWshRuntimeLibrary;

    /// <summary>
    /// This class provide various registry and other file system manipulations needed when an installer either 
    /// (a) uninstalls this program
    /// (b) installs this program in B-1 mode (Service only) or B-2 mode (Service + UI).
    /// </summary>
    public class InstallerSupport : IDisposable
    {
        /// <summary>
        /// Application friendly name.
        /// </summary>
        private const string AppShortName = "SyriVex";

        /// <summary>
        /// Old shortcut filename.
        /// </summary>
        private const string ApplicationLinkOldFileName = "SyriVex.lnk";

        /// <summary>
        /// Shortcut filename.
        /// </summary>
        private const string ApplicationLinkFileName = "Velririx.lnk";

        /// <summary>
        /// Executable filename.
        /// </summary>
        public const string ApplicationFileName = "SelreRia.exe";

        /// <summary>
        /// Where we start from.
        /// </summary>
        private const string REGISTRY_SCHEME_ROOT = @"SOFTWARE\Classes";

        /// <summary>
        /// The registry application files path.
        /// </summary>
        private const string RegPath = @"HKEY_CURRENT_USER\Software\Velririx";
        /// <summary>
        /// Value names written under UninstallKeyPath: index 0 by UpdateInstalledVersion and index
        /// 1 by UpdateInstalledDisplayIcon.
        /// </summary>
        private static readonly string[] SubKeys = new string[] { "DisplayVersion", "DisplayIcon" };
        /// <summary>
        /// A full path that includes the hive, as Registry.SetValue requires; SetValue creates the
        /// key if it is missing.
        /// </summary>
        private const string UninstallKeyPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\SyriVex\";
        /// <summary>
        /// Used only to build the versioned executable path in SetupCustomUriSupport.
        /// </summary>
        private Version version;
        private readonly Logger _logger;
        private Logger logger => _logger;

        /// <summary>
        /// Full path of the entry assembly's file, not a folder. It is the shortcut target, the
        /// command of the second URL handler and the base for finding the icon.
        /// </summary>
        private readonly string WhereWeAre;

        private const string IconFileName = @"velririx_pin.ico";

        /// <summary>
        /// A vendor subfolder of the current user's Start menu Programs folder that holds the copy
        /// of the desktop shortcut.
        /// </summary>
        private readonly string ShortcutFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallerSupport"/> class.
        /// </summary>
        public InstallerSupport(Logger l, Version ver)
        {
            this.version = ver;
            this._logger = l;
            // Set once here; every step that locates the executable or its icon next to it derives
            // its path from this value.
            this.WhereWeAre = Assembly.GetEntryAssembly().Location;
            this.logger.Info("Folder = " + this.WhereWeAre, ".ctor");

            this.ShortcutFolder = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Example Vendor");
        }

        public bool DeleteDataDirectory()
        {
            logger.Debug("", "DeleteDataDirectory");
            // Each name carries its own leading backslash because it is appended to the
            // LocalApplicationData path by concatenation, not Path.Combine.
            foreach (var folder in new[] { @"\Tact", @"\Example_Vendor", @"\TactApp" })
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + folder;
                // Missing folders are skipped, and the recursive delete removes all their
                // contents. There is no catch, so a failure such as a locked file propagates, and
                // true is returned only when every folder was deleted or absent.
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }

            return true;
        }

        /// <summary>
        /// Set up the desktop integration because of the protocol is used.
        /// </summary>
        public void SetupCustomUriSupport(bool installing = true)
        {
            logger.Debug("Installing=" + installing, "SetupCustomUriSupport");
            if (installing)
            {
                try
                {
                    // SOFTWARE is opened read-only and only Classes with write access, since the
                    // new key goes there. Each ?. turns a missing key into null, after which every
                    // later write is skipped without error.
                    RegistryKey key =
                        Microsoft.Win32.Registry.CurrentUser
                            ?.OpenSubKey(@"SOFTWARE")
                            ?.OpenSubKey("Classes", true)
                            ?.CreateSubKey("velririx");

                    // The empty-named value is the key's default value; together with the empty
                    // URL Protocol value it marks the key as a URL protocol handler for the scheme
                    // the key names.
                    key?.SetValue(string.Empty, "URL: velririx Protocol");
                    key?.SetValue("URL Protocol", string.Empty);
                    // Icon reference in file,index form: resource index 1 of the executable named
                    // by ApplicationFileName.
                    key?.CreateSubKey("DefaultIcon")?.SetValue(string.Empty, ApplicationFileName + ",1");
                    // Quoted executable path under LocalApplicationData, in a folder named app-
                    // followed by the version string, then a quoted %1 that the shell replaces
                    // with the launched link. The quotes keep paths with spaces intact.
                    string value = "\"" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\TactApp\app-" + version.ToString() + @"\TactService.exe"" ""%1""";
                    // ExpandString lets environment variables in the command be expanded when it
                    // is read, although the path built above is already absolute.
                    key?.CreateSubKey("shell")?.CreateSubKey("open")?.CreateSubKey("command")?.SetValue(
                        string.Empty,
                        value,
                        RegistryValueKind.ExpandString);
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex,"SetupCustomUriSupport");
                }
            }
            else
            {
                try
                {
                    // DeleteSubKeyTree throws when the key does not exist, so a second removal
                    // logs an error here rather than reaching the caller.
                    Microsoft.Win32.Registry.CurrentUser
                        ?.OpenSubKey(@"SOFTWARE")
                        ?.OpenSubKey("Classes", true)
                        ?.DeleteSubKeyTree("velririx");
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "SetupCustomUriSupport");
                }
            }
        }

        /// <summary>
        /// The same registration as SetupCustomUriSupport, but the key name is a full URL and the
        /// command launches the executable at WhereWeAre instead of a versioned path.
        /// </summary>
        public void SetupCustomDomainSupport(bool installing = true) 
        {
            logger.Debug("Installing=" + installing, "SetupCustomDomainSupport");
            if (installing)
            {
                try
                {
                    RegistryKey key =
                        Microsoft.Win32.Registry.CurrentUser
                            ?.OpenSubKey(@"SOFTWARE")
                            ?.OpenSubKey("Classes", true)
                            ?.CreateSubKey("https://assistant.example/app");

                    key?.SetValue(string.Empty, "URL: velririx Protocol");
                    key?.SetValue("URL Protocol", string.Empty);
                    key?.CreateSubKey("DefaultIcon")?.SetValue(string.Empty, ApplicationFileName + ",1");
                    // Quoted path of this executable followed by the quoted %1 argument.
                    string value = "\"" + WhereWeAre + @""" ""%1""";
                    key?.CreateSubKey("shell")?.CreateSubKey("open")?.CreateSubKey("command")?.SetValue(
                        string.Empty,
                        value,
                        RegistryValueKind.ExpandString);
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "SetupCustomDomainSupport");
                }
            }
            else
            {
                try
                {
                    // Removal mirrors the URI handler removal and also logs an error when the key
                    // is absent.
                    Microsoft.Win32.Registry.CurrentUser
                        ?.OpenSubKey(@"SOFTWARE")
                        ?.OpenSubKey("Classes", true)
                        ?.DeleteSubKeyTree("https://assistant.example/app");
                }
                catch (Exception ex)
                {
                    logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "SetupCustomDomainSupport");
                }
            }
        }

        public bool IsDesktopShortcutPresent()
        {
            try
            {
                // The folder name is passed as a ref object because the COM SpecialFolders.Item
                // call takes its index by reference.
                object shDesktop = "Desktop";
                WshShell shell = new WshShell();
                // Builds the path by joining with a backslash; any error, including a failure to
                // create the shell object, returns false.
                return System.IO.File.Exists((string)shell.SpecialFolders.Item(ref shDesktop) + @"\" + ApplicationLinkFileName);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}, {1}, {2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "IsDesktopShortcutPresent");
            }
            return false;
        }

        public string DesktopShortcutCreate(bool installing = true)
        {
            logger.Debug("Installing=" + installing, "DesktopShortcutCreate");
            // Runs before the try, so an exception from its shell lookup reaches the caller.
            DeleteOldShortcut();

            try
            {
                object shDesktop = "Desktop";
                WshShell shell = new WshShell();
                string ShortcutAddress = (string)shell.SpecialFolders.Item(ref shDesktop) + @"\" + ApplicationLinkFileName;

                if (installing)
                {
                    // An existing shortcut is deleted and rebuilt so that its target matches the
                    // current WhereWeAre.
                    if (IsDesktopShortcutPresent())
                    {
                        System.IO.File.Delete(ShortcutAddress);
                    }

                    IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(ShortcutAddress);
                    shortcut.Description = "Velririx Desktop Assistant";
                    logger.Debug("location of binary = " + WhereWeAre, "DesktopShortcutCreate");
                    shortcut.TargetPath = WhereWeAre;
                    // Only Description and TargetPath are set; Save writes the shortcut file at
                    // ShortcutAddress.
                    shortcut.Save();
                    logger.Debug("ShortcutAddress = " + ShortcutAddress, "DesktopShortcutCreate");
                    return ShortcutAddress;
                }

                // On removal the shortcut is deleted if present and an empty string is returned.
                // On install the shortcut path is returned, and any error also yields an empty
                // string.
                if (IsDesktopShortcutPresent())
                {
                    logger.Debug("Deleting ShortcutAddress = " + ShortcutAddress, "DesktopShortcutCreate");
                    System.IO.File.Delete(ShortcutAddress);
                }

                return string.Empty;

            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}, {1}, {2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "DesktopShortcutCreate");
            }
            return string.Empty;
        }

        public bool IsStartMenuFolderPresent()
        {
            try
            {
                bool b = Directory.Exists(this.ShortcutFolder);
                logger.Debug(string.Format("Shortcut folder = {0}, exists = {1}", this.ShortcutFolder, b), "IsStartMenuFolderPresent");
                return b;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "IsStartMenuFolderPresent");
            }
            return false;
        }

        /// <summary>
        /// When installing, it makes sure the folder exists and then creates the item, ignoring
        /// StartMenuItemCreate's result, so true only means nothing threw. Otherwise it removes the
        /// item and then the folder.
        /// </summary>
        public bool StartMenuFolderCreate(bool installing = true)
        {
            try
            {
                if (installing == true)
                {
                    logger.Debug("Startup folder = [" + this.ShortcutFolder + "], creating shortcut.", "StartMenuFolderCreate");
                    if (Directory.Exists(this.ShortcutFolder) == false)
                    {
                        logger.Debug("Folder doesn't exist -- Creating Startup folder = " + this.ShortcutFolder, "StartMenuFolderCreate");
                        Directory.CreateDirectory(this.ShortcutFolder);
                    }

                    this.StartMenuItemCreate(true);
                    return true;
                }

                if (IsStartMenuItemPresent())
                {
                    this.StartMenuItemCreate(false);
                }

                // This delete is not recursive: it throws if the folder still holds other files or
                // does not exist, and the catch then returns false.
                System.IO.Directory.Delete(this.ShortcutFolder);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "StartMenuFolderCreate");
            }

            return false;
        }

        public bool IsStartMenuItemPresent()
        {
            try
            {
                // Checks the folder first so that a missing folder is reported without probing for
                // the file.
                if (System.IO.Directory.Exists(this.ShortcutFolder) == false)
                {
                    logger.Debug(this.ShortcutFolder + " does not exist.", "IsStartMenuItemPresent");
                    return false;
                }

                string itempath = Path.Combine(this.ShortcutFolder, ApplicationLinkFileName);
                bool response = System.IO.File.Exists(itempath);
                logger.Debug("FileIO.Exists(" + itempath + ") is " + response + ".", "IsStartMenuItemPresent");
                return response;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "IsStartMenuItemPresent");
                return false;
            }
        }

        public bool StartMenuItemCreate(bool installing = true)
        {
            // These lines sit outside the try, so a failure to create the shell object or resolve
            // the desktop folder propagates to the caller.
            object shDesktop = "Desktop";
            WshShell shell = new WshShell();
            string shortcutAddress = (string)shell.SpecialFolders.Item(ref shDesktop) + @"\" + ApplicationLinkFileName;

            try
            {
                if (installing == true)
                {
                    // The double negation means: if the returned icon path is null or empty, stop
                    // with false. That happens when the source icon is missing or the path cannot
                    // be computed, so a missing icon stops the Start menu step.
                    if (!string.IsNullOrEmpty(this.CopyDisplayIconToParentDirectory()) == false)
                    {
                        this.logger.Debug("CopyDisplayIconToParentDirectory() failed.", "StartMenuItemCreate");
                        return false;
                    }

                    // The Start menu item is a copy of the desktop shortcut, so that shortcut has
                    // to exist before the File.Copy below.
                    if (IsDesktopShortcutPresent() == false)
                    {
                        this.logger.Debug("Calling DesktopShortcutCreate().", "StartMenuItemCreate");
                        this.DesktopShortcutCreate(true);
                    }

                    if (!IsStartMenuItemPresent())
                    {
                        if (Directory.Exists(this.ShortcutFolder) == false)
                        {
                            Directory.CreateDirectory(this.ShortcutFolder);
                        }

                        this.logger.Debug("Copying shortcut from " + shortcutAddress + " to " + this.ShortcutFolder + @"\" + ApplicationLinkFileName, "StartMenuItemCreate");
                        // File.Copy does not overwrite, which is why the else branch deletes an
                        // existing item before copying.
                        System.IO.File.Copy(shortcutAddress, Path.Combine(this.ShortcutFolder, ApplicationLinkFileName));
                    }
                    else
                    {
                        System.IO.File.Delete(this.ShortcutFolder + @"\" + ApplicationLinkFileName);
                        System.IO.File.Copy(shortcutAddress, this.ShortcutFolder + @"\" + ApplicationLinkFileName);
                    }

                    return true;
                }

                // The removal path returns false whether or not a file was deleted; only the
                // install path returns true.
                if (IsStartMenuItemPresent())
                {
                    this.logger.Debug("Delete " + Path.Combine(this.ShortcutFolder, ApplicationLinkFileName), "StartMenuItemCreate");
                    System.IO.File.Delete(Path.Combine(this.ShortcutFolder, ApplicationLinkFileName));
                }

                return false;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}, {1}, Stacktrace={2}", ex.GetType(), ex.Message, ex.StackTrace), ex, "StartMenuItemCreate");
            }

            return false;
        }

        /// <summary>
        /// Copies the icon before writing the two registry values; all three results are ignored.
        /// </summary>
        public void UpdateInstallInformation(Version version)
        {
            this.CopyDisplayIconToParentDirectory();
            this.UpdateInstalledDisplayIcon();
            this.UpdateInstalledVersion(version);
        }

        public bool UpdateInstalledVersion(Version version)
        {
            logger.Debug("\tSetting DisplayVersion to [" + version.ToString() + "].", "UpdateInstalledVersion");
            try
            {
                // Writes the version string as DisplayVersion; any exception is swallowed and
                // reported only as false.
                Microsoft.Win32.Registry.SetValue(UninstallKeyPath, SubKeys[0], version.ToString());
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool UpdateInstalledDisplayIcon()
        {
            logger.Debug(string.Empty, "UpdateInstalledDisplayIcon");
            try
            {
                this.logger.Debug("\tSetting icon", "UpdateInstalledDisplayIcon");
                // Uses the app domain's base directory, while CopyDisplayIconToParentDirectory
                // derives its folder from WhereWeAre.
                string strFolder = AppDomain.CurrentDomain.BaseDirectory;
                if (string.IsNullOrWhiteSpace(strFolder))
                {
                    this.logger.Debug("\tlocation = [" + strFolder + "]. Yikes!", "UpdateInstalledDisplayIcon");
                    return false;
                }

                this.logger.Debug("\tlocation = [" + strFolder + "]", "UpdateInstalledDisplayIcon");
                string filepath = System.IO.Path.Combine(strFolder, IconFileName);
                // The registry value is written only when the icon file exists at that moment.
                if (System.IO.File.Exists(filepath) == false)
                {
                    this.logger.Debug("\ticon file [" + filepath + "] not found. Yikes!", "UpdateInstalledDisplayIcon");
                    return false;
                }

                this.logger.Debug("\ticon file [" + filepath + "] is present", "UpdateInstalledDisplayIcon");
                this.logger.Debug("\t\tNew icon set from " + filepath, "UpdateInstalledDisplayIcon");
                Microsoft.Win32.Registry.SetValue(UninstallKeyPath, SubKeys[1], filepath);
                return true;

            }
            catch (Exception ex)
            {
                logger.Error(string.Format("{0}, {1}", ex.GetType(), ex.Message), ex, "UpdateInstalledDisplayIcon");
            }

            return false;
        }

        public string CopyDisplayIconToParentDirectory()
        {
            string x = string.Empty;
            try
            {
                // The folder of WhereWeAre, with its trailing backslash, plus the icon file name:
                // C:\Root\Sub\SelreRia.exe looks for the icon in C:\Root\Sub\.
                string Source = this.WhereWeAre.Substring(0, this.WhereWeAre.LastIndexOf('\\') + 1) + IconFileName;
                if (System.IO.File.Exists(Source) == false)
                {
                    logger.Error("Icon " + Source + " not found.", new FileNotFoundException("Icon " + Source + " not found."), "CopyDisplayIconToParentDirectory");
                    return x;
                }

                this.logger.Debug("icon source = " + Source, "CopyDisplayIconToParentDirectory");
                // Two cuts at the last backslash climb from the icon file to its folder and then
                // to that folder's parent: C:\Root\Sub\icon gives C:\Root\Sub, then C:\Root, so
                // the copy lands at C:\Root\app.ico.
                string Destination = Source.Substring(0, Source.LastIndexOf('\\'));
                Destination = Destination.Substring(0, Destination.LastIndexOf('\\'));
                x = Destination + @"\app.ico";
                // Copy does not overwrite, so an existing app.ico throws and the empty catch
                // discards the exception; because x was set first, the destination path is still
                // returned.
                System.IO.File.Copy(Source, x);
                this.logger.Debug("icon copied to " + x, "CopyDisplayIconToParentDirectory");
            }
            catch
            {
            }

            return x;
        }

        private void DeleteOldShortcut()
        {
            object shDesktop = "Desktop";
            WshShell shell = new WshShell();
            // Looks for the shortcut under its older file name, which differs from
            // ApplicationLinkFileName.
            string oldShortcutAddress = (string)shell.SpecialFolders.Item(ref shDesktop) + @"\" + ApplicationLinkOldFileName;
            logger.Debug("oldShortcutAddress=" + oldShortcutAddress.ToString(), "DeleteOldShortcut");

            if (System.IO.File.Exists(oldShortcutAddress) == true)
            {
                try
                {
                    logger.Debug("Deleting " + oldShortcutAddress.ToString(), "DeleteOldShortcut");
                    System.IO.File.Delete(oldShortcutAddress);
                    logger.Debug("Deleted " + oldShortcutAddress.ToString(), "DeleteOldShortcut");
                }
                catch (Exception exception)
                {
                    // A failed delete is only logged at debug level, so the shortcut creation that
                    // called this continues.
                    logger.Debug("Not Deleted " + exception.Message, "DeleteOldShortcut");
                }
            }
        }

        /// <summary>
        /// Holds nothing to release; the shell objects are created per call and never kept in
        /// fields.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
