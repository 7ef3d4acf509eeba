/*
 * Base view model for screens that act within a salesflow context. Subclasses supply
 * CurrentSalesflowContext, and the class derives the pin menu items and the navigation pane
 * entries from the create actions that the salesflow manager returns for that context. When a
 * completed data-available sync event arrives, it raises a change for PinMenuActions so bindings
 * re-read that getter, which recomputes the actions and updates ShowPinMenu as a side effect.
 * Actions are validity-checked and then run through a fresh ActionExecutor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Windows;
using Shared;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using ViewModel.Salesflow;
using ViewModel.Salesflow.Action;

namespace ViewModel
{
	public abstract class SalesflowAwareVm : ServiceAwareVm, ISalesflowProvider
	{
		protected readonly IViewModelStack ViewModelStack;

		private bool _showPinMenu;
		
		protected SalesflowManager SalesflowManager => ServiceInterface.SalesflowManager;

		/// <summary>
		/// Builds a new executor on every access, so no executor state carries over between
		/// ExecuteAction calls.
		/// </summary>
		private ActionExecutor ActionExecutor => new ActionExecutor(ServiceInterface, ViewModelStack);

		protected SalesflowAwareVm(IServiceInteractions serviceInterface, IViewModelStack viewModelStack, SalesflowContext previousSalesflowContext)
			: base(serviceInterface)
		{
			ViewModelStack = viewModelStack;
			PreviousSalesflowContext = previousSalesflowContext;

			ServiceInterface.AppEvents.Subscribe(Observer.Create<AppEventData>(e =>
			{
				// Only a completed DataAvailable sync event triggers the refresh; every other app
				// event is ignored.
				if (e is AppSyncEventData syncEvent && syncEvent.Event == AppEvent.DataAvailable &&
				    syncEvent.Update == AppSyncEventData.UpdateType.Completed)
				{
					// The notification is queued on the application dispatcher with InvokeAsync,
					// so the event handler does not wait for the UI thread.
					Application.Current.Dispatcher.InvokeAsync(() =>
					{
						OnPropertyChanged(nameof(PinMenuActions));
					});
				}
			}));
		}

		/// <summary>
		/// Actions shown in the pin menu
		/// </summary>
		public CxActionMenuItem[] PinMenuActions
		{
			get
			{
				var actions = GetPinMenuActions();
				// Each read recomputes the actions and sets ShowPinMenu to true only for a
				// non-null, non-empty array, which raises its own change notification.
				ShowPinMenu = actions != null && actions.Any();
				return actions;
			}
		}

		public NavigationPaneVm NavigationPaneVm => GetNavigationPaneVm();

		public bool ShowPinMenu
		{
			get => _showPinMenu;
			set
			{
				_showPinMenu = value;
				OnPropertyChanged(nameof(ShowPinMenu));
			}
		}

		public SalesflowContext PreviousSalesflowContext { get; }

		/// <summary>
		/// Throws unless a subclass overrides it; the navigation pane, GetSalesflowActions and
		/// ExecuteAction without a context all read it.
		/// </summary>
		public virtual SalesflowContext CurrentSalesflowContext => throw new NotImplementedException("Must override CurrentSalesflowContext property");

		public void ExecuteAction(IVelririxAction action, SalesflowContext context = null, Action<bool> notify = null)
		{
			// A null action returns silently; VelririxAction instances must also pass IsValid,
			// while other IVelririxAction implementations skip that check.
			if (action == null || action is VelririxAction velririxAction && !velririxAction.IsValid(ServiceInterface))
				return;
			ActionExecutor.Execute(action, context ?? CurrentSalesflowContext, notify);
		}

		private NavigationPaneVm GetNavigationPaneVm()
		{
			var navVm = new NavigationPaneVm();
			var context = CurrentSalesflowContext;
			var mode = context.SalesflowMode;
			// Only Landing and Activity modes get entries; any other mode returns an empty pane.
			switch (mode)
			{
				case Mode.Landing:
				case Mode.Activity:
				{
					var modelTypes = context.ModelObjects;
					var actions = GetSalesflowActions(SalesflowType.Create);
					var filteredActions = actions.Where(a => a.Type == "create" && context.ModelObjects.Contains(a.ModelType)).ToList();
					if (!filteredActions.Any()) // Generate virtual actions for all model objects
					{
						// When no real action matches, virtual create actions are generated for
						// the context's model types.
						filteredActions = SalesflowUtil.GenerateCreateActionsForModelTypes(modelTypes, ServiceInterface);
					}

					if (!filteredActions.Any()) // We didn't find anything
						return navVm;

					// Sort it
					var sortedActions = modelTypes
						.SelectMany(modelType => filteredActions.Where(a => a.ModelType == modelType))
						.ToList();
					// Items follow the order of ModelObjects because sortedActions walks
					// modelTypes, e.g. types [Contact, Lead] with actions [Lead, Contact] put
					// Contact first.
					navVm.AddRange(SalesflowUtil.GetNavigationActionItems(sortedActions, this));
					var first = sortedActions.FirstOrDefault();
					// The first item becomes the default only when it belongs to the first model
					// type; with types [Account, Contact] and only a Contact action, no default is
					// set.
					navVm.Default = first?.ModelType == modelTypes.First() ? navVm.Items.FirstOrDefault() : null;
					return navVm;
				}
			}

			return navVm;
		}

		protected virtual IEnumerable<IVelririxAction> GetSalesflowActions(SalesflowType type)
		{
			return SalesflowManager.GetActions(type, CurrentSalesflowContext);
		}

		private CxActionMenuItem[] GetPinMenuActions()
		{
			// Uses the same Create actions as the navigation pane, but without the type and model
			// filtering.
			return SalesflowUtil.GetCustomActionMenusItems(GetSalesflowActions(SalesflowType.Create).ToList(), this);
		}
	}
}
