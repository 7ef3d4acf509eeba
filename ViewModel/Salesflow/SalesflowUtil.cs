/*
 * Turns salesflow actions into WPF navigation and menu items, picks their icons and labels from
 * application resources, and fills in the salesflow prompt. Both item builders bind a RelayCommand
 * that ignores its parameter and calls the provider's ExecuteAction with the action and two nulls.
 * GenerateCreateActionsForModelTypes builds create actions for creatable model types and labels
 * them through GetLabelForModelObject. SetSalesflowPrompt copies the context, the actions and a
 * mode-dependent title onto a prompt view model. Every resource lookup goes through
 * Application.Current, so these helpers need a running WPF application.
 */
using Shared;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ViewModel.Salesflow
{
    public static class SalesflowUtil
    {
        /// <summary>
        /// Icon names an action may carry. GetIconForAction maps each of them to a resource key,
        /// but only when no ActionIcon_ resource with that exact name exists.
        /// </summary>
        public const string PROVIDER_INSIGHT = "provider-insights";
        public const string LINKEDIN_SOURCE_ICON = "linkedinSourceIcon";
        public const string ACCOUNT_MONEY_ICON = "accountMoneyIcon";
        public const string MAP_GENERIC_ICON = "mapGenericIcon";
        public const string CHECKMARK = "checkMark";
        public const string X_ICON_BLACK = "xIconBlack";
        
        public static IEnumerable<NavigationItemVm> GetNavigationActionItems(IEnumerable<IVelririxAction> actions,
            ISalesflowProvider salesflowProvider)
        {
            // Select is deferred, so the items and their icons are built again each time the
            // result is enumerated, not when this method is called.
            return actions.Select(action => ToNavigationActionItem(action, salesflowProvider));
        }
        
        public static CxActionMenuItem[] GetCustomActionMenusItems(IEnumerable<IVelririxAction> actions,
            ISalesflowProvider salesflowProvider)
        {
            var contextModelTypes = salesflowProvider.CurrentSalesflowContext.ModelObjects;
            // Drops a create action whose model type is already among the context's model objects,
            // for example create Contact while a Contact is in context; actions of any other type
            // always pass.
            return actions.Where(action => action.Type != "create" || !contextModelTypes.Contains(action.ModelType))
                .Select(action => ToCxCustomActionMenu(action, salesflowProvider)).ToArray();
        }

        private static NavigationItemVm ToNavigationActionItem(IVelririxAction action, ISalesflowProvider salesflowProvider)
        {
            return new NavigationItemVm
            {
                Id = action.Id,
                Icon = GetIconForAction(action, salesflowProvider),
                Name = action.Label,
                CmdAction = new RelayCommand(e => { salesflowProvider.ExecuteAction(action, null, null); })
            };
        }
        
        private static CxActionMenuItem ToCxCustomActionMenu(IVelririxAction action, ISalesflowProvider salesflowProvider)
        {
            return new CxActionMenuItem
            {
                Label = action.Label, 
                Icon = GetIconForAction(action, salesflowProvider),
                CmdSelect = new RelayCommand(e => { salesflowProvider.ExecuteAction(action, null, null); })
            };
        }

        /// <summary>
        /// Keeps the types that IsCreatable accepts, given true and both providers, in their input
        /// order, and builds one create action per type.
        /// </summary>
        public static List<IVelririxAction> GenerateCreateActionsForModelTypes(IEnumerable<string> modelTypes,
            IServiceInteractions serviceInteractions)
        {
            return modelTypes
                .Where(type => CreateEditViewAction
                    .IsCreatable(type, true, serviceInteractions.CustomizationsProvider, serviceInteractions.DbConfigProvider))
                .Select(type => new VelririxAction.Builder().SetActionType("create").SetModelType(type)
                    .SetLabel(GetLabelForModelObject(type, serviceInteractions)).Build()).ToList();
        }

        /// <summary>
        /// Icons are resolved in this order: the bot icon for assistant actions, then an exact
        /// ActionIcon_{IconName} resource, then the icon-name constants, then the model type, and
        /// finally null. Only a SalesflowAction has an IconName, so any other action goes straight
        /// from the assistant check to the model-type lookup.
        /// </summary>
        private static object GetIconForAction(IVelririxAction action, ISalesflowProvider salesflowProvider)
        {
            if (action.Type == "assistant")
            {
                return Application.Current.Resources["IconBot"];
            }

            var iconName = (action as SalesflowAction)?.IconName;
            
            // default to icon name if provided
            if (iconName != null && Application.Current.Resources.Contains($"ActionIcon_{iconName}"))
            {
                return Application.Current.Resources[$"ActionIcon_{iconName}"];
            }

            if (iconName != null)
            {
                switch (iconName)
                {
                    case PROVIDER_INSIGHT:
                        return Application.Current.Resources["ActionIcon_ProviderInsight"];
                    case MAP_GENERIC_ICON:
                        return Application.Current.Resources["ActionIcon_Map"];
                    case ACCOUNT_MONEY_ICON:
                        return Application.Current.Resources["ActionIcon_SpecialPriceRequest"];
                    case LINKEDIN_SOURCE_ICON:
                        return Application.Current.Resources["ActionIcon_LinkedIn"];
                    case CHECKMARK:
                        return Application.Current.Resources["ActionIcon_Check"];
                    case X_ICON_BLACK:
                        return Application.Current.Resources["ActionIcon_Close"];
                }
            }
            
            // Event and EventLog share one icon. A null or unmatched model type, or an unknown
            // icon name, ends in a null icon.
            switch (action.ModelType)
            {
                case "Task":
                    return Application.Current.Resources["ActionIcon_Task"];
                case "Log":
                    return Application.Current.Resources["ActionIcon_Log"];
                case "Event":
                case "EventLog":
                    return Application.Current.Resources["ActionIcon_Event"];
                case "Note":
                    return Application.Current.Resources["ActionIcon_Note"];
                case "Contact":
                    return Application.Current.Resources["ActionIcon_Contact"];
                case "Lead":
                    return Application.Current.Resources["ActionIcon_Lead"];
                case "Opportunity":
                    return Application.Current.Resources["ActionIcon_Dollar"];
                case "Account":
                    return Application.Current.Resources["ActionIcon_Account"];    
            }
            
            // default icon
            return null;
        }

        /// <summary>
        /// The Log label is a format string filled with the company name. Unknown types use the
        /// Str_NewObject format with the custom object's configured label, or with the raw type
        /// name when there is no config or no label.
        /// </summary>
        private static string GetLabelForModelObject(string type, IServiceInteractions serviceInteractions)
        {
            
            switch (type)
            {
                case "Log":
                    var companyName = serviceInteractions.CustomizationsProvider.GetCompanyName();
                    return string.Format(GetLocalizedLabel("Act_LogToSalesforce"), companyName);
                case "Task":
                    return GetLocalizedLabel("Act_AddTask");
                case "Note":
                    return GetLocalizedLabel("Act_AddNote");
                case "Event":
                    return GetLocalizedLabel("Act_AddEvent");
                case "Contact":
                    return GetLocalizedLabel("StrAddContact");
                case "Lead":
                    return GetLocalizedLabel("StrAddLead");
                case "Account":
                    return GetLocalizedLabel("StrAddAccount");
                case "Opportunity":
                    return GetLocalizedLabel("StrAddOpportunity");
                default:
                    return string.Format(GetLocalizedLabel("Str_NewObject"),
                        serviceInteractions.DbConfigProvider.GetCustomObjectConfig(type)?.Label ?? type);
            }
        }
        
        private static string GetLocalizedLabel(string key)
        {
            return Application.Current.Resources[key]?.ToString();
        }

        /// <summary>
        /// The title is the object's configured label, or the raw type name, followed by a verb
        /// chosen by mode. For example, Task in New mode gives "Task Added" because Task is an
        /// activity, while Account in New mode gives "Account Created".
        /// </summary>
        public static string GetSalesflowPromptTitle(string modelType, Mode mode, IServiceInteractions serviceInteractions)
        {
            var modelLabel = serviceInteractions.DbConfigProvider.GetCustomObjectConfig(modelType)?.Label ?? modelType;
            switch (mode)
            {
                case Mode.View:
                    return $"{modelLabel} Viewed";
                case Mode.New:
                    if (IsSupportedActivity(modelType))
                    {
                        return $"{modelLabel} Added";
                    }
                    return $"{modelLabel} Created";
                case Mode.Edit:
                    return $"{modelLabel} Edited";
                default:
                    throw new InvalidEnumArgumentException($"Invalid mode : {mode}");
            }
        }

        public static void SetSalesflowPrompt(SalesflowContext actionContext,
            IEnumerable<SalesflowAction> actions, string modelType, Mode mode, IServiceInteractions serviceInteractions,
            SalesflowPromptVm salesflowPrompt)
        {
           // The actions are materialized once, so the emptiness check and SetActions see the same
           // list. With no actions the method returns early and leaves the prompt untouched,
           // including ShowOptions.
           var salesflowActions = actions.ToList();
            if (!salesflowActions.Any())
            {
                return;
            }
            
            salesflowPrompt.ActionContext = actionContext;
            salesflowPrompt.SetActions(salesflowActions);
            salesflowPrompt.Title = SalesflowUtil.GetSalesflowPromptTitle(modelType, mode, serviceInteractions);
            salesflowPrompt.ShowOptions = true;
        }

        /// <summary>
        /// These are the five activity model types; this check picks the "Added" wording in
        /// GetSalesflowPromptTitle.
        /// </summary>
        public static bool IsSupportedActivity(string actionModelType)
        {
            return actionModelType == "Task" || actionModelType == "Log" || actionModelType == "EventLog" 
                || actionModelType == "Event" || actionModelType == "Note";
        }
    }
}
