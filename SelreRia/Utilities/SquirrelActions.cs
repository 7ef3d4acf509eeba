using System;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Squirrel update actions sent to the application when the user has just installed/updated/etc. the application
    /// </summary>
    public enum SquirrelActions
    {
        /// <summary>
        /// Not used
        /// </summary>
        Obsolete,

        /// <summary>
        /// Application has just been installed (for the first time)
        /// </summary>
        Install,

        /// <summary>
        /// Application has just been uninstalled
        /// </summary>
        Uninstall,

        /// <summary>
        /// Application is running for the first time, with the new update
        /// </summary>
        FirstRun,

        /// <summary>
        /// Just updated to a new version
        /// </summary>
        Updated,

        /// <summary>
        /// Undefined squirrel action
        /// </summary>
        Undefined
    };
}
