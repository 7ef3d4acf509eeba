/*
 * Runs the create form for accounts, contacts and leads on top of CreateObjectVm. The header
 * follows the concrete model type, and leads lose salesforceField. Dirtiness is the contact's own
 * changed-properties flag, which is reset once the view exists. On save, a record type other than
 * "standard" marks the contact for push with a pending status. A person contact on that path also
 * gets a new merged person, stored after the contact and marked visited in its place.
 */
using Shared;
using Shared.Constants;
using Shared.Data;
using Shared.Data.Repository;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.CoreModel;
using Shared.Models.Model;
using Shared.Salesflow;
using System.Threading.Tasks;
using System.Windows;
using ViewModel.Models.Contact;
using ViewModel.Models.MetaData;
using Lead = ViewModel.Models.Contact.Lead;
using Account = ViewModel.Models.Contact.Account;

namespace ViewModel.Create {
    public class ContactCreateVm : CreateObjectVm {
        
        private readonly IContactModel _iContact;
        private readonly ContactRepository _contactRepository;

        public override SalesflowContext CurrentSalesflowContext => new(PreviousSalesflowContext, Shared.Salesflow.Context.Mode.Create, new Shared.Salesflow.Context.ModelObject(_iContact));

        public ContactCreateVm(IContactModel iContact, IViewModelStack viewModelStack,
            SalesflowContext previousContext, IServiceInteractions serviceInteractions)
            : base(iContact, viewModelStack, previousContext, serviceInteractions) {
            _iContact = iContact;
            _contactRepository = serviceInteractions.RepoFactory.GetContactRepository();

            // Only Account, Contact and Lead set a header; any other IContactModel leaves Header
            // untouched.
            switch (_iContact) {
                case Account:
                    Header = Application.Current.Resources["StrNewAccount"]?.ToString();
                    break;
                case Contact:
                    Header = Application.Current.Resources["StrNewContact"]?.ToString();
                    break;
                case Lead:
                    Header = Application.Current.Resources["StrNewLead"]?.ToString();
                    break;
            }
        }

        protected override void CreateFields() {
            base.CreateFields();

            if (_iContact is Lead) {
                AllField.Remove(salesforceField);
            }
        }

        protected override void SetFieldsValue() {
            SetLayoutFieldsDefaultValue();
            base.SetFieldsValue();
        }

        /// <summary>
        /// Resetting here keeps property changes made while filling defaults during setup from
        /// making IsDirty true.
        /// </summary>
        protected override void OnViewCreated() {
            _iContact.GetAbstractContact().ResetAnyPropertiesChanged();
        }

        protected override async Task InsertToDbAsync() {
            AbstractContact contactItem = _iContact.GetAbstractContact();
            // The record type id "standard" means a local-only record: no push-to-source flag, no
            // pending status and no merged person.
            bool local = recordType.RecordTypeId.Equals("standard");
            if (!local) {
                contactItem.AddSfIdToPushToSourceId();
                contactItem.SetProperty("salesforce_status", "Pending");
            }

            MergedPerson newMergedPerson = null;
            // Only person contacts bound for push get a merged person. Its record id is written
            // onto the contact before insert, so the stored contact already refers to it.
            if (contactItem.IsPerson() && !local) {
                newMergedPerson = MergedPerson.CreateNewMergedPerson(ModelHelper.GenerateVirtualId(),
                    new() { contactItem }, ServiceInterface.ClientServiceProvider);
                newMergedPerson.SetSource(ServiceInterface.SourcesProvider.SyriVexSource);
                newMergedPerson.UpdateDerivedFields();
                contactItem.SetMergedContactRecordId(newMergedPerson.GetRecordId());
            }

            // The contact is inserted first, then the merged person is merged into the db.
            // MarkVisited then goes to the merged person's id when one was made, and otherwise to
            // the contact's own id.
            await _contactRepository.InsertNewItem(_iContact.GetAbstractContact());
            if (newMergedPerson != null) {
                // insert merged person
                // mark visited
                await _contactRepository.MergeToDb(new[] { newMergedPerson });
                await ServiceInterface.AmoRuntime.ContactRepo.MarkVisited(newMergedPerson.GetRecordId());
            } else {
                await ServiceInterface.AmoRuntime.ContactRepo.MarkVisited(contactItem.GetRecordId());
            }
        }

        protected override bool IsDirty() {
            return _iContact.GetAbstractContact().AnyPropertiesChanged();
        }
    }
}
