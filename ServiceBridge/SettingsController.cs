/*
 * Reads and writes application settings over HTTP by key, and lists the supported languages.
 */
using System.Threading.Tasks;
using System.Web.Http;
using static ServiceBridge.HttpBridge;
using Shared;

namespace ServiceBridge
{
    public class SettingsController : ApiController
    {
        [Route("api/settings/languages")]
        [HttpGet]
        public LanguageSetting[] SupportedLanguages()
        {
            return ServiceInteractions.SettingsProvider.SupportedLanguages();
        }

        /// <summary>
        /// The literal route "languages" has priority, so GET cannot read a setting whose key is
        /// "languages" through this action.
        /// </summary>
        [Route("api/settings/{key}")]
        [HttpGet]
        public string GetValue(string key)
        {
            return ServiceInteractions.SettingsProvider.GetValue(key);
        }

        /// <summary>
        /// The body must be a JSON string, for example "\"en\"", to bind to value.
        /// </summary>
        [Route("api/settings/{key}")]
        [HttpPost]
        public async Task SetValue(string key, [FromBody] string value)
        {
            await ServiceInteractions.SettingsProvider.SetValue(key, value);
        }
    }
}
