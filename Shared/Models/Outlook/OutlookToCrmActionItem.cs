/*
 * Pairs an Outlook event with the action to perform for it. The action is fixed at construction,
 * while the event, the initialised field names, which start empty, and SfActionId can be changed
 * later.
 */
using System.Collections.Generic;
using Shared.Models.ActivityItem;

namespace Shared.Models.Outlook {
    public class OutlookToCrmActionItem {
        public OutlookEventActions EventActionToPerform { get; }
        public VelririxCommonEvent Event { get; set; }
        public HashSet<string> InitializedFields { get; set; } = new HashSet<string>();
        public string SfActionId { get; set; }

        public OutlookToCrmActionItem(OutlookEventActions outlookEventAction, VelririxCommonEvent @event) {
            EventActionToPerform = outlookEventAction;
            Event = @event;
        }
    }
}
