using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared
{
    /// <summary>
    /// Setting values travel as strings, so callers parse and format other types themselves.
    /// GetValue and SupportedLanguages are synchronous, while every write and both contact lists
    /// are async. Recent contacts pair an id with a long UTC time; favorites are bare ids with no
    /// time.
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// Retrieves the list of languages that are available to the app.
        /// </summary>
        /// <returns>An array of LanguageSetting[]</returns>
        LanguageSetting[] SupportedLanguages();

        /// <summary>
        /// Retrieves the requested setting value.
        /// </summary>
        /// <param name="key">String representation of the key for the setting you want</param>
        /// <returns>The value of the setting requested, as a string</returns>
        string GetValue(string key);

        /// <summary>
        /// Persists a setting value. 
        /// </summary>
        /// <param name="key">String representation of the key of the setting to save</param>
        /// <param name="value">The value of the setting</param>
        /// <returns>a Task that Succeeds or Fails based on if the setting was actually saved. Should never return true if the setting is not persisted.</returns>
        Task SetValue(string key, string value);

        /// <summary>
        /// Retrieves the list of recently search contacts
        /// </summary>
        /// <returns>KeyValuePair array of strings and long</returns>
        Task<KeyValuePair<string, long>[]> GetRecentContacts();

        /// <summary>
        /// Retrieves the list of favorites search contacts
        /// </summary>
        /// <returns>string array of keys</returns>
        Task<string[]> GetFavoriteContacts();

        /// <summary>
        /// Saves the list of recent contacts
        /// </summary>
        /// <param name="contacts">KeyValuePair[]. the key is the sfid, the long is the UTC time</param>
        /// <returns></returns>
        Task SaveRecentContacts(KeyValuePair<string, long>[] contacts);

        /// <summary>
        /// Saves the list of found contacts
        /// </summary>
        /// <param name="contacts">string array should be sfid of the record</param>
        /// <returns></returns>
        Task SaveFavoriteContacts(string[] contacts);
    }
}
