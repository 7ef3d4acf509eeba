/*
 * Supplies installer information with fixed results. Version gives a new default VersionInfo, and
 * Execute ignores its arguments and returns null instead of a task.
 */
using System.Threading.Tasks;
using Shared;

namespace SelreRia.Models
{
    public class InstallerProvider: IInstallerProvider
    {
        private InstallerProvider _installer;

        /// <summary>
        /// Reads ServiceContext.Instance at construction, so that instance must exist first.
        /// </summary>
        public InstallerProvider()
        {
            _installer = ServiceContext.Instance.InstallerProvider;
        }


        public VersionInfo Version()
        {
            return new VersionInfo();
        }
        
        public Task Execute(string arguments)
        {
            return null;
        }
    }
}
