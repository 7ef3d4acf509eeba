/*
 * Base class for the entries of an activity item's array properties, each backed by one JSON
 * object. Subclasses load that object through InitWithJson and return it from ToJson. By default
 * an entry has no identifier and is never equivalent to another entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;

namespace Shared.Models.ActivityItem
{
    public abstract class VelririxActivityArrayItem
    {
        protected JObject originalJson;

        public virtual void InitWithJson( JObject jsonObject )
        {
            originalJson = jsonObject;
        }

        public virtual JObject ToJson()
        {
            return originalJson;
        }

        public virtual string GetIdentifier()
        {
            return null;
        }

        public virtual bool IsEquivalent(VelririxActivityArrayItem item)
        {
            return false;
        }

        public ArrayList GetIdentificationKeys()
        {
            return new ArrayList();
        }
    }
}
