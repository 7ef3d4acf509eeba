/*
 * Answers object-type configuration lookups from the current user's DbConfig on the
 * ServiceContext, and uses the shared instance when none is passed in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Shared;
using Shared.DbConfig;

namespace SelreRia.Models
{
    public class DbConfigProvider : IDbConfigProvider
    {
        private readonly ServiceContext _service;

        public DbConfigProvider(ServiceContext service)
        {
            _service = service ?? ServiceContext.Instance;
        }

        /// <summary>
        /// Matches Type with case-sensitive ordinal Equals and returns the first match. Returns
        /// null when there is no DbConfig, no standard list or no match.
        /// </summary>
        public StandardObjectConfig GetStandardObjectConfig(string salesforceType)
        {
            return _service.User.DbConfig?.StandardObjectsConfig?.FirstOrDefault(stdConfig => stdConfig.Type.Equals(salesforceType));
        }

        public IList<StandardObjectConfig> GetAllStandardObjectConfig()
        {
            // Can return null rather than an empty list.
            return _service.User.DbConfig?.StandardObjectsConfig;
        }


        public CustomObjectConfig GetCustomObjectConfig(string salesforceType)
        {
            return _service.User.DbConfig?.CustomObjectsConfig?.FirstOrDefault(config => config.Type.Equals(salesforceType));
        }

        public IList<CustomObjectConfig> GetAllCustomObjectConfig()
        {
            return _service.User.DbConfig?.CustomObjectsConfig;
        }

        /// <summary>
        /// True only when a matching custom config exists, so any type absent from the user's
        /// config counts as unsupported.
        /// </summary>
        public bool IsSupportedCustomObjectType(string salesforceType)
        {
            return GetCustomObjectConfig(salesforceType) != null;
        }

        public string GetCustomListIcon(string filename)
        {
            return Path.Combine(_service.User.DataFolder, "content", "icons", $"{filename}@2x.win.png");
        }
    }
}
