/*
 * Points to a record by a type name and an identifier, and can fetch that record on demand. Create
 * and FromJson accept several input shapes. ToJson and GetObjectData write only the type and
 * identifier, so the display label, the service provider and any fetched record are not carried
 * along. GetReference needs SetClientServiceCallbacks to have been called first. It then picks a
 * repository from the type, loads the record and caches it in _reference.
 */
using System;
using System.Runtime.Serialization;
using Shared.Constants;
using Shared.Models.Concrete;
using Shared.Models.Model;
using Shared.Repos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Shared.Models
{
    [Serializable()]
    public sealed class ReferenceObject : ISerializable
    {
        private string _displayLabel;
        /// <summary>
        /// Gives access to the repositories and to the custom object configuration. While it is
        /// null, GetReference does no lookup and IsCustomObject returns false.
        /// </summary>
        private IClientServiceProvider _csp;

        [JsonProperty("type")]
        private string _type;

        [JsonProperty("identifier")]
        private string _identifier;

        /// <summary>
        /// Cached result of GetReference. Once it is set, later calls return it without another
        /// lookup.
        /// </summary>
        private IReferenceable _reference;

        // needed for JSON serialization
        public ReferenceObject()
        {

        }

        public ReferenceObject(string type, string id)
        {
            _type = type;
            _identifier = id;
        }

        public ReferenceObject(string displayLabel, string type, string id)
        {
            _displayLabel = displayLabel;
            _type = type;
            _identifier = id;
        }

        public static ReferenceObject Create(object obj, IClientServiceProvider csp)
        {
            if (obj == null || csp == null)
                return null;

            ReferenceObject referenceObject = null;
            // Any failure is turned into a null result. That covers an exception from Create and
            // also a null from Create, which fails at the SetClientServiceCallbacks call.
            try
            {
                referenceObject = Create(obj);
                referenceObject.SetClientServiceCallbacks(csp);
                return referenceObject;
            }
            catch ( Exception )
            {
            }
            return referenceObject;
        }

        public static ReferenceObject Create(object obj)
        {
            if (obj == null)
                return null;

            // The checks run in this order on purpose: a JObject is also a JToken, so it has to be
            // handled before the general JToken branch.
            ReferenceObject referenceObject = obj as ReferenceObject;
            if (referenceObject != null)
                // Deep copy using JSON.
                return JsonConvert.DeserializeObject<ReferenceObject>(JsonConvert.SerializeObject(referenceObject));

            JObject jObject = obj as JObject;
            if (jObject != null)
            {
                // An empty JObject such as {} gives null instead of an error.
                if (jObject.HasValues == false)
                    return null;
                return FromJson(jObject);
            }

            string str = obj as string;
            if (str != null)
                return JsonConvert.DeserializeObject<ReferenceObject>(str);

            JToken jToken = obj as JToken;
            if (jToken != null)
            {
                if (jToken.Type == JTokenType.Null)
                    return null;
                // Other tokens are re-parsed as an object, so a JSON array or a bare value here
                // makes JObject.Parse throw.
                return FromJson(JObject.Parse(jToken.ToString()));
            }

            // Any other input type, such as a number, is rejected here.
            throw new InvalidOperationException(
                $"ReferenceObject.Create() requires a JObject or a Json-formatted string, object={obj}.");
        }

        public JObject ToJson()
        {
            return new JObject
            {
                ["identifier"] = _identifier,
                ["type"] = _type
            };
        }

        public static ReferenceObject FromJson(JObject json)
        {
            if (json == null)
                return null;

            // ReferenceObjects sent from the platform are inside arbitrarily names objects
            // Dig into the JObject until we can access the "type" and "identifier" objects
            if (json.HasValues &&
                json.First.HasValues &&
                json.First.First.HasValues &&
                json.First.Path.Equals(json.First.First.Path) )  // Becomes "true" when we reach "type" & "identifier" objects
            {
                // The unwrap needs the same name at two levels, because the value's path equals
                // its property's path. For example,
                // {"Owner":{"Owner":{"type":"Contact","identifier":"42"}}} unwraps to the inner
                // object and gives Contact 42. By contrast, {"Owner":{"type":"Contact"}} returns
                // null, because the second level has no Owner key.
                string arbitraryJsonObjectName = json.First.Path;
                json = (JObject)json.First.First[arbitraryJsonObjectName];
                if (json == null)
                    return null;
            }

            string type = null;
            string id = null;
            // Values are read with ToString, so a numeric identifier such as 42 becomes "42". A
            // missing or empty type or identifier gives null.
            if (json["type"] != null)
                type = json["type"].ToString();
            if (json["identifier"] != null)
                id = json["identifier"].ToString();

            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id))
                return null;

            return new ReferenceObject(type, id);
        }

        public void SetClientServiceCallbacks(IClientServiceProvider csp)
        {
            _csp = csp;
        }

        public string DisplayLabel => _displayLabel;

        public void SetDisplayLabel(string value)
        {
            _displayLabel = value;
        }

        public string GetIdentifier()
        {
            return _identifier;
        }

        public void SetIdentifier(string value)
        {
            _identifier = value;
        }

        public string GetReferenceObjectType()
        {
            return _type;
        }

        public void SetReferenceObjectType(string value)
        {
            _type = value;
        }

        public string GetVelririxType()
        {
            return _type;
        }

        public void SetVelririxType(string value)
        {
            _type = value;
        }

        private string HashKey()
        {
            // Joins the type and the identifier, so Contact and 42 give "Contact::42" and equal
            // pairs give equal hash codes.
            return _type + "::" + _identifier;
        }

        /// <summary>
        /// A plain method, not an override of GetHashCode, so collections such as Dictionary still
        /// hash by reference.
        /// </summary>
        public int HashCode()
        {
            return HashKey().GetHashCode();
        }

        // Adding convenience capabilities missing from Velririx.

        public bool IsCompany()
        {
            // These type checks are case-sensitive and need _type to be set. Both Account and
            // Company count as a company.
            return _type.Equals("Account") || _type.Equals("Company");
        }

        public bool IsPerson()
        {
            return _type.Equals("Contact");
        }

        public bool IsLead()
        {
            return _type.Equals("Lead");
        }

        public bool IsOpportunity()
        {
            return _type.Equals("Opportunity");
        }

        public bool IsUser()
        {
            return _type.Equals(SharedConstants.META_USER);
        }

        public override string ToString()
        {
            return "[ " + _type + " : " + _identifier + " ]";
        }

        public bool IsCustomObject()
        {
            // Whether a type is a custom object is decided by the configuration reached through
            // the service provider, so without one this returns false.
            return _csp != null && _csp.GetParent().DbConfigProvider.IsSupportedCustomObjectType(_type);
        }

        public enum NotSyncedObjectType
        {
            StrNotSyncedContact,
            StrNotSyncedLead,
            StrNotSyncedCompany,
            StrNotSyncedOpportunity,
            StrNotSyncedUser,
            StrNotSyncedCustomObject,
            StrNotSyncedObject
        }

        public async Task<IReferenceable> GetReference(bool findHidden = true)
        {
            try
            {
                // The lookup happens only while nothing is cached and both an identifier and a
                // service provider are present.
                if (_reference == null && _identifier != null && _csp != null)
                {
                    // Checks run in this order: opportunity, then company, person or lead, then
                    // user, then custom object. A type matching none of them leaves the reference
                    // unset.
                    if (IsOpportunity())
                    {
                        CxOpportunity opp = await _csp.GetParent().AmoRuntime.OpportunityRepo.Get(_identifier);
                        SetReference(new CxLegacyReferenceable(opp));
                    }
                    else if (IsCompany() || IsPerson() || IsLead())
                    {
                        CxContactRepo contactRepo = _csp.GetParent().AmoRuntime.ContactRepo;
                        CxContact c = await contactRepo.Get(GetIdentifier());
                        string mergedParent = c?.MergedParent;
                        // A contact merged into another is replaced by the record named in
                        // MergedParent. Only one level of merging is followed.
                        if (!string.IsNullOrWhiteSpace(mergedParent))
                        {
                            c = await contactRepo.Get(mergedParent);
                        }
                        SetReference(new CxLegacyReferenceable(c));
                    }
                    else if (IsUser())
                    {
                        CxUser user = await _csp.GetParent().AmoRuntime.UserRepo.Get(GetIdentifier());
                        SetReference(new CxLegacyReferenceable(user));
                    }
                    else if (IsCustomObject())
                    {
                        CxCustomObject user = await _csp.GetParent().AmoRuntime.CustomObjectRepo.Get(_identifier);
                        SetReference(new CxLegacyReferenceable(user));
                    }
                }

                return _reference;
            }
            catch (Exception )
            {
                // A failing repository call gives null here instead of an exception.
                return null;
            }
        }

        public void SetReference(IReferenceable value)
        {
            _reference = value;
        }

        public NotSyncedObjectType GetResourceNotInDb()
        {
            // The categories are checked in this fixed order, and any type not recognised falls
            // back to StrNotSyncedObject.
            if (IsPerson())
                return NotSyncedObjectType.StrNotSyncedContact;
            if (IsLead())
                return NotSyncedObjectType.StrNotSyncedLead;
            if (IsCompany())
                return NotSyncedObjectType.StrNotSyncedCompany;
            if (IsOpportunity())
                return NotSyncedObjectType.StrNotSyncedOpportunity;
            if (IsUser())
                return NotSyncedObjectType.StrNotSyncedUser;
            if (IsCustomObject())
                return NotSyncedObjectType.StrNotSyncedCustomObject;

            return NotSyncedObjectType.StrNotSyncedObject;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Binary serialisation keeps only the type and identifier, the same two fields that
            // ToJson writes.
            info.AddValue("type", _type);
            info.AddValue("identifier", _identifier);
        }
    }
}
