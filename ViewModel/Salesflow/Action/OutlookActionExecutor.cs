using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using FormulaEngine.Engine;
using Shared;
using Shared.Metadata;
using Shared.Models;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using Shared.Salesflow.Formula;
using ViewModel.Create;
using ViewModel.Models.ActivityItems;

namespace ViewModel.Salesflow.Action
{
    /// <summary>
    /// Executes the actions of an Outlook event: creates the event from what Outlook holds, edits it for its sync to the
    /// CRM, in the screens the caller makes.
    /// </summary>
    public class OutlookActionExecutor : ActionExecutor
    {
        private readonly System.Action<bool> _notify;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlookActionExecutor"/> class.
        /// </summary>
        /// <param name="serviceInteractions">service interactions.</param>
        /// <param name="viewModelStack">the stack the screens are pushed on.</param>
        /// <param name="notify">told whether the event was saved when its editor closes, where an execution is given no notification.</param>
        public OutlookActionExecutor(IServiceInteractions serviceInteractions, IViewModelStack viewModelStack, System.Action<bool> notify)
            : base(serviceInteractions, viewModelStack)
        {
            _notify = notify;
        }

        /// <summary>
        /// Gets or sets the event to create instead of an empty one.
        /// </summary>
        public IVelririxObject CreateObject { get; set; }

        /// <summary>
        /// Gets or sets the maker of the create or edit screen, from the record and the salesflow context; null for the usual editors.
        /// </summary>
        public Func<IVelririxObject, SalesflowContext, ObjectViewVm> VmCreator { get; set; }

        /// <summary>
        /// Gets or sets the fields Outlook filled: the action's formula values leave them as they are.
        /// </summary>
        public HashSet<string> IgnoreFields { get; set; } = new HashSet<string>();

        /// <summary>
        /// Gets or sets a value indicating whether an edit fills the event's empty fields with their default values and
        /// default value formulas, as a create does.
        /// </summary>
        public bool ApplyDvDvfInEdit { get; set; }

        /// <inheritdoc />
        protected override System.Action<bool> DefaultNotify => _notify;

        /// <inheritdoc />
        protected override async Task CreateActivityAsync(IVelririxAction action, SalesflowContext context, System.Action<bool> notify)
        {
            // Without a preset event, the base executor creates an empty one.
            if (CreateObject == null)
            {
                await base.CreateActivityAsync(action, context, notify);
                return;
            }

            // Formula values go in before the defaults, so fields they fill count as filled and
            // get no default. Fields Outlook filled (IgnoreFields) keep Outlook's value.
            foreach (var pair in EvaluateFormulaValues(action, context, CreateObject).Where(p => !IgnoreFields.Contains(p.Key)))
            {
                CreateObject.SetValue(pair.Key, pair.Value);
            }

            // Runs after the formula values, so only fields still null get a default.
            ApplyFieldDefaults(CreateObject, context);
            // A VmCreator that is missing or returns null falls back to the standard event create
            // screen.
            Open(VmCreator?.Invoke(CreateObject, context)
                 ?? new EventCreateVm(CreateObject as Event, ViewModelStack, context, ServiceInteractions), null, notify);
        }

        /// <inheritdoc />
        protected override async Task EditActivityAsync(IVelririxAction action, IActivityItem item, SalesflowContext context, System.Action<bool> notify)
        {
            // Defaults are applied before either editor opens, so the screen shows them.
            if (ApplyDvDvfInEdit)
            {
                ApplyFieldDefaults(item, context);
            }

            if (VmCreator == null)
            {
                await base.EditActivityAsync(action, item, context, notify);
                return;
            }

            Open(VmCreator(item, context), null, notify);
        }

        /// <summary>
        /// Fills the empty fields that Outlook did not fill with their default value formula, or else their default value.
        /// </summary>
        /// <param name="record">the event.</param>
        /// <param name="context">the salesflow context the event's own context follows.</param>
        private void ApplyFieldDefaults(IVelririxObject record, SalesflowContext context)
        {
            // If the metadata or its fields are null, the loop below runs on an empty sequence and
            // nothing is set.
            var fields = ServiceInteractions.MetadataProvider.GetObjectMetadata(record.ModelType)?.Fields?.Values;
            var recordContext = new SalesflowContext(context, Mode.Edit, new ModelObject(record));
            // Calculated fields, fields Outlook filled and fields that already hold a value are
            // skipped.
            foreach (var field in fields?.Where(f => !f.Calculated && !IgnoreFields.Contains(f.Name) && record.GetValue(f.Name) == null)
                                  ?? Enumerable.Empty<FieldInfo>())
            {
                var value = field.DefaultValue;
                // A default value formula takes precedence over the default value. If the formula
                // result is invalid or null, the field stays empty even when a default value
                // exists.
                if (field.DefaultValueFormula != null)
                {
                    var result = VelririxFormula.From(field.DefaultValueFormula)
                        .Evaluate(SalesflowFormulaContext.From(recordContext, ServiceInteractions, null, field));
                    value = result.IsValidAndNotNull() ? result.Value : null;
                }

                // A null value leaves the field unset, so it is never cleared.
                if (value != null)
                {
                    record.SetValue(field.Name, value);
                }
            }
        }
    }
}
