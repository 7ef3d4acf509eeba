/*
 * Drives the edit screen for an account, contact or lead record on top of EditVm. The constructor
 * gets the contact repository, gives the abstract contact the client service provider and picks a
 * header from the concrete type. Dirty tracking uses the abstract contact's property-changed
 * flags, which are reset once the view has been created. Saving validates the rules, updates the
 * record and, for an original contact, refreshes the derived fields of its merged person before
 * the view closes.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Shared;
using Shared.Data.Repository;
using Shared.Models.Model;
using ViewModel.Api;
using ViewModel.Models.Contact;
using ViewModel.Salesflow;
using Lead = ViewModel.Models.Contact.Lead;

namespace ViewModel.Edit
{
    public class ContactEditVw : EditVm
    {
        private readonly IContactModel _iContact;

        private readonly ContactRepository _contactRepository;

        public ContactEditVw
        (
            IContactModel iContact, IContactModel initialContact, IViewModelStack viewModelStack,
            Shared.Salesflow.SalesflowContext previousContext, IServiceInteractions serviceInteractions
        ) : base(iContact, initialContact, viewModelStack, previousContext, serviceInteractions)
        {
            _iContact = iContact;
            _contactRepository = serviceInteractions.RepoFactory.GetContactRepository();
            // The abstract contact receives the client service provider here, before any of the
            // push-to-source or save calls below use it.
            _iContact.GetAbstractContact().SetClientServicesProviders(DataApi.Instance.ClientServiceProvider);

            switch (_iContact)
            {
                case Account _:
                    Header = Application.Current.Resources["StrEditAccount"]?.ToString();
                    break;
                case Contact _:
                    Header = Application.Current.Resources["StrEditContact"]?.ToString();
                    break;
                case Lead _:
                    Header = Application.Current.Resources["StrEditLead"]?.ToString();
                    break;
            }
        }

        /// <inheritdoc />
        protected override void AddSfIdToPushToSourceId()
        {
            // The owner id is set only after the Salesforce id has been added to push-to-source.
            _iContact.GetAbstractContact().AddSfIdToPushToSourceId();
            SetOwnerId();
        }

        /// <inheritdoc />
        protected override void RemoveSfIdFromPushToSourceId()
        {
            _iContact.GetAbstractContact().RemoveSfIdFromPushToSourceId();
        }
        /// <inheritdoc />
        protected override void OnViewCreated()
        {
            // The change flags are cleared once the view exists, so values set while it was being
            // built do not count as edits.
            _iContact.GetAbstractContact().ResetAnyPropertiesChanged();
        }

        /// <inheritdoc />
        protected override bool IsDirty()
        {
            return _iContact.GetAbstractContact().AnyPropertiesChanged();
        }

        /// <inheritdoc />
        protected override async void SaveClicked(object param)
        {
            if (!await ValidateRules(true))
            {
                return;
            }

            // This is an exact, case-sensitive comparison. Any record type id other than
            // "standard" adds the Salesforce id to push-to-source, but unlike
            // AddSfIdToPushToSourceId it does not set the owner.
            if (!recordType.RecordTypeId.Equals("standard"))
            {
                // Record types were changed, so we will need to create or delete a new salesforce contact
                _iContact.GetAbstractContact().AddSfIdToPushToSourceId();
            }

            // The repository update is awaited before NotifyClose, so the view closes only after
            // the save has finished.
            await UpdateContact();
            NotifyClose?.Invoke(true);
        }

        private async Task UpdateContact()
        {
            var bastContact = _iContact.GetAbstractContact();
            await _contactRepository.Update(bastContact);

            // An original contact feeds a merged person record. That record is looked up by the
            // merged record id, and if it is found its derived fields are recomputed and saved as
            // well. If no record is found, this step is skipped.
            if (bastContact.IsOriginalContact())
            {
                string mergedContactId = bastContact.GetMergedContactRecordId();
                MergedPerson person = await _contactRepository.GetByRecordId<MergedPerson>(mergedContactId, false, true);
                if (person != null)
                {
                    person.UpdateDerivedFields();
                    await _contactRepository.Update(person);
                }
            }
        }

        /// <inheritdoc />
        protected override void CreateFields()
        {
            base.CreateFields();
            // Leads never show salesforceField.
            if (_iContact is Lead)
            {
                AllField.Remove(salesforceField);
            }
            // Every metadata type except Account (matched case-insensitively) loses its Name
            // field. Fields with blank names are skipped by the match.
            if (!fieldValueProvider.MetaDataTypeName.Equals("Account", System.StringComparison.OrdinalIgnoreCase))
            {
                Models.MetaData.Field field = AllField.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f.Name) && f.Name.Equals("Name", System.StringComparison.OrdinalIgnoreCase));
                if (field!=null)
                {
                    AllField.Remove(field);
                }
            }
        }
    }
}
