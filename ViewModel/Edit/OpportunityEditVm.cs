/*
 * Edits an opportunity through two OpportunityModel wrappers of the same OpportunityLite, one as
 * the current state and one as the initial state. Once the view is set up, an
 * OpportunityChangeHandler receives each field change. Dirtiness comes from the opportunity's own
 * Modified flag, whose tracking is cleared right after setup. Saving validates, updates the
 * repository, flags the opportunity for sync and closes the editor.
 */
using System.ComponentModel;
using Shared;
using Shared.Models.Model;
using Shared.Salesflow;
using ViewModel.Models.MetaData;
using ViewModel.Models.Opportunities;

namespace ViewModel.Edit
{
    public class OpportunityEditVm : EditVm
    {
        private readonly OpportunityLite _baseOpportunity;
        private readonly IServiceInteractions _serviceInteractions;
        private OpportunityChangeHandler _opportunityChangeHandler;

        public OpportunityEditVm(OpportunityLite baseOpportunity, IServiceInteractions serviceInteractions, IViewModelStack viewModelStack, SalesflowContext previousContext) 
            : base(
                new OpportunityModel(baseOpportunity, serviceInteractions), 
                new OpportunityModel(baseOpportunity, serviceInteractions), 
                viewModelStack, previousContext, serviceInteractions)
        {
            _baseOpportunity = baseOpportunity;
            _serviceInteractions = serviceInteractions;
        }

        protected override void CreateFields()
        {
            base.CreateFields();
            // The Salesforce field is removed, so it never appears in this editor.
            AllField.Remove(salesforceField);
        }

        protected override void SetViewFields()
        {
            base.SetViewFields();

            _opportunityChangeHandler = new OpportunityChangeHandler(_baseOpportunity, AllField);

            // The handler is built and tracking cleared only after the base setup, so values
            // filled in during setup do not count as user edits.
            _baseOpportunity.ClearModificationTracking();
        }

        protected override async void SaveClicked(object param)
        {
            if (!await ValidateRules(true))
                return;
            
            await _serviceInteractions.RepoProvider.Opportunities.Update(_baseOpportunity);

            _baseOpportunity.NeedsSync = 1;

            NotifyClose?.Invoke(true);
        }

        protected override void FieldsPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            base.FieldsPropertyChangedHandler(sender, e);

            // Changes that arrive before the view is created are skipped; until then the change
            // handler may not exist.
            if (!IsViewCreated) 
                return;

            _opportunityChangeHandler.ProcessChange(sender as Field);
        }

        protected override bool IsDirty()
        {
            return _baseOpportunity.Modified;
        }
    }
}
