/*
 * Chooses which configured actions apply to a given context. The constructor takes its providers
 * and action store from the service object and registers five functions with
 * VelririxFunctionStore. The public GetActions selects the pin-menu or sales-flow list and filters
 * it by related object types and by each action's own evaluation. It reports every evaluation
 * through app events.
 */
using System;
using System.Collections.Generic;
using FormulaEngine.Engine;
using FormulaEngine.Engine.Function;
using Shared.Salesflow.Action;
using System.Linq;
using Shared.Salesflow.Formula;
using Shared.Salesflow.Formula.Function;

namespace Shared.Salesflow
{
    public class SalesflowManager
    {
        private readonly IServiceInteractions _serviceInteractions;

        public SalesflowManager(IServiceInteractions serviceInteractions)
        {
            _serviceInteractions = serviceInteractions;
            SourcesProvider = serviceInteractions.SourcesProvider;
            CustomActionStore = serviceInteractions.CustomActionsStore;
            CustomizationsProvider = serviceInteractions.CustomizationsProvider;
            DbConfigProvider = serviceInteractions.DbConfigProvider;
            Init();
        }

        private ICustomizationsProvider CustomizationsProvider { get; }

        private IDbConfigProvider DbConfigProvider { get; }

        private ISourcesProvider SourcesProvider { get; }

        private CustomActionsStore CustomActionStore { get; }
        
        private void Init()
        {
            VelririxFunctionStore.Add(new VelririxFunction[]
            {
                new VelririxDateTime(),
                new VelririxDisplayName(),
                new VelririxSalesflowValueForModelTypes(),
                new VelririxSalesflowValueForReferenceField(),
                new VelririxChooseFromMergedContact()
            });
        }

        /// <summary>
        /// Returns the store's live lists, which Update rebuilds in place.
        /// </summary>
        private List<SalesflowAction> GetActions(SalesflowType salesflowType)
        {
            switch (salesflowType)
            {
                case SalesflowType.PinMenu:
                    return CustomActionStore.PinMenuActions;
                case SalesflowType.Salesflow:
                    return CustomActionStore.SalesFlowActions;
                default:
                    return new List<SalesflowAction>(0);
            }
        }

        /// <summary>
        /// The cleared event fires at call time, but the filter is lazy. Actions are evaluated, and
        /// their events raised, only as the result is enumerated, and again on each enumeration.
        /// Actions outside relatedObjectTypes skip Evaluate yet still report false, and a null
        /// array disables that filter.
        /// </summary>
        public IEnumerable<SalesflowAction> GetActions(SalesflowType salesflowType, SalesflowContext salesflowContext, string[] relatedObjectTypes = null)
        {
            _serviceInteractions.AppEvents.NotifyEvent(new SalesflowEvaluationClearedEvent());
            return GetActions(salesflowType).Where(a =>
            {
                var isValid = 
                    (relatedObjectTypes == null || relatedObjectTypes.Contains(a.ModelType))
                    && a.Evaluate(salesflowContext, _serviceInteractions);
                _serviceInteractions.AppEvents.NotifyEvent(new SalesflowEvaluatedEvent(a.Id, isValid));
                return isValid;
            });
        }
    }
}
