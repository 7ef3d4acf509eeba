/*
 * Payload classes for application events. Each subclass constructor sets Event to its kind, so
 * subscribers can branch on Event or on the runtime type. AmoRuntime reads DataModifiedEvent and
 * FavoriteEvent to evict cached records. Enum members below the first group are aliases with the
 * same underlying values, so an alias compares equal to the member it names.
 */
namespace Shared
{
    using Newtonsoft.Json.Linq;
    using System.Linq;

    /// <summary>
    /// Event has a public setter, so the value set by a subclass constructor can be overwritten
    /// afterwards.
    /// </summary>
    public class AppEventData
    {
        public AppEvent Event { get; set; }
    }

    public class AppNavigateEventData : AppEventData
    {
        public NavigationTarget NavigateTo { get; }
        public object Data { get; }

        /// <summary>
        /// The distinct targets run from Default = 0 to WebLeft = 12; every later name reuses one
        /// of those values.
        /// </summary>
        public enum NavigationTarget
        {
            Default,
            Assistant,
            Contacts,
            Settings,
            Opportunities,
            Notebook,
            Calendar,
            Notifications,
            Login,
            OutlookSyncToCrm,
            CustomList,
            None,
            WebLeft,

            // What the program's other parts call the same targets
            LoginPage = Login,
            NotebookList = Notebook,
            OppList = Opportunities,
            Opportunity = Opportunities,
            Sales = Opportunities,
            OutlookSyncToCrmView = OutlookSyncToCrm,
            EDIT_OUTLOOK_EVENT = OutlookSyncToCrm,
            CustomListView = CustomList
        }

        /// <summary>
        /// Data defaults to null when a target needs no payload.
        /// </summary>
        public AppNavigateEventData(NavigationTarget target, object data = null)
        {
            this.NavigateTo = target;
            this.Data = data;
            Event = AppEvent.Navigate;
        }
    }

    public class AppSettingsEventData : AppEventData
    {
        public string Key { get; }

        public AppSettingsEventData(string key)
        {
            Event = AppEvent.SettingsChanged;
            Key = key;
        }
    }

    public class AppSyncEventData : AppEventData
    {
        public UpdateType Update { get; }

        public enum UpdateType
        {
            Sources,
            Metadata,
            Customizations,
            Trickle,
            Cudl,

            // What the syncs (008) and the client window (009) call the same updates
            Customization = Customizations,
            Read = Cudl,
            AppData = Sources,
            FULL_SYNC_COMPLETE = Trickle,
            Completed = Trickle,
            FinishSync = Trickle
        }

        public AppSyncEventData(UpdateType update)
        {
            Event = AppEvent.SyncUpdate;
            Update = update;
        }
    }

    public class AppAuthCallbackEventData : AppEventData
    {
        public JObject Data { get; }

        public AppAuthCallbackEventData(JObject data)
        {
            Data = data;
            Event = AppEvent.AuthCallback;
        }
    }

    /// <summary>
    /// The params constructor accepts one or several items without building an array first.
    /// </summary>
    public class DataModifiedEvent : AppEventData
    {

        public DataModifiedEvent(params ModifiedItem[] modifiedItems)
        {
            ModifiedItems = modifiedItems;
            Event = AppEvent.DataModified;
        }

        public ModifiedItem[] ModifiedItems { get; set; }

        /// <summary>
        /// A null ModifiedItems array yields false instead of throwing, because the
        /// null-conditional result is compared with true.
        /// </summary>
        public bool ContainsType(string type)
        {
            return ModifiedItems?.Any(x => x.Type == type) == true;
        }

        /// <summary>
        /// Returns the first item whose Id matches, so a later duplicate id is never returned; item
        /// is null and the result false when there is no match or no array.
        /// </summary>
        public bool TryGetItem(string id, out ModifiedItem item)
        {
            item = ModifiedItems?.FirstOrDefault(x => x.Id == id);
            return item != null;
        }

        /// <summary>
        /// AmoRuntime treats Create, and so its aliases Created and Insert, as the only
        /// modification that needs no cache eviction.
        /// </summary>
        public enum ModificationType
        {
            Create,
            Edit,
            Delete,
            IdChange,
            Merged,
            Reference,

            Created = Create,
            Insert = Create,
            Modified = Edit,
            Update = Edit,
            Updated = Edit,
            Deleted = Delete
        }

        public class ModifiedItem
        {
            public string Id { get; set; }
            public string NewId { get; set; }
            public string Type { get; set; }
            public ModificationType Modification { get; set; }
            public string OriginalContactId { get; set; }
            /// <summary>
            /// Defaults to "Success" unless the publisher sets another status.
            /// </summary>
            public string SyncStatus { get; set; } = "Success";
        }
    }

