using Newtonsoft.Json.Linq;

namespace Shared
{
    /// <summary>
    /// Customizations provider interface that holds a customization loaded for a given org.
    /// </summary>
    public interface ICustomizationsProvider
    {
        /// <summary>
        /// Gets the backing data as a JObject instance.
        /// </summary>
        JObject Data { get; }
        
        /// <summary>
        /// Gets a customization for a given concern and key.
        /// </summary>
        /// <typeparam name="T">cast type.</typeparam>
        /// <param name="key">customization key.</param>
        /// <returns> customization or null.</returns>
        T GetCustomization<T>(string key);

        /// <summary>
        /// Gets organization name.
        /// </summary>
        /// <returns>organization name or null.</returns>
        string GetCompanyName();

        /// <summary>
        /// Can create standard object.
        /// </summary>
        /// <param name="objectType">object type.</param>
        /// <param name="local">local user.</param>
        /// <returns>true if allowed.</returns>
        bool CanCreateStandardObject(string objectType, bool local);

        /// <summary>
        /// Can edit standard object.
        /// </summary>
        /// <param name="objectType">object type.</param>
        /// <param name="local">local user.</param>
        /// <returns>true if allowed.</returns>
        bool CanEditStandardObject(string objectType, bool local);
    }
}
