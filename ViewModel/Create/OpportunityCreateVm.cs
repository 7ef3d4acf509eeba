/*
 * Runs the create form for opportunities, working on an OpportunityLite wrapped in
 * OpportunityModel for the base field logic. If the opportunity arrives with roles, the first role
 * gets an embedded OpportunityRoleCreateVm whose view is built at once. That sub-form is validated
 * with the form and written back into Roles on save. After the view fields exist, an
 * OpportunityChangeHandler reacts to field edits. Saving goes through the opportunities
 * repository, and the returned opportunity becomes the field value provider.
 */
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Shared;
using Shared.Models.Model;
using Shared.Salesflow;
using ViewModel.Models.MetaData;
using ViewModel.Models.Opportunities;

namespace ViewModel.Create {
    public class OpportunityCreateVm : CreateObjectVm {
        
        private readonly OpportunityLite _baseOpportunity;
        private readonly IServiceInteractions _serviceInteractions;
        private OpportunityChangeHandler _opportunityChangeHandler;
        private OpportunityRoleCreateVm _roleVm;

        /// <summary>
        /// Null until InsertToDbAsync has stored the opportunity.
        /// </summary>
        public OpportunityLite CreatedOpportunity { get; private set; }
        public OpportunityRoleCreateVm RoleVm {
            get => _roleVm;
            set {
                _roleVm = value;
                OnPropertyChanged(nameof(RoleVm));
            }
        }

        public override SalesflowContext CurrentSalesflowContext => new(PreviousSalesflowContext, Shared.Salesflow.Context.Mode.Create, new Shared.Salesflow.Context.ModelObject(_baseOpportunity));

        public OpportunityCreateVm(OpportunityLite baseOpportunity,
            IViewModelStack viewModelStack, SalesflowContext previousContext,
            IServiceInteractions serviceInteractions)
            : base(new OpportunityModel(baseOpportunity, serviceInteractions), viewModelStack, previousContext,
                serviceInteractions) {
            _baseOpportunity = baseOpportunity;
            _serviceInteractions = serviceInteractions;

            // A null or empty Roles means no role sub-form. Otherwise the contact's display name
            // is read from AppData["References"] under the key "Contact::" plus the first role's
            // ContactId.
            if (_baseOpportunity.Roles?.Any() ?? false) {
                var value = _baseOpportunity.AppData["References"]["Contact::" + _baseOpportunity.Roles[0].ContactId];
                RoleVm = new OpportunityRoleCreateVm(
                    DivisionContext, 
                    _baseOpportunity.Roles[0], 
                    value["displayName"]?.ToString(),
                    null,
                    true,
                    viewModelStack,
                    CurrentSalesflowContext, 
                    serviceInteractions);
                // The sub-form is constructed with isNew true, so its CanDelete is false.
                RoleVm.CreateView(null);
            }
        }

        protected override void CreateFields() {
            base.CreateFields();
            AllField.Remove(salesforceField);
        }

        protected override void SetViewFields() {
            base.SetViewFields();
            // The change handler needs AllField, so it is created after base.SetViewFields.
            // Clearing modification tracking then discards changes made while fields were
            // populated, so IsDirty reflects only later edits.
            _opportunityChangeHandler = new(_baseOpportunity, AllField);
            _baseOpportunity.ClearModificationTracking();
        }

        protected override void SetFieldsValue() {
            SetLayoutFieldsDefaultValue();
            base.SetFieldsValue();
        }

        /// <summary>
        /// Changes raised before the view is created are ignored, so the change handler sees only
        /// edits made after setup.
        /// </summary>
        protected override async void FieldsPropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
            base.FieldsPropertyChangedHandler(sender, e);
            if (!IsViewCreated) {
                return;
            }

            _opportunityChangeHandler.ProcessChange(sender as Field);
        }

        protected override async Task InsertToDbAsync() {
            if (RoleVm != null) {
                // Roles is replaced by a one-element array holding the sub-form's role, whatever
                // the original array held.
                _baseOpportunity.Roles = new OpportunityRoleLite[] { RoleVm.Base };
            }
            CreatedOpportunity = await _serviceInteractions.RepoProvider.Opportunities.Create(_baseOpportunity);
            // Later reads of field values go to the opportunity returned by the repository.
            fieldValueProvider = new OpportunityModel(CreatedOpportunity, ServiceInterface);
        }

        protected override bool IsDirty() {
            return _baseOpportunity.Modified;
        }

        protected override bool ValidateFields() {
            // The role sub-form is validated first; if it fails, base.ValidateFields is skipped.
            // Without a sub-form, only the base check decides.
            return (RoleVm?.Validate() ?? true) && base.ValidateFields();
        }
    }
}
