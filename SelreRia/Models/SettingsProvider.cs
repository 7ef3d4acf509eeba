/*
 * Serves app settings from the AppData store and forwards recent and favorite contact calls to the
 * user preference source on ServiceContext. Setting a value writes it on a pool thread, then
 * announces the key on the event bus so listeners can read the new value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;
using AppData = SelreRia.Models.AppData;

namespace SelreRia.Models
{
    public class SettingsProvider : ISettingsProvider
    {
        private readonly AppData _appData;

        /// <summary>
        /// The store is captured once here, while the contact methods look up
        /// ServiceContext.Instance on every call.
        /// </summary>
        public SettingsProvider()
        {
            _appData = ServiceContext.Instance.AppDataSource.ApplicationData;
        }


        public LanguageSetting[] SupportedLanguages()
        {
            // Reads the display name from the WPF application resources, so Application.Current
            // must be present and must hold SvcTxtDefault. The default entry pairs that name with
            // an empty code.
            var defaultLanguage = System.Windows.Application.Current.Resources["SvcTxtDefault"].ToString();
            return new LanguageSetting[] {
                new LanguageSetting { Name = defaultLanguage, Code = ""},
                new LanguageSetting { Name="English", Code="en-US"},         
            };
        }

        public string GetValue(string key)
        {
            return _appData.GetValue(key);
        }

        public async Task SetValue(string key, string value)
        {
            // The event is sent only after the write completes. If the write fails, the exception
            // surfaces here and no event is sent.
            await Task.Run(() => _appData.SetValue(key, value));
            ServiceContext.Instance.EventBus.NotifyEvent(new AppSettingsEventData(key));
        }

        /// <summary>
        /// Implemented explicitly, so it can only be called through ISettingsProvider.
        /// </summary>
        async Task<KeyValuePair<string, long>[]> ISettingsProvider.GetRecentContacts()
        {
            return await ServiceContext.Instance.AppDataSource.UserPreference.GetRecentContacts();
        }

        public async Task<string[]> GetFavoriteContacts()
        {
            return await ServiceContext.Instance.AppDataSource.UserPreference.GetFavoriteContacts();
        }

        public async Task SaveRecentContacts(KeyValuePair<string, long>[] contacts)
        {
            await ServiceContext.Instance.AppDataSource.UserPreference.SaveRecentContacts(contacts);
        }

        public async Task SaveFavoriteContacts(string[] contacts)
        {
            await ServiceContext.Instance.AppDataSource.UserPreference.SaveFavoriteContacts(contacts);
        }
    }
}
