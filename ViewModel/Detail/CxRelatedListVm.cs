/*
 * Backs a screen listing objects related to a record, together with the salesflow prompt that
 * offers actions on them. It works in the salesflow context of the screen it was opened from. It
 * asks SalesflowManager only for actions that match the related object types given at
 * construction. Prompt fills the SalesflowPrompt created in the constructor through SalesflowUtil,
 * Dismiss hides its options, and an option picked in it is routed back into ExecuteAction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Shared;
using Shared.Models.Abstract;
using Shared.Salesflow;
using Shared.Salesflow.Action;
using Shared.Salesflow.Context;
using ViewModel.Lists.ListItems;
using ViewModel.Salesflow;

namespace ViewModel.Detail
{
    public class CxRelatedListVm : SalesflowAwareVm, ISalesflowPromptHolder
    {
        /// <summary>
        /// Reuses the previous screen's context instead of a context of its own, so both action
        /// lookup and prompting refer to that earlier record.
        /// </summary>
        public override SalesflowContext CurrentSalesflowContext => PreviousSalesflowContext;

        public CxRelatedListVm(IServiceInteractions serviceInteractions, IViewModelStack vmStack,
            SalesflowContext previousContext, string title, string addLabel, string[] relatedObjectTypes)
            : base(serviceInteractions, vmStack, previousContext)
        {
            Title = title;
            AddLabel = addLabel;
            RelatedObjectTypes = relatedObjectTypes;

            // The prompt is created once here, and the action picked in it is executed through
            // ExecuteAction with the prompt's context and null as the third argument.
            SalesflowPrompt = new SalesflowPromptVm((action, context) => ExecuteAction(action, context, null));
        }

        private CxListItemVm[] _items;
        private string _title;
        private string _addLabel;
        private ICommand _cmdAdd;

        /// <summary>
        /// Object types that narrow the actions returned by GetSalesflowActions; they are stored as
        /// given.
        /// </summary>
        private string[] RelatedObjectTypes;

        public string Title
        {
            get => _title;
            set
            {
                if (value == _title) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string AddLabel
        {
            get => _addLabel;
            set
            {
                if (value == _addLabel) return;
                _addLabel = value;
                OnPropertyChanged(nameof(AddLabel));
            }
        }

        public CxListItemVm[] Items
        {
            get => _items;
            set
            {
                // Arrays compare by reference here, so assigning a new array raises the change
                // notification, while changing elements of the current array does not.
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public ICommand CmdAdd
        {
            get => _cmdAdd;
            set
            {
                if (Equals(value, _cmdAdd)) return;
                _cmdAdd = value;
                OnPropertyChanged(nameof(CmdAdd));
            }
        }

        private SalesflowPromptVm _salesflowPrompt;

        public SalesflowPromptVm SalesflowPrompt
        {
            get => _salesflowPrompt;
            set
            {
                if (Equals(value, _salesflowPrompt)) return;
                _salesflowPrompt = value;
                OnPropertyChanged(nameof(SalesflowPrompt));
            }
        }

        public void Prompt(SalesflowContext actionContext, IEnumerable<SalesflowAction> actions, string modelType, Mode mode)
        {
            SalesflowUtil.SetSalesflowPrompt(actionContext, actions, modelType, mode, ServiceInterface, SalesflowPrompt);
        }

        public void Dismiss()
        {
            SalesflowPrompt.ShowOptions = false;
        }

        protected override IEnumerable<IVelririxAction> GetSalesflowActions(SalesflowType type)
        {
            return SalesflowManager.GetActions(type, CurrentSalesflowContext, RelatedObjectTypes);
        }
    }
}
