/*
 * A Newtonsoft-serialized record of a contact's role on an opportunity, whose fields can also be
 * read and written by string key through GetValue and SetValue. Both accessors recognise the same
 * four literal keys plus the shared contact key; any other key reads as null and writes nothing,
 * so IsDeleted is reachable only as a property.
 */
using Newtonsoft.Json;
using Shared.Constants;
using Shared.Models.Abstract;

namespace Shared.Models.Concrete
{
    public class CxOpportunityRole : IVelririxObject
    {
        #region public props

        [JsonProperty("Division__s", NullValueHandling = NullValueHandling.Ignore)]
        public string Division { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ContactId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Role { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsDeleted { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPrimary { get; set; }
        [JsonIgnore]
        public string ModelType => "OpportunityContactRole";
        #endregion

        #region IVelririxObject members

        public object GetValue(string key)
        {
            // Passes a null data type; the two-argument overload never reads that argument.
            return GetValue(key, null);
        }

        public object GetValue(string key, string dataType)
        {
            switch (key)
            {
                case "Division__s": return this.Division;
                // Lowercase "id" is the lookup key here, unlike the JSON name "Id".
                case "id": return this.Id;
                case "Role": return this.Role;
                case "IsPrimary": return this.IsPrimary;
                default:
                    if (SharedConstants.FIELD_CONTACT == key)
                        return this.ContactId;
                    break;
            }
            return null;
        }

        public void SetValue(string key, object value)
        {
            switch (key)
            {
                case "Division__s":
                    // A direct cast: null stores null, while a non-string value throws
                    // InvalidCastException.
                    this.Division = (string)value;
                    break;
                case "id":
                    this.Id = (string)value;
                    break;
                case "Role":
                    this.Role = (string)value;
                    break;
                case "IsPrimary":
                    // Only a boxed true sets true; null, false or a string such as "true" all
                    // store false.
                    this.IsPrimary = value is bool pc && pc;
                    break;
                default:
                    if (SharedConstants.FIELD_CONTACT == key)
                    {
                        // A string is stored as is and a reference object contributes its
                        // identifier; null or any other type leaves ContactId unchanged.
                        switch (value)
                        {
                            case string c:
                                this.ContactId = c;
                                break;
                            case AmoReference ar:
                                this.ContactId = ar.Identifier;
                                break;
                            case CruxObject cr:
                                this.ContactId = cr.Id;
                                break;
                        }
                    }
                    break;
            }
        }
        #endregion
    }
}
