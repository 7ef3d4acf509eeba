using System.Threading.Tasks;

namespace Shared
{
    /// <summary>
    /// Installer provider for native update mechanism.
    /// </summary>
    public interface IInstallerProvider
    {
        /// <summary>
        /// Version info of the installer.
        /// </summary>
        /// <returns>version info.</returns>
        VersionInfo Version();

        /// <summary>
        /// Executes the installer in silent mode.
        /// </summary>
        /// <param name="arguments">arguments (optional).</param>
        /// <returns>task.</returns>
        Task Execute(string arguments);
    }
}
