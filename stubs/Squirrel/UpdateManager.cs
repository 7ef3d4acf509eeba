// Stand-in for the Squirrel installer and updater (Squirrel.Windows), which isn't served here.
// Checking for updates reads the update folder's RELEASES file for real; downloading, applying and restarting
// are not rebuilt and throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    /// <summary>
    /// One line of a RELEASES file: "SHA1 App-1.2.3-full.nupkg size".
    /// </summary>
    public class ReleaseEntry
    {
        private static readonly Regex FileNameVersion = new Regex(@"-(\d+(\.\d+){1,3})(-[^.]*)?-(full|delta)\.nupkg$", RegexOptions.IgnoreCase);

        internal ReleaseEntry(string fileName, Version version)
        {
            Filename = fileName;
            Version = version;
        }

        public string Filename { get; }

        public Version Version { get; }

        internal static ReleaseEntry ParseReleaseEntry(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            var match = parts.Length == 3 ? FileNameVersion.Match(parts[1]) : Match.Empty;
            if (!match.Success)
            {
                throw new FormatException("Not a RELEASES line: " + line);
            }

            return new ReleaseEntry(parts[1], Version.Parse(match.Groups[1].Value));
        }
    }

    /// <summary>
    /// What an update check found.
    /// </summary>
    public class UpdateInfo
    {
        public ReleaseEntry CurrentlyInstalledVersion { get; set; }

        public ReleaseEntry FutureReleaseEntry { get; set; }

        public List<ReleaseEntry> ReleasesToApply { get; set; }
    }

    /// <summary>
    /// Checks an update folder (a path or a file: url) against the running version.
    /// </summary>
    public class UpdateManager : IDisposable
    {
        private readonly string _updateFolder;

        public UpdateManager(string urlOrPath, string applicationName = null)
        {
            _updateFolder = urlOrPath.StartsWith("file:", StringComparison.OrdinalIgnoreCase)
                ? urlOrPath.Substring("file:".Length).TrimStart('\\', '/')
                : urlOrPath;
        }

        public Task<UpdateInfo> CheckForUpdate()
        {
            // Unlike Squirrel, which reads the installed version from the local packages RELEASES
            // file, the stub takes the running assembly's version and leaves the entry's file name
            // null.
            var current = new ReleaseEntry(null, (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version);
            // Only a local folder is read here; Squirrel also downloads RELEASES from an http url,
            // which this stub would treat as a file path.
            var releases = File.ReadAllLines(Path.Combine(_updateFolder, "RELEASES"))
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .Select(ReleaseEntry.ParseReleaseEntry)
                .ToList();
            var newer = releases.Where(release => release.Version > current.Version).OrderBy(release => release.Version).ToList();

            return Task.FromResult(new UpdateInfo
            {
                CurrentlyInstalledVersion = current,
                FutureReleaseEntry = releases.OrderByDescending(release => release.Version).FirstOrDefault() ?? current,
                ReleasesToApply = newer
            });
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload)
        {
            throw new NotSupportedException("Downloading releases is not part of the Squirrel stand-in.");
        }

        public Task ApplyReleases(UpdateInfo updateInfo)
        {
            throw new NotSupportedException("Applying releases is not part of the Squirrel stand-in.");
        }

        public static void RestartApp()
        {
            throw new NotSupportedException("Restarting is not part of the Squirrel stand-in.");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs the handler that the installer's command line (--squirrel-install 1.2.3 and the like) asks for.
    /// </summary>
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(
            Action<Version> onInitialInstall = null,
            Action<Version> onAppUpdate = null,
            Action<Version> onAppObsoleted = null,
            Action<Version> onAppUninstall = null,
            Action onFirstRun = null,
            string[] arguments = null)
        {
            var args = arguments ?? Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (args.Length == 0)
            {
                return;
            }

            if (args[0] == "--squirrel-firstrun")
            {
                onFirstRun?.Invoke();
                return;
            }

            if (args.Length < 2 || !Version.TryParse(args[1], out var version))
            {
                return;
            }

            // Squirrel.Windows exits the process after running an install, update, obsolete or
            // uninstall handler; this stub returns, and the program carries on.
            switch (args[0])
            {
                case "--squirrel-install":
                    onInitialInstall?.Invoke(version);
                    break;
                case "--squirrel-updated":
                    onAppUpdate?.Invoke(version);
                    break;
                case "--squirrel-obsolete":
                    onAppObsoleted?.Invoke(version);
                    break;
                case "--squirrel-uninstall":
                    onAppUninstall?.Invoke(version);
                    break;
            }
        }
    }
}
