/*
 * Holds a flat, bindable snapshot of a lightweight contact for list rows. Update copies each field
 * from an IContactLite, derives the display Name and the single-letter GroupName that
 * ContactListVm groups and sorts by, and then raises change notifications. The constructor runs
 * the same path.
 */
using System;
using System.Collections.Generic;
using Shared.Models.Model;

namespace ViewModel.Models.Contact
{
    public class ContactListItem : VmBase, IListViewItem
    {
        private bool _isRemoved;
        private bool _isSelected;

        /// <summary>
        /// The IsRemoved, IsSelected and IsFavorite setters skip equal values, so bindings only
        /// hear real changes.
        /// </summary>
        public bool IsRemoved
        {
            get => _isRemoved;
            set
            {
                if (value == _isRemoved) return;
                _isRemoved = value;
                OnPropertyChanged(nameof(IsRemoved));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// The argument must not be null, since Update reads its members straight away.
        /// </summary>
        public ContactListItem(IContactLite contact)
        {
            Update(contact);
        }

        /// <summary>
        /// Cleared on every Update, so a full model attached earlier never outlives a refreshed
        /// snapshot.
        /// </summary>
        public IContactModel BaseContact { get; set; }

        public string RecordId { get; protected set; }
        public int? SourceId { get; protected set; }
        public string LeftTitle { get; protected set; }
        public string RightTitle { get; protected set; }
        public string LeftSubTitle { get; protected set; }
        public string RightSubTitle { get; protected set; }
        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                if (value == _isFavorite) return;
                _isFavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
            }
        }
        public DateTime? VisitedAt { get; protected set;  }
        public bool IsHidden { get; protected set; }
        public string Division { get; protected set; }
        public string ContactType { get; protected set; }
        public string NameInitials { get; protected set; }
        public bool IsMergedContact { get; protected set; }
        public IEnumerable<IContactLite> OriginalLiteContacts { get; set; }
        public string GroupName { get; protected set; }
        public object Name { get; protected set; }
        private bool _isFavorite;

        public string SearchBasedOn => Name?.ToString();

        public void Update(IContactLite contact)
        {
            BaseContact = null;
            RecordId = contact.RecordId;
            SourceId = contact.SourceId;
            LeftTitle = contact.LeftTitle;
            RightTitle = contact.RightTitle;
            // Joins the two titles with a space only when RightTitle has text: "Ann" and "Lee"
            // give "Ann Lee", while "Acme" and null give "Acme".
            Name = !string.IsNullOrWhiteSpace(RightTitle) ? LeftTitle + " " + RightTitle : LeftTitle;
            LeftSubTitle = contact.LeftSubTitle;
            RightSubTitle = contact.RightSubTitle;
            IsFavorite = contact.IsFavorite;
            VisitedAt = contact.VisitedAt;
            IsHidden = contact.IsHidden;
            Division = contact.Division;
            ContactType = contact.ContactType;
            IsMergedContact = contact.IsMergedContact;
            OriginalLiteContacts = contact.OriginalLiteContacts;
            NameInitials = contact.NameInitials;
            // Upper-cased first character of the initials, or "-" when they are blank; initials
            // "jd" give group "J". Changing this rule changes where ContactListVm files the row.
            GroupName = string.IsNullOrWhiteSpace(NameInitials) ? "-" : NameInitials.Substring(0, 1).ToUpper();
            // Raised after all fields are set, so listeners see a consistent row.
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Covers only the text and grouping fields; IsFavorite notifies from its own setter, while
        /// Name, RecordId, VisitedAt, IsHidden and ContactType raise nothing here.
        /// </summary>
        protected void NotifyPropertyChanged()
        {
            OnPropertyChanged(nameof(LeftTitle));
            OnPropertyChanged(nameof(RightTitle));
            OnPropertyChanged(nameof(LeftSubTitle));
            OnPropertyChanged(nameof(RightSubTitle));
            OnPropertyChanged(nameof(NameInitials));
            OnPropertyChanged(nameof(Division));
            OnPropertyChanged(nameof(IsMergedContact));
            OnPropertyChanged(nameof(GroupName));
        }

        public string GetRecordId()
        {
            return RecordId;
        }

        public int? GetSourceId()
        {
            return SourceId;
        }

        /// <summary>
        /// The type checks compare ContactType ordinally and case-sensitively against fixed
        /// strings, so "person" matches none of them.
        /// </summary>
        public bool IsCompany()
        {
            return string.Equals("Company", ContactType);
        }

        public bool IsContact()
        {
            return string.Equals("Person", ContactType);
        }

        public bool IsLead()
        {
            return string.Equals("Lead", ContactType);
        }
    }
}
