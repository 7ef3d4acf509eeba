/*
 * Runs salesflow actions off the caller's thread: Execute starts ExecuteAsync without awaiting it,
 * and ExecuteAsync picks a handler by action type and logs any failure instead of throwing. View
 * and edit first find their record through GetRecordAsync, ToRecordAsync and ResolveAsync, which
 * accept a record, a reference or a formula that yields one. Create builds an empty record, fills
 * it from fixed values, the record type and evaluated formulas, then opens a form. Every screen is
 * built and pushed on the WPF dispatcher. Forms and older-generation screens pop themselves when
 * they close and pass the saved flag to notify.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using FormulaEngine.Engine;
using Newtonsoft.Json.Linq;
using Shared;
using Shared.Constants;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Formula;
using ViewModel.Detail;
using ViewModel.Create;
using ViewModel.Edit;
using ViewModel.Models;
using ViewModel.Models.ActivityItems;
using ViewModel.Validation;

namespace ViewModel.Salesflow.Action
{
    /// <summary>
    /// Turns a salesflow action into what it names: view opens the record's detail screen on the stack, create and
    /// edit open <see cref="CxForm"/> (through <see cref="CxEditLoader"/> for an existing record) or the activity
    /// editors, punchout opens the URL and assistant hands the command to the assistant.
    /// </summary>
    public class ActionExecutor
    {
        /// <summary>
        /// The evaluated formula value under this key becomes the assistant command's intent; every
        /// other evaluated key becomes one of its arguments.
        /// </summary>
        private const string IntentKey = "intent";

        /// <summary>
        /// Skipped actions and failures end here, since no caller ever awaits the work that Execute
        /// starts.
        /// </summary>
        private readonly IVelririxLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionExecutor"/> class.
        /// </summary>
        /// <param name="serviceInteractions">service interactions.</param>
        /// <param name="viewModelStack">the stack the screens are pushed on.</param>
        public ActionExecutor(IServiceInteractions serviceInteractions, IViewModelStack viewModelStack)
        {
            ServiceInteractions = serviceInteractions;
            ViewModelStack = viewModelStack;
            // The logger is created once per executor and tied to this instance.
            _logger = serviceInteractions.LogFactory.Create<ActionExecutor>(this);
        }

        /// <summary>
        /// Gets the service interactions.
        /// </summary>
        protected IServiceInteractions ServiceInteractions { get; }

        /// <summary>
        /// Gets the stack the screens are pushed on.
        /// </summary>
        protected IViewModelStack ViewModelStack { get; }

        /// <summary>
        /// Executes an action.
        /// </summary>
        /// <param name="action">the action.</param>
        /// <param name="context">the salesflow context the action runs in; the opened screen's previous context.</param>
        /// <param name="notify">told whether the record was saved when a create or activity editor closes.</param>
        public void Execute(IVelririxAction action, SalesflowContext context, System.Action<bool> notify = null)
        {
            // A null action is ignored without a log entry, and notify is not called.
            if (action == null)
            {
                return;
            }

            // Fire and forget: Execute returns before any screen opens. ExecuteAsync catches every
            // exception inside its switch, so errors reach the log and not the caller.
            _ = ExecuteAsync(action, context, notify);
        }

        /// <summary>
        /// Gets the notification used where <see cref="Execute"/> is given none.
        /// </summary>
        protected virtual System.Action<bool> DefaultNotify => null;

        /// <summary>
        /// Opens the creation screen of an activity.
        /// </summary>
        /// <param name="action">the create action.</param>
        /// <param name="context">the salesflow context.</param>
        /// <param name="notify">told whether the activity was saved.</param>
        protected virtual async Task CreateActivityAsync(IVelririxAction action, SalesflowContext context, System.Action<bool> notify)
        {
            // There is no record yet, so the formulas get no action object. Concat keeps both
            // pairs when a key appears in both sources, with the formula pair after the fixed one.
            var values = action.CustomValues.Concat(EvaluateFormulaValues(action, context, null)).ToList();
            // The maker gets the caller's context, which becomes the new screen's previous
            // context.
            var vm = await new ViewModelMaker(ServiceInteractions, ViewModelStack, context).CreateActivityObjectVm(action.ModelType, values);
            // GetTitle gives null unless the action is a CreateEditViewAction, and Open then keeps
            // the screen's own title.
            Open(vm, GetTitle(action), notify);
        }

        /// <summary>
        /// Opens the editor of an activity.
        /// </summary>
        /// <param name="action">the edit action.</param>
        /// <param name="item">the activity to edit.</param>
        /// <param name="context">the salesflow context.</param>
        /// <param name="notify">told whether the activity was saved.</param>
        protected virtual async Task EditActivityAsync(IVelririxAction action, IActivityItem item, SalesflowContext context, System.Action<bool> notify)
        {
            // The stored copy is read again by id and converted to the local model. The editor
            // gets it as its initial state, beside the item to edit.
            var stored = await ServiceInteractions.RepoFactory.GetActivityItemRepository().GetByIdentifier(item.Id);
            var initial = stored == null ? null : new VelririxModelHandler(ServiceInteractions).ConvertToLocalModel(stored) as IActivityItem;
            // Null when the item is not in the store or does not convert to an IActivityItem.
            // Nothing opens, and notify is never called.
            if (initial == null)
            {
                _logger.Info($"{item.ModelType} {item.Id} is not stored: nothing to edit");
                return;
            }

            // Events get the event editor, with the stored copy cast to Event (null if the stored
            // copy is another type). Every other activity gets the generic editor.
            Open(item is Event @event
                    ? new EventEditVm(@event, initial as Event, ViewModelStack, context, ServiceInteractions)
                    : new ActivityEditVm(item, initial, ViewModelStack, context, ServiceInteractions),
                GetTitle(action), notify);
        }

        /// <summary>
        /// Evaluates the action's formula values ("fieldKey" or "key" to formula) in the salesflow context.
        /// </summary>
        /// <param name="action">the action.</param>
        /// <param name="context">the salesflow context, where the action matched none.</param>
        /// <param name="target">the record the action creates or edits, reached through the formulas' main action object.</param>
        /// <returns>the values by key, those that evaluate to an error or null left out.</returns>
        protected Dictionary<string, object> EvaluateFormulaValues(IVelririxAction action, SalesflowContext context, IVelririxObject target)
        {
            // The result stays empty when the action has no formula values, so callers can always
            // merge it.
            var values = new Dictionary<string, object>();
            if (action.FormulaValues == null || !action.FormulaValues.Any())
            {
                return values;
            }

            // For actions that are not SalesflowAction this is null. The caller's context is then
            // used, and the formula context gets no action.
            var salesflowAction = action as SalesflowAction;
            // Metadata is looked up once per call so that each formula gets its own field's
            // definition. With no model type it is null, and the formulas get no field definition.
            var metadata = action.ModelType == null ? null : ServiceInteractions.MetadataProvider.GetObjectMetadata(action.ModelType);
            foreach (var pair in action.FormulaValues)
            {
                // A fresh context is built for every pair. The action's matching context wins over
                // the one passed in.
                var formulaContext = SalesflowFormulaContext.From(salesflowAction?.MatchingContext ?? context, ServiceInteractions,
                    salesflowAction, metadata?.GetFieldDef(pair.Key));
                // This lets formulas reach the record being created; it is null for activity
                // creation and for the assistant.
                formulaContext.VelririxRepository.ActionObject = target;
                var result = VelririxFormula.From(pair.Value).Evaluate(formulaContext);
                // Errors and nulls are left out, not stored as null. In CreateAsync that means a
                // fixed value under the same key survives a formula that fails.
                if (result.IsValidAndNotNull())
                {
                    values[pair.Key] = result.Value;
                }
                else
                {
                    _logger.Debug($"{pair.Key} of action {action.Id} has no value: {result.Message()}");
                }
            }

            return values;
        }

        /// <summary>
        /// Pushes an older-generation screen and pops it when it closes.
        /// </summary>
        /// <param name="vm">the screen.</param>
        /// <param name="title">the screen title, or null for the screen's own.</param>
        /// <param name="notify">told whether the record was saved.</param>
        protected void Open(ObjectViewVm vm, string title, System.Action<bool> notify)
        {
            // Invoke is synchronous: the background continuation waits until the screen is on the
            // stack.
            Application.Current.Dispatcher.Invoke(() =>
            {
                vm.CreateView(title);
                // The close handler is attached before the push, so a close is always caught. It
                // pops first, then tells notify.
                vm.NotifyClose += saved =>
                {
                    ViewModelStack.Pop(saved);
                    notify?.Invoke(saved);
                };
                ViewModelStack.Push(vm);
            });
        }

        private async Task ExecuteAsync(IVelririxAction action, SalesflowContext context, System.Action<bool> notify)
        {
            // An explicit notify wins. A subclass can supply the fallback through DefaultNotify.
            notify ??= DefaultNotify;
            // Record lookup, repository calls and screen creation all fail into the catch below,
            // so one bad action never stops the next.
            try
            {
                switch (action.Type)
                {
                    case ActionType.View:
                        await ViewAsync(action, context);
                        break;
                    case ActionType.Create:
                        await CreateAsync(action, context, notify);
                        break;
                    case ActionType.Edit:
                        await EditAsync(action, context, notify);
                        break;
                    case ActionType.PunchOut:
                        PunchOut(action);
                        break;
                    case ActionType.Assistant:
                        HandToAssistant(action, context);
                        break;
                    default:
                        _logger.Info($"Action {action.Id} of type {action.Type} names nothing to do");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Type and model type are logged with the exception so that a failing action can
                // be traced.
                _logger.Error($"Action {action.Id} ({action.Type} {action.ModelType}) failed", ex);
            }
        }

        private async Task ViewAsync(IVelririxAction action, SalesflowContext context)
        {
            // A null record, or one of an unlisted type, ends in the default branch below.
            var record = await GetRecordAsync(action, context);
            // One maker is shared by whichever detail screen is created.
            var vmMaker = new ViewModelMaker(ServiceInteractions, ViewModelStack, context);
            switch (record)
            {
                // The concrete record types are tested before IActivityItem. A record of any other
                // CruxObject type is only logged.
                case CxContact contact:
                    ShowDetail(() => new CxContactDetailVm(contact, ServiceInteractions, vmMaker, ViewModelStack, context));
                    break;
                case CxOpportunity opportunity:
                    ShowDetail(() => new CxOpportunityDetailVm(opportunity, ServiceInteractions, vmMaker, ViewModelStack, context));
                    break;
                case CxCustomObject customObject:
                    ShowDetail(() => new CxCustomDetailVm(customObject, ServiceInteractions, vmMaker, ViewModelStack, context));
                    break;
                case IActivityItem item:
                    // Activity screens open with their own title and no notify, so closing them
                    // only pops the stack.
                    Open(item is Event ? new EventDetailVm(item, ViewModelStack, context, ServiceInteractions)
                        : new ActivityDetailVm(item, ViewModelStack, context, ServiceInteractions), null, null);
                    break;
                default:
                    _logger.Info($"Action {action.Id} names no record to view");
                    break;
            }
        }

        /// <summary>
        /// The screen is passed as a factory so that it is constructed on the dispatcher thread.
        /// Init runs before the push.
        /// </summary>
        private void ShowDetail<TAmo, THeader>(Func<CxDetailVm<TAmo, THeader>> create)
            where TAmo : CruxObject
            where THeader : INotifyPropertyChanged
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = create();
                vm.Init();
                ViewModelStack.Push(vm);
            });
        }

        private async Task CreateAsync(IVelririxAction action, SalesflowContext context, System.Action<bool> notify)
        {
            // Supported activity types take their own path and never reach CreateEmptyAsync.
            if (SalesflowUtil.IsSupportedActivity(action.ModelType))
            {
                await CreateActivityAsync(action, context, notify);
                return;
            }

            // CreateEmptyAsync returns null for a type that no repository here can create.
            var amo = await CreateEmptyAsync(action.ModelType);
            if (amo == null)
            {
                _logger.Info($"{action.ModelType} can't be created");
                return;
            }

            // The current user is written as owner twice, as a remote id string and as a
            // reference. This happens before SetValues, so an action value under the same field
            // name is applied after it.
            var currentUser = ServiceInteractions.AmoRuntime.CurrentUser;
            amo.SetValue(SharedConstants.FIELD_OWNERID, currentUser.RemoteId, "string");
            amo.SetValue(SharedConstants.FIELD_OWNERID_VELRIRIX, currentUser.ToAmoReference(), "reference");

            // The fixed values are copied, so the action's own dictionary is not changed by the
            // merges below.
            var values = new Dictionary<string, object>(action.CustomValues);
            // Precedence is fixed value, then record type, then formula. Example: a fixed "Stage"
            // of A with a formula giving B ends as B; if the formula errors, A stays.
            if (action is CreateEditViewAction { RecordTypeId: not null } createAction)
            {
                values["RecordTypeId"] = createAction.RecordTypeId;
            }

            foreach (var pair in EvaluateFormulaValues(action, context, amo))
            {
                values[pair.Key] = pair.Value;
            }

            SetValues(amo, values);
            // Only the fixed value keys go to the form. Keys filled by formulas or the record type
            // are not among them.
            OpenForm(new CxForm(amo, true, ViewModelStack, context, ServiceInteractions, new HashSet<string>(action.CustomValues.Keys)),
                GetTitle(action), notify);
        }

        private async Task<CruxObject> CreateEmptyAsync(string modelType)
        {
            // Contact, Account and Lead share the contact repository, which is told the type.
            // Opportunity has its own repository. Any other type is created only when the
            // configuration supports it as a custom object.
            var amoRuntime = ServiceInteractions.AmoRuntime;
            switch (modelType)
            {
                case "Contact":
                case "Account":
                case "Lead":
                    return await amoRuntime.ContactRepo.CreateEmpty(modelType);
                case "Opportunity":
                    return await amoRuntime.OpportunityRepo.CreateEmpty();
                default:
                    return ServiceInteractions.DbConfigProvider.IsSupportedCustomObjectType(modelType)
                        ? await amoRuntime.CustomObjectRepo.CreateEmpty(modelType)
                        : null;
            }
        }

        private void SetValues(CruxObject amo, Dictionary<string, object> values)
        {
            // The metadata gives each field's data type. It may be null, and the fallback below
            // then applies.
            var metadata = ServiceInteractions.MetadataProvider.GetObjectMetadata(amo.GetAppMetadataType());
            foreach (var pair in values)
            {
                var value = pair.Value;
                switch (value)
                {
                    // Role arrays are assigned straight to an opportunity and skip SetValue. On
                    // any other record, the array goes on to SetValue like a plain value.
                    case CxOpportunityRole[] roles when amo is CxOpportunity opportunity:
                        opportunity.ContactRoles = roles;
                        continue;
                    case ReferenceObject reference:
                        // A picker reference is stored as an AmoReference made from its type and
                        // identifier.
                        value = new AmoReference { Type = reference.GetReferenceObjectType(), Identifier = reference.GetIdentifier() };
                        break;
                }

                // The field definition's type comes first. Without one, references and records
                // count as "reference" and anything else as "string". Example: a ReferenceObject
                // for an unknown field becomes an AmoReference typed "reference".
                var dataType = metadata?.GetFieldDef(pair.Key)?.DataType
                               ?? (value is AmoReference || value is CruxObject ? "reference" : "string");
                amo.SetValue(pair.Key, value, dataType);
            }
        }

        private async Task EditAsync(IVelririxAction action, SalesflowContext context, System.Action<bool> notify)
        {
            var record = await GetRecordAsync(action, context);
            switch (record)
            {
                // Activities are matched before CruxObject. A missing record falls to the default
                // branch and is logged.
                case IActivityItem item:
                    await EditActivityAsync(action, item, context, notify);
                    break;
                // Only a boolean true opens the form directly with the share flag. A string
                // "true", for example, fails the pattern and falls to the loader case.
                case CruxObject amo when action.CustomValues.TryGetValue(VelririxAction.IsShareWithSalesforce, out var share) && share is true:
                    OpenForm(new CxForm(amo, ViewModelStack, context, ServiceInteractions, null, true), GetTitle(action), notify);
                    break;
                case CruxObject amo:
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The loader is pushed before Load runs, so it is on the stack while it
                        // loads. This path uses neither the title nor notify.
                        var loader = new CxEditLoader(ServiceInteractions, new ViewModelMaker(ServiceInteractions, ViewModelStack, context),
                            ViewModelStack, context);
                        ViewModelStack.Push(loader);
                        loader.Load(amo.ToAmoReference());
                    });
                    break;
                default:
                    _logger.Info($"Action {action.Id} names no record to edit");
                    break;
            }
        }

        private void OpenForm(CxForm form, string title, System.Action<bool> notify)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Init receives the title before the push, and a null title is passed through
                // unchanged.
                form.Init(title);
                form.NotifyClose += saved =>
                {
                    ViewModelStack.Pop(saved);
                    notify?.Invoke(saved);
                };
                ViewModelStack.Push(form);
            });
        }

        private void PunchOut(IVelririxAction action)
        {
            // Any stored value is turned into a string. A missing or empty URL is logged, and
            // nothing opens.
            var url = action.CustomValues.TryGetValue(VelririxAction.PunchOutActionUrl, out var value) ? value?.ToString() : null;
            if (string.IsNullOrEmpty(url))
            {
                _logger.Info($"Action {action.Id} has no URL to open");
                return;
            }

            Process.Start(url);
        }

        private void HandToAssistant(IVelririxAction action, SalesflowContext context)
        {
            // The assistant runs on no record, so the formulas get no action object.
            var values = EvaluateFormulaValues(action, context, null);
            // Intent stays null when no intent formula gave a value. Values that evaluated to null
            // were already dropped, so ToString is never called on null.
            var command = new AssistantCommand
            {
                Intent = values.TryGetValue(IntentKey, out var intent) ? intent.ToString() : null,
                Args = new JObject()
            };
            // Each remaining value is turned into JSON by ToJson, keyed by its formula key.
            foreach (var pair in values.Where(p => p.Key != IntentKey))
            {
                command.Args[pair.Key] = ToJson(pair.Value);
            }

            // The navigation request is raised before the hand-over is queued. The hand-over then
            // finds the assistant only if that navigation has already run.
            ServiceInteractions.AppEvents.NotifyEvent(new AppNavigateEventData(AppNavigateEventData.NavigationTarget.Assistant, command));
            HandOver(command);
        }

        /// <summary>
        /// Hands the command to the assistant screen, which the root screen host shows on its dispatcher turn: the command follows it.
        /// </summary>
        private void HandOver(AssistantCommand command)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The command is delivered only when the stack's top is the root host showing the
                // assistant. Otherwise it is logged and dropped, with no retry.
                if (ViewModelStack.Top is BedRockVm { Current: AssistantVm assistant })
                {
                    assistant.HandleRequest(command);
                }
                else
                {
                    _logger.Info($"The assistant is not shown: intent {command.Intent} dropped");
                }
            });
        }

        /// <summary>
        /// A value with no identifier becomes a JSON null argument rather than being left out.
        /// </summary>
        private static JToken ToJson(object value) =>
            FilterValidator.ToIdentifier(value) is { } identifier ? JToken.FromObject(identifier) : JValue.CreateNull();

        /// <summary>
        /// Only CreateEditViewAction carries a title; null lets the screen choose.
        /// </summary>
        private static string GetTitle(IVelririxAction action) => (action as CreateEditViewAction)?.Title;

        private async Task<IVelririxObject> GetRecordAsync(IVelririxAction action, SalesflowContext context)
        {
            switch (action)
            {
                // A VelririxAction carries its object directly. A CreateEditViewAction needs an
                // object formula, and any other action finds no record.
                case VelririxAction velririxAction:
                    return await ToRecordAsync(velririxAction.VelririxObject);
                case CreateEditViewAction { ObjectFormula: not null } salesflowAction:
                    // The matching context wins over the caller's, as in EvaluateFormulaValues.
                    var formulaContext = SalesflowFormulaContext.From(salesflowAction.MatchingContext ?? context, ServiceInteractions, salesflowAction);
                    var result = VelririxFormula.From(salesflowAction.ObjectFormula).Evaluate(formulaContext);
                    // An invalid or null result gives null, and the view and edit handlers then
                    // log that the action names no record.
                    return result.IsValidAndNotNull() ? await ToRecordAsync(result.Value) : null;
                default:
                    return null;
            }
        }

        private async Task<IVelririxObject> ToRecordAsync(object value)
        {
            switch (value)
            {
                // Records already loaded are returned as they are. These cases must stay above the
                // general IVelririxObject case, which would fetch the record again by id.
                case CruxObject amo:
                    return amo;
                case IActivityItem item:
                    return item;
                case VelririxActivityItem activity:
                    // The conversion can give null when the activity does not map to a local
                    // IActivityItem.
                    return new VelririxModelHandler(ServiceInteractions).ConvertToLocalModel(activity) as IActivityItem;
                case IVelririxObject record:
                    // Any other object is fetched again by its model type and id.
                    return await ResolveAsync(record.ModelType, record.Id);
                case ReferenceObject reference:
                    return await ResolveAsync(reference.GetReferenceObjectType(), reference.GetIdentifier());
                case AmoReference reference:
                    return await ResolveAsync(reference.Type, reference.Identifier);
                default:
                    return null;
            }
        }

        private async Task<IVelririxObject> ResolveAsync(string modelType, string id)
        {
            // Non-activity types are resolved through ResolveUnCached from type and id.
            if (!SalesflowUtil.IsSupportedActivity(modelType))
            {
                return await ServiceInteractions.AmoRuntime.ResolveUnCached(new AmoReference { Type = modelType, Identifier = id });
            }

            var activity = await ServiceInteractions.RepoFactory.GetActivityItemRepository().GetByIdentifier(id);
            // The stored item goes back through ToRecordAsync, which converts it when it is a
            // VelririxActivityItem; a missing item gives null.
            return await ToRecordAsync(activity);
        }
    }
}
