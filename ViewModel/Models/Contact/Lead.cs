/*
 * Adapts a Shared.Models.Model.Lead to the contact model used by views. It splits the lead's
 * names, company and job title into left and right titles for display. Reloads replace the wrapped
 * lead with the contact repository's result for a record id. IsSalesForce always reports true.
 */
using System;
using System.Threading.Tasks;
using Shared.Data.Repository.Interfaces;
using Shared.Models.Model;
using Shared.Models.CoreModel;
using static Shared.Models.CoreModel.Enums;

namespace ViewModel.Models.Contact
{
    public class Lead : IContactModel
    {
        private Shared.Models.Model.Lead _baseLead;
        private readonly IContactRepository _contactRepository;

        public Lead(Shared.Models.Model.Lead baseLead, IContactRepository contactRepository)
        {
            this._baseLead = baseLead;
            this._contactRepository = contactRepository;
        }

        public override string MetaDataTypeName => "Lead";

        public override bool IsSalesForce => true;
        public override bool IsSalesforceEditable { get; }

        public override void SetValue(string key, object value)
        {
            _baseLead.SetProperty(key, value);
        }

        protected override async Task RefreshBaseItemAsync()
        {
            // Replaces the wrapped lead with the repository result for the current record id.
            _baseLead = await _contactRepository.GetByRecordId<Shared.Models.Model.Lead>(_baseLead.GetRecordId(), false, false);
        }

        protected override async Task ReplaceBaseItemAsync(string id)
        {
            _baseLead = await _contactRepository.GetByRecordId<Shared.Models.Model.Lead>(id, false, false);
        }

        public override RecordSyncStatus GetRecordSyncStatus()
        {
            return _baseLead.GetRecordSyncStatus();
        }

        public override string ToString()
        {
            // Returns the combined first and last name, so controls that display ToString show the
            // lead's name.
            return Name;
        }

        public override AbstractContact GetAbstractContact()
        {
            return _baseLead;
        }

        public string JobTitle => _baseLead.GetJobTitle();
        public string CompanyName
        {
            get => _baseLead.GetCompanyName();
            set => _baseLead.SetCompanyName(value);
        }
        public override string PhotoUrl => _baseLead.GetPhotoURL();
        /// <summary>
        /// With a blank first name, the last name moves to the left and RightTitle is null;
        /// otherwise the first name is left and the last name is right. For example, a blank first
        /// name with last name "B" gives left "B" and right null.
        /// </summary>
        public override string LeftTitle => string.IsNullOrWhiteSpace(_baseLead.GetFirstName())
            ? _baseLead.GetLastName()
            : _baseLead.GetFirstName();
        public override string RightTitle => string.IsNullOrWhiteSpace(_baseLead.GetFirstName())
            ? null
            : _baseLead.GetLastName();
        /// <summary>
        /// Shows the company name when it is not blank, otherwise the job title.
        /// </summary>
        public override string LeftSubTitle => string.IsNullOrWhiteSpace(_baseLead.GetCompanyName())
            ? _baseLead.GetJobTitle()
            : _baseLead.GetCompanyName();
        public override string RightSubTitle => null;
        public override string NameInitials => _baseLead.GetInitials();
        public override string Name => _baseLead.CreateNameFromFirstAndLastNames();
    }
}
