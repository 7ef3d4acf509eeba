using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Shared.DbConfig;

namespace Shared
{
    /// <summary>
    /// DB Config provider to abstract access to the global db configuration.
    /// </summary>
    public interface IDbConfigProvider
    {
        /// <summary>
        /// Gets a standard object config from cache. 
        /// </summary>
        /// <param name="salesforceType">type.</param>
        /// <returns>object config or null.</returns>
        StandardObjectConfig GetStandardObjectConfig(string salesforceType);

        /// <summary>
        /// Gets all standard object config from cache.
        /// </summary>
        /// <returns>collection of standard configs.</returns>
        IList<StandardObjectConfig> GetAllStandardObjectConfig();

        /// <summary>
        /// Gets a custom object config from cache.
        /// </summary>
        /// <param name="salesforceType">custom type.</param>
        /// <returns>object config or null.</returns>
        CustomObjectConfig GetCustomObjectConfig(string salesforceType);

        /// <summary>
        /// Gets all custom object config from cache.
        /// </summary>
        /// <returns>collection of custom configs.</returns>
        IList<CustomObjectConfig> GetAllCustomObjectConfig();

        /// <summary>
        /// Is velririx able to operate on a custom type?
        /// </summary>
        /// <param name="salesforceType">custom type.</param>
        /// <returns>true if yes s.</returns>
        bool IsSupportedCustomObjectType(string salesforceType);

        /// <summary>
        /// Gets list icons filename stored on final client.
        /// </summary>
        /// <param name="filename">name of file</param>
        /// <returns>icon name</returns>
        string GetCustomListIcon(string filename);
    }
}
