/*
 * Detail view model for a person contact, with support for merged contacts that combine several
 * source records. The constructor wires CmdEditOriginalContact and builds OriginalContactsVm, a
 * related-items panel. For a merged contact, CreateFields then fills that panel with one
 * RelatedOriginalContactVm per visible original, labelled with its source name. Editing branches
 * on that list: when it is populated, EditClicked shows it so the user can pick a record, and
 * EditOriginalContact edits the chosen one. Otherwise the single visible original is edited, and
 * non-merged contacts use the base behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared;
using Shared.Models.Model;
using Shared.Salesflow;
using ViewModel.Models.Contact;

namespace ViewModel.Detail
{
    /// <summary>
    /// Contact header that adds the account name, job title and an original-contact flag to the
    /// common header fields.
    /// </summary>
    public class ContactHeader : AbstractContactHeader
    {
        public string Account { get; set; }
        public string JobTitle { get; set; }
        public bool IsOriginalContact { get; set; }
    }
    public class ContactDetailsVm : AbstractContactDetailsVm
    {
        private System.Windows.Input.ICommand _cmdEditOriginalContact;

        public RelatedItemViewVm OriginalContactsVm { get; private set; }

        public System.Windows.Input.ICommand CmdEditOriginalContact
        {
            get
            {
                return this._cmdEditOriginalContact;
            }
            set
            {
                // object.Equals compares the two commands, so reassigning the same instance raises
                // no PropertyChanged.
                if (object.Equals(value, this._cmdEditOriginalContact))
                {
                    return;
                }
                this._cmdEditOriginalContact = value;
                this.OnPropertyChanged("CmdEditOriginalContact");
            }
        }

        public ContactDetailsVm(
            IContactModel iContact,
            IViewModelStack viewModelStack,
            SalesflowContext previousContext,
            IServiceInteractions serviceInteractions)
            : base(iContact, viewModelStack, previousContext, serviceInteractions)
        {
            this.CmdEditOriginalContact = new RelayCommand(new Action<object>(this.EditOriginalContact));
            // CreateOriginalContactFieldsAsync clears OriginalContactsVm.RelatedItems, so this
            // panel has to exist before that method runs.
            this.CreateOriginalContactField();
        }

        protected override void InitHeaders()
        {
            // A model that is not a Contact leaves Header unchanged.
            var contact = iContact as Contact;
            if (contact == null)
                return;

            this.Header = new ContactHeader()
			{
				Title = System.Windows.Application.Current.Resources["StrContact"]?.ToString(),
				Name = contact.Name,
				JobTitle = contact.JobTitle,
				Account = contact.Account,
				IsFavorite = contact.IsFavorite,
				NameInitials = contact.NameInitials,
				PhotoUrl = contact.PhotoUrl,
				IsOriginalContact = contact.IsOriginalContact
			};
        }

        protected override void CreateFields()
        {
            base.CreateFields();
            // Only merged contacts get the list of originals; others keep just the base fields.
            if (iContact.GetAbstractContact() is IMergedContact)
            {
                // The method contains no await, so it runs to completion before CreateFields
                // returns.
                this.CreateOriginalContactFieldsAsync();
            }
        }

		protected void CreateOriginalContactField()
		{
			// Both texts fall back to English literals when their resource keys are missing.
			string title = System.Windows.Application.Current.Resources["StrMergedContacts"]?.ToString() ?? "Merged Contacts";
			string buttonText = System.Windows.Application.Current.Resources["StrViewAllMergedContacts"]?.ToString() ?? "View all merged contacts";

			this.OriginalContactsVm = new RelatedItemViewVm(
				title,
				2,
				this.CmdShowAll,
				buttonText);
		}

        protected async void CreateOriginalContactFieldsAsync()
        {
            this.OriginalContactsVm.RelatedItems.Clear();

            var mergedContact = this.iContact.GetAbstractContact() as IMergedContact;
            if (mergedContact == null) return;

            // isDevice starts true and is ANDed with IsDevice for each visible original whose
            // source is found. Two device sources leave it true, which disables edit. One device
            // source and one non-device source make it false, which enables edit. With no visible
            // originals it stays true.
            bool isDevice = true;
            var originalContactVms = new List<RelatedOriginalContactVm>();
            var originalContacts = mergedContact.GetOriginalContacts();

            foreach (var original in originalContacts)
            {
                if (!original.IsHidden())
                {
                    var sourceName = string.Empty;
                    // A null source id gives no source, which leaves sourceName empty.
                    var source = original.GetSourceId() != null ? ServiceInterface.SourcesProvider.GetSourceById((int)original.GetSourceId()) : null;
                    if (source != null)
                    {
                        var sourceIsDevice = source.IsDevice();
                        isDevice &= sourceIsDevice;
                        // Device sources are labelled by Name, then Model. Any source still
                        // unnamed falls back to SourceType, so non-device sources always use
                        // SourceType.
                        if (sourceIsDevice)
                        {
                            sourceName = source.Name;

                            if (string.IsNullOrWhiteSpace(sourceName))
                            {
                                sourceName = source.Model;
                            }
                        }
                        if (string.IsNullOrWhiteSpace(sourceName))
                        {
                            sourceName = source.SourceType;
                        }
                    }
                    var originalContact = new Contact((original as Person), this.contactRepository);
                    // CanEdit is judged per source, and source may be null at this point.
                    var originalContactVm = new RelatedOriginalContactVm()
					{
						OriginalContact = originalContact,
						SourceName = sourceName,
						OnShowDetail = this.ShowOriginalContactDetail,
						CanEdit = this.CanEditRecordFromSource(source),
					};

                    originalContactVms.Add(originalContactVm);
                }
            }
            // The panel is filled only for two or more visible originals. With zero or one it
            // stays empty, which EditClicked treats as "edit directly".
            if (originalContactVms.Count > 1)
            {
                foreach (var vm in originalContactVms)
                {
                    this.OriginalContactsVm.RelatedItems.Add(vm);
                }
            }

            this.IsEditEnabled = !isDevice;
        }

        private void ShowOriginalContactDetail(RelatedOriginalContactVm relatedContactVm)
        {
            // A missing item or contact anywhere in the chain does nothing.
            var contact = relatedContactVm?.OriginalContact?.GetAbstractContact();
            if (contact != null)
            {
                this.NavigateToDetailView(contact, false);
            }
        }

        /// <summary>
        /// Closes the picker list first. A sender that is not a RelatedOriginalContactVm only
        /// closes the list.
        /// </summary>
        protected void EditOriginalContact(object sender)
        {
            this.ShowOriginalContactList = false;
            var contactVm = sender as RelatedOriginalContactVm;
            if (contactVm != null)
                this.Edit(contactVm.OriginalContact.GetAbstractContact());
        }

        protected override void EditClicked(object param)
        {
            var mergedContact = this.iContact.GetAbstractContact() as IMergedContact;
            if (mergedContact != null)
            {
                // An empty list means at most one visible original, so that one is edited
                // directly. If every original is hidden, nothing happens.
                if (this.OriginalContactsVm.RelatedItems.Count == 0)
                {
                    var notHidden = mergedContact.GetOriginalContacts().FirstOrDefault(c => !c.IsHidden());
                    if (notHidden != null)
                    {
                        this.Edit(notHidden);
                        return;
                    }
                }
                else
                {
                    // Shows the picker instead of editing; the choice then arrives through
                    // EditOriginalContact.
                    this.ShowOriginalContactList = true;
                    return;
                }
            }
            else
            {
                base.EditClicked(param);
            }
        }
    }
}
