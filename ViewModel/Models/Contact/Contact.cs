/*
 * Adapts a Person record to the shared contact model, deriving its list titles from first name,
 * last name, company and job title. Reads go through the held Person. The reload methods replace
 * it with a copy fetched from the contact repository, after which the base class raises change
 * notifications, including the extra IsOriginalContact one added here.
 */
using System.Threading.Tasks;
using Shared.Data.Repository.Interfaces;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;

namespace ViewModel.Models.Contact
{
    public class Contact : IContactModel
    {
        private Person _person;
        private readonly IContactRepository _contactRepository;

        public Contact(Person person, IContactRepository contactRepository)
        {
            _person = person;
            _contactRepository = contactRepository;
        }

        public override string MetaDataTypeName => "Contact";

        public override bool IsSalesForce => _person.IsSalesforce();

        public override bool IsSalesforceEditable { get; }

        public override void SetValue(string key, object value)
        {
            _person.SetProperty(key, value);
        }

        protected override async Task RefreshBaseItemAsync()
        {
            _person = await _contactRepository.GetByRecordId<Person>(_person.GetRecordId(), false, false);
        }

        protected override async Task ReplaceBaseItemAsync(string id)
        {
            _person = await _contactRepository.GetByRecordId<Person>(id, false, false);
        }

        public override RecordSyncStatus GetRecordSyncStatus()
        {
            return _person.GetRecordSyncStatus();
        }

        public string GetDisplayName()
        {
            throw new System.NotImplementedException();
        }

        public override string ToString()
        {
            return Name;
        }

        public override AbstractContact GetAbstractContact()
        {
            return _person;
        }

        public string JobTitle => _person.GetJobTitle();
        public string Account => _person.GetCompanyName();


        public override string PhotoUrl => _person.GetPhotoURL();
        /// <summary>
        /// First name when present, otherwise last name: first "Ann" and last "Lee" give "Ann"; a
        /// blank first name with last "Lee" gives "Lee".
        /// </summary>
        public override string LeftTitle =>
            !string.IsNullOrWhiteSpace(_person.GetFirstName())
                ? _person.GetFirstName()
                : _person.GetLastName();
        /// <summary>
        /// Pairs with LeftTitle so the last name never shows twice: with a first name it is the
        /// last name, and without one it is null.
        /// </summary>
        public override string RightTitle => !string.IsNullOrWhiteSpace(_person.GetFirstName()) ? _person.GetLastName() : null;
        /// <summary>
        /// Company name first and job title as fallback, so a person with no company still gets a
        /// subtitle.
        /// </summary>
        public override string LeftSubTitle =>
            !string.IsNullOrWhiteSpace(_person.GetCompanyName())
                ? _person.GetCompanyName()
                : _person.GetJobTitle();
        public override string RightSubTitle => null;
        public override string NameInitials => _person.GetInitials();

        public override string Name => _person.CreateNameFromFirstAndLastNames();

        public bool IsOriginalContact => _person.IsOriginalContact();

        public bool IsMergeContact => _person.IsMergedContact();

        /// <summary>
        /// Extends the base notification set so the original-contact flag is re-read after a reload
        /// or replace.
        /// </summary>
        protected override void NotifyListViewItemChanged()
        {
            base.NotifyListViewItemChanged();
            OnPropertyChanged(nameof(IsOriginalContact));
        }
    }
}
