/*
 * Wraps one event invitee as a JSON object and reads its fields back with getters that give null
 * or a default when a key is absent. InviteeWithReference builds a fresh object holding Name,
 * Email, Status, SourceIdBean and IsOrganizer and stores it through InitWithJson. The setters,
 * SetIsOrganizer and InviteeByAddingTypeAndIdentifier, write into that same stored object, so the
 * object must exist before they are called. Two invitees are equivalent when their emails match.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Constants;
using Shared.Utils;
using System;

namespace Shared.Models.ActivityItem
{
    public class EventInvitee : VelririxActivityArrayItem
    {
        public override void InitWithJson(JObject jsonObject)
        {
            // Keeps the caller's object itself, not a copy, so later edits through the setters
            // show up in that object too.
            originalJson = jsonObject;
        }

        public override JObject ToJson()
        {
            // Returns the stored object, so edits the caller makes to it change this invitee.
            return originalJson;
        }

        public void InviteeWithEmailAndName(string email, string name, EventInviteeConstants.InviteeStatus status)
        {

        }

        public void InviteeWithReference(object mo, string email, string name, EventInviteeConstants.InviteeStatus status, bool isOrganizer, int sourceId)
        {
            JObject jout = new JObject();
            // A null or empty name or email is left out, so GetName or GetEmail later returns
            // null.
            if (!string.IsNullOrEmpty(name))
                jout["Name"] = name;
            if (!string.IsNullOrEmpty(email))
                jout["Email"] = email;
            // Stored as the enum member's name, which GetStatus turns back into the enum with
            // Enum.Parse.
            jout["Status"] = status.ToString();
            jout["SourceIdBean"] = sourceId;
            jout["IsOrganizer"] = isOrganizer;

            InitWithJson(jout);
        }

        public string GetName()
        {
            JToken token = originalJson["Name"];
            if( token == null || token.Type == JTokenType.Null )
                return null;
            return (string)token;
        }

        public string GetEmail()
        {
            JToken token = originalJson["Email"];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return (string)token;
        }

        public bool IsOrganizer()
        {
            JToken token = originalJson["IsOrganizer"];
            if (token == null || token.Type == JTokenType.Null)
                return false;
            return (bool)token;
        }

        public void SetIsOrganizer( bool isOrganizer )
        {
            if ( originalJson != null )
                originalJson["IsOrganizer"] = isOrganizer;
        }

        public EventInviteeConstants.InviteeStatus GetStatus()
        {
            JToken token = originalJson["Status"];
            if (token.Type == JTokenType.Null)
                return EventInviteeConstants.InviteeStatus.Unknown;
            return (EventInviteeConstants.InviteeStatus)Enum.Parse(typeof(EventInviteeConstants.InviteeStatus), (string)token);
        }

        public override string GetIdentifier()
        {
            // The identifier is nested under Id_velririx, where InviteeByAddingTypeAndIdentifier
            // writes it. A missing wrapper or inner key gives null.
            JToken token = originalJson["Id_velririx"];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            token = token["identifier"];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return (string)token;
        }

        public string GetEventInviteeType()
        {
            JToken token = originalJson["Id_velririx"];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            token = token["type"];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return (string)token;
        }

        public void InviteeByAddingTypeAndIdentifier( string type, string identifier )
        {
            JObject jout = JsonUtils.CreateJsonWithTypeAndIdentifier(type, identifier);
            // Does nothing until the invitee has JSON, so call InviteeWithReference or
            // InitWithJson first.
            if ( originalJson != null )
                originalJson["Id_velririx"] = jout;
        }

        public override bool IsEquivalent(VelririxActivityArrayItem item)
        {
            EventInvitee inviteeItem = item as EventInvitee;
            // Matches on email alone, with a case-sensitive comparison. An invitee without an
            // email is never equivalent to anything, not even to another invitee without one.
            return inviteeItem != null && inviteeItem.GetEmail() != null && inviteeItem.GetEmail().Equals(GetEmail());
        }

    }
}
