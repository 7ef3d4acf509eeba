using System;
using System.Linq;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Reads the arguments that Squirrel's installer starts the program with (--squirrel-install, --squirrel-updated...).
    /// </summary>
    public static class SquirrelUtils
    {
        private const string Prefix = "--squirrel-";

        /// <summary>
        /// The Squirrel argument of the program's command line, or null when Squirrel didn't start the program.
        /// </summary>
        public static string GetArgs()
        {
            // The program's own path is skipped. The first argument that starts with the prefix,
            // compared case-insensitively, is returned.
            return Environment.GetCommandLineArgs().Skip(1)
                .FirstOrDefault(x => x.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// What a Squirrel argument asks of the program.
        /// </summary>
        /// <param name="args">A Squirrel argument (--squirrel-install, -uninstall, -firstrun, -updated, -obsolete).</param>
        /// <returns>The action; Undefined for anything else.</returns>
        public static SquirrelActions GetAction(string args)
        {
            // The argument is trimmed and lower-cased first, so " --Squirrel-Install " maps to
            // Install. A null argument gives Undefined.
            switch (args?.Trim().ToLowerInvariant())
            {
                case Prefix + "install":
                    return SquirrelActions.Install;
                case Prefix + "uninstall":
                    return SquirrelActions.Uninstall;
                case Prefix + "firstrun":
                    return SquirrelActions.FirstRun;
                case Prefix + "updated":
                    return SquirrelActions.Updated;
                case Prefix + "obsolete":
                    return SquirrelActions.Obsolete;
                default:
                    return SquirrelActions.Undefined;
            }
        }
    }
}