    /// <summary>
    /// Same shape as DataModifiedEvent but with its own nested item and modification types. There
    /// is no params constructor, so callers must pass an array.
    /// </summary>
    public class NotificationModifiedEvent : AppEventData
    {

        public NotificationModifiedEvent(ModifiedItem[] modifiedItems)
        {
            ModifiedItems = modifiedItems;
            Event = AppEvent.NotificationModified;
        }

        public ModifiedItem[] ModifiedItems { get; set; }

        public bool ContainsType(string type)
        {
            return ModifiedItems?.Any(x => x.Type == type) == true;
        }

        public enum ModificationType
        {
            Create,
            Edit,
            Delete,
            Read,

            // What the notification list (009) calls a removal
            Deleted = Delete,
        }

        public class ModifiedItem
        {
            public string Id { get; set; }
            public string Type { get; set; }
            public ModificationType Modification { get; set; }
            public Notification.NotificationItem NotificationItem { get; set; }
        }
    }

    public class RecordViewedEvent : AppEventData
    {
        public RecordViewedEvent(string id, string type)
        {
            Id = id;
            Type = type;
            Event = AppEvent.RecordViewed;
        }

        public string Id { get; }
        public string Type { get; }

        /// <summary>
        /// Exact, case-sensitive string equality against the single recorded type.
        /// </summary>
        public bool ContainsType(string type)
        {
            return this.Type == type;
        }
    }

    /// <summary>
    /// Ids are evicted from the AmoRuntime cache whether Favorite is true or false.
    /// </summary>
    public class FavoriteEvent : AppEventData
    {
        public FavoriteEvent(bool favorite, string[] ids)
        {
            Favorite = favorite;
            Ids = ids;
            Event = AppEvent.Favorite;
        }

        public bool Favorite { get; }
        public string[] Ids { get; }
    }

    /// <summary>
    /// Every subclass below passes AppEvent.FormulaEvent, so subscribers tell formula events apart
    /// only by runtime type. Formula, Result and ErrorMessage are set after construction.
    /// </summary>
    public class FormulaEvent : AppEventData
    {
        protected FormulaEvent(AppEvent e)
        {
            Event = e;
        }
        public string Formula { get; set; }
        public string Result { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class ResetFormulaEvent : FormulaEvent
    {
        public ResetFormulaEvent() : base(AppEvent.FormulaEvent)
        {
        }
    }

    public class DefaultValueFormulaEvent : FormulaEvent
    {
        public DefaultValueFormulaEvent() : base(AppEvent.FormulaEvent)
        {
        }

        public string FieldName { get; set; }
        public string FieldType { get; set; }
    }

    public class ValidationRuleFormulaEvent : FormulaEvent
    {
        public ValidationRuleFormulaEvent() : base(AppEvent.FormulaEvent)
        {
        }

        public string RuleName { get; set; }
    }

    public class ValidationCycleFormulaEvent : FormulaEvent
    {
        public ValidationCycleFormulaEvent() : base(AppEvent.FormulaEvent)
        {
        }
    }

    /// <summary>
    /// All five subclasses pass AppEvent.SalesflowEvent; they differ only by runtime type and
    /// payload.
    /// </summary>
    public abstract class SalesflowEvent : AppEventData
    {
        protected SalesflowEvent(AppEvent e)
        {
            Event = e;
        }
    }

    public class SalesflowContextChangedEvent : SalesflowEvent
    {
        public Salesflow.SalesflowContext CurrentSalesflowContext { get; }

        public SalesflowContextChangedEvent(Salesflow.SalesflowContext currentSalesflowContext) : base(AppEvent.SalesflowEvent)
        {
            CurrentSalesflowContext = currentSalesflowContext;
        }
    }

    public class ActionContextChangedEvent : SalesflowEvent
    {
        public Salesflow.SalesflowContext ActionContext { get; }

        public ActionContextChangedEvent(Salesflow.SalesflowContext actionContext) : base(AppEvent.SalesflowEvent)
        {
            ActionContext = actionContext;
        }
    }

    public class SalesflowEvaluatedEvent : SalesflowEvent
    {
        public string ActionId { get; }
        public bool EvaluationResult { get; }

        public SalesflowEvaluatedEvent(string id, bool result) : base(AppEvent.SalesflowEvent)
        {
            ActionId = id;
            EvaluationResult = result;
        }
    }

    public class SalesflowContextClearedEvent : SalesflowEvent
    {
        public SalesflowContextClearedEvent() : base(AppEvent.SalesflowEvent)
        {
        }
    }

    public class SalesflowEvaluationClearedEvent : SalesflowEvent
    {
        public SalesflowEvaluationClearedEvent() : base(AppEvent.SalesflowEvent)
        {
        }
    }
}
