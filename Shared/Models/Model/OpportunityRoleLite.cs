/*
 * Describes one contact's role on an opportunity, mapping Division from the "Division__s" JSON
 * key; OpportunityLite.Roles deserializes the server's contact_roles array into these.
 */
using System;
using Newtonsoft.Json;

namespace Shared.Models.Model
{
    public class OpportunityRoleLite : IVelririxObject
    {
        /// <summary>
        /// Only this property has a renamed JSON key; the others bind by their own names.
        /// </summary>
        [JsonProperty("Division__s")]
        public string Division { get; set; }

        public string Id { get; set; }
        public string ContactId { get; set; }
        public string Role { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsPrimary { get; set; }
        public string ModelType => "OpportunityContactRole";

        public object GetValue(string key)
        {
            throw new NotImplementedException();
        }

        public object GetValue(string key, string dataType)
        {
            throw new NotImplementedException();
        }

        public void SetValue(string key, object value)
        {
            throw new NotImplementedException();
        }
    }
}
