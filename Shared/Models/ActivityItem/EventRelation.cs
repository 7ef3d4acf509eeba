/*
 * Represents a link from an event to another record. It is stored as JSON with a type and
 * identifier pair under Id_velririx, plus IsParent and IsInvitee flags. RelationWithIdentifier
 * builds that object, and ParentWithIdentifier is a shortcut for it. The RelationBySetting methods
 * deep-clone the JSON and return a new relation with one flag changed, leaving this one untouched.
 * Equivalence compares type and identifier only.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Utils;
using System;

namespace Shared.Models.ActivityItem
{
    public class EventRelation : VelririxActivityArrayItem
    {
        public override void InitWithJson(JObject jsonObject)
        {
            originalJson = jsonObject;
        }

        public override JObject ToJson()
        {
            return originalJson;
        }

        public void ParentWithIdentifier( string identifier, string type )
        {
            // Marks the relation as a parent and not as an attendee.
            RelationWithIdentifier(identifier, type, true, false);
        }

        public void RelationWithIdentifier(string identifier, string type, bool isParent, bool isAttendee)
        {
            JObject jresource = JsonUtils.CreateJsonWithTypeAndIdentifier(type, identifier);
            // Status is written as an explicit JSON null. The attendee flag is stored under the
            // IsInvitee key, which IsAttendee reads.
            JObject jout = new JObject
            {
                ["Id_velririx"] = jresource,
                ["Status"] = JValue.CreateNull(),
                ["IsInvitee"] = isAttendee,
                ["IsParent"] = isParent
            };

            InitWithJson(jout);
        }

        public bool IsParent()
        {
            JToken isParentToken = originalJson["IsParent"];
            if (isParentToken.Type == JTokenType.Null)
                return false;
            return (bool)isParentToken;
        }

        public bool IsAttendee()
        {
            JToken isInviteeToken = originalJson["IsInvitee"];
            if (isInviteeToken.Type == JTokenType.Null)
                return false;
            return (bool)isInviteeToken;
        }

        public override string GetIdentifier()
        {
            if (originalJson == null)
                return null;
            JToken id = originalJson["Id_velririx"];
            if (id.Type == JTokenType.Null)
                return null;
            id = id["identifier"];
            if (id.Type == JTokenType.Null)
                return null;
            return (string)id;
        }

        public string GetEventRelationType()
        {
            JToken id = originalJson["Id_velririx"];
            if (id.Type == JTokenType.Null)
                return null;
            id = id["type"];
            if (id.Type == JTokenType.Null)
                return null;
            return (string)id;
        }

        public EventRelation RelationBySettingIsAttendee(bool isAttendee)
        {
            // The deep clone means that setting the flag on the copy leaves this relation's JSON
            // unchanged.
            JObject jout = (JObject) originalJson.DeepClone();
            jout["IsInvitee"] = isAttendee;
            EventRelation relation = new EventRelation();
            relation.InitWithJson(jout);
            return relation;
        }

        public EventRelation RelationBySettingIsParent(bool isParent)
        {
            JObject jout = (JObject) originalJson.DeepClone();
            jout["IsParent"] = isParent;
            EventRelation relation = new EventRelation();
            relation.InitWithJson(jout);
            return relation;
        }

        public override bool IsEquivalent(VelririxActivityArrayItem item)
        {
            EventRelation eventItem = item as EventRelation;
            if (eventItem == null)
                return false;

            // Flags are not compared, so a parent relation and a non-parent relation to the same
            // record count as equivalent.
            if (eventItem.GetEventRelationType().Equals(GetEventRelationType())
                && eventItem.GetIdentifier().Equals(GetIdentifier()))
                return true;

            return false;
        }

    }
}
