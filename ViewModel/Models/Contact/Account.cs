/*
 * Adapts a Company record to the shared contact model that list and detail views bind to. Every
 * display and field member reads through the held Company. The two reload methods swap that
 * instance for a fresh copy fetched from the contact repository. The base class's RefreshAsync and
 * ReplaceAsync call them and then raise change notifications, so bound views pick up the new
 * values.
 */
using System.Threading.Tasks;
using Shared.Data.Repository.Interfaces;
using static Shared.Models.CoreModel.Enums;
using Shared.Models.Model;

namespace ViewModel.Models.Contact
{
    public class Account : IContactModel
    {
        /// <summary>
        /// Not readonly because the reload methods replace it; a caller still holding the instance
        /// returned earlier by GetAbstractContact keeps the old object.
        /// </summary>
        private Company _company;
        private readonly IContactRepository _contactRepository;
        public Account(Company company, IContactRepository contactRepository)
        {
            _company = company;
            _contactRepository = contactRepository;
        }

        public override string MetaDataTypeName => "Account";

        public override bool IsSalesForce => _company.IsSalesforce();

        public override bool IsSalesforceEditable { get; }

        public override void SetValue(string key, object value)
        {
            _company.SetProperty(key, value);
        }

        protected override async Task RefreshBaseItemAsync()
        {
            // Reloads by this company's own record id, so after the await the field points at a
            // different object.
            _company = await _contactRepository.GetByRecordId<Company>(_company.GetRecordId(), false, false);
        }

        protected override async Task ReplaceBaseItemAsync(string id)
        {
            _company = await _contactRepository.GetByRecordId<Company>(id, false, false);
        }

        public override RecordSyncStatus GetRecordSyncStatus()
        {
            return _company.GetRecordSyncStatus();
        }

        public override string ToString()
        {
            return Name;
        }

        public string GetDisplayName()
        {
            throw new System.NotImplementedException();
        }

        public override AbstractContact GetAbstractContact()
        {
            return _company;
        }

        public override string PhotoUrl => _company.GetPhotoURL();
        public override string LeftTitle => _company.GetName();
        /// <summary>
        /// A company shows only its name; the other title slots stay null.
        /// </summary>
        public override string RightTitle => null;
        public override string LeftSubTitle => null;
        public override string RightSubTitle => null;
        public override string NameInitials => _company.GetInitials();
        public override string Name => _company.GetName();
    }
}
