/*
 * Defines row view models for lists of items related to a record: opportunities, contacts,
 * activities, tasks, events, source contacts and metadata fields. Each row exposes title and
 * subtitle strings for binding. Where those strings derive from a wrapped model, the model's
 * setter raises change notifications for every derived property, so assigning the model is the
 * step that refreshes the row. Rows that have CmdShowDetail route it to their public OnShowDetail
 * delegate; while that delegate is unassigned the command does nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using Shared;
using Shared.Models.Model;
using ViewModel.Models.ActivityItems;
using ViewModel.Models.Contact;
using ViewModel.Models.MetaData;

namespace ViewModel
{
    /// <summary>
    /// Row for an opportunity; every display property reads BaseOpportunity directly, so
    /// BaseOpportunity must be set before any of them are read or bound.
    /// </summary>
    public class RelatedOpportunityItemVm : RelatedItem
    {
        private OpportunityLite _opportunityLite;

        public string LeftTitle => BaseOpportunity.Name;
        public string LeftSubTitle => BaseOpportunity.AccountName;
        public string RightSubTitle => GetStatus();
        public string RightTitle => OpportunitiesVm.GetCurrencyString(BaseOpportunity.Amount);
        /// <summary>
        /// A null IsClosed counts as open.
        /// </summary>
        public bool IsClosed => BaseOpportunity.IsClosed.GetValueOrDefault();
        /// <summary>
        /// A missing CloseDate becomes 0 seconds, the Unix epoch, so this is never null; the
        /// DateTime is UTC clock time because FromUnixTimeSeconds yields offset zero.
        /// </summary>
        public DateTime? CloseDate => DateTimeOffset.FromUnixTimeSeconds(BaseOpportunity.CloseDate.GetValueOrDefault()).DateTime;
        private string _division;

        /// <summary>
        /// Stored independently of BaseOpportunity; the equality guard skips the notification when
        /// the same string is assigned again.
        /// </summary>
        public string Division
        {
            get { return _division; }
            set
            {
                if (value == _division) return;
                _division = value;
                OnPropertyChanged();
            }
        }

        private System.Windows.Input.ICommand _cmdShowDetail;

        public System.Windows.Input.ICommand CmdShowDetail
        {
            get => _cmdShowDetail;
            protected set { _cmdShowDetail = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Public delegate invoked by ShowDetail; while it is null the command runs but has no
        /// effect.
        /// </summary>
        public Action<RelatedOpportunityItemVm> OnShowDetail;

        /// <summary>
        /// No equality guard: reassigning the same instance after changing it in place still
        /// re-raises every listed notification and so refreshes all bound properties.
        /// </summary>
        public OpportunityLite BaseOpportunity
        {
            get { return _opportunityLite; }
            set
            {
                _opportunityLite = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(LeftTitle));
                OnPropertyChanged(nameof(LeftSubTitle));
                OnPropertyChanged(nameof(RightSubTitle));
                OnPropertyChanged(nameof(RightTitle));
                OnPropertyChanged(nameof(CloseDate));
                OnPropertyChanged(nameof(IsClosed));
                OnPropertyChanged(nameof(Division));
            }
        }

        public RelatedOpportunityItemVm()
        {
            CmdShowDetail = new RelayCommand(ShowDetail);
        }

        /// <summary>
        /// The command parameter is forwarded only if it is a RelatedOpportunityItemVm; any other
        /// object, or none, reaches the handler as null.
        /// </summary>
        private void ShowDetail(object param)
        {
            OnShowDetail?.Invoke(param as RelatedOpportunityItemVm);
        }

        /// <summary>
        /// Picks the Oppty_ClosedOn or Oppty_Closes resource text by IsClosed and appends the close
        /// date as weekday, month name, two-digit day and year. Names come from the current culture
        /// and the date is taken at offset zero, so a missing CloseDate shows the epoch date.
        /// </summary>
        private string GetStatus()
        {
            return BaseOpportunity.IsClosed.GetValueOrDefault() ?
                $"{Application.Current.Resources["Oppty_ClosedOn"]} {DateTimeOffset.FromUnixTimeSeconds(BaseOpportunity.CloseDate.GetValueOrDefault()).ToString("dddd, MMMM dd, yyyy")}" :
                $"{Application.Current.Resources["Oppty_Closes"]} {DateTimeOffset.FromUnixTimeSeconds(BaseOpportunity.CloseDate.GetValueOrDefault()).ToString("dddd, MMMM dd, yyyy")}";
        }
    }

    public class MasterRelatedOpportunityItemVm : RelatedOpportunityItemVm
    {
    }

    /// <summary>
    /// Row for a contact that mirrors the ContactListItem's own display strings; RelatedContact
    /// must be set before those properties are read.
    /// </summary>
    public class RelatedContactItemVm : RelatedItem
    {
        private ContactListItem _relatedContact;

        /// <summary>
        /// No equality guard, so assigning the same item again re-raises all five derived
        /// notifications.
        /// </summary>
        public ContactListItem RelatedContact
        {
            get { return _relatedContact; }
            set
            {
                _relatedContact = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(NameInitials));
                OnPropertyChanged(nameof(LeftTitle));
                OnPropertyChanged(nameof(RightTitle));
                OnPropertyChanged(nameof(LeftSubTitle));
                OnPropertyChanged(nameof(RightSubTitle));
            }
        }
        public RelayCommand CmdShowDetail { get; protected set; }
        public Action<RelatedContactItemVm> OnShowDetail;

        public string NameInitials => RelatedContact.NameInitials;

        public string LeftTitle => RelatedContact.LeftTitle;

        public string RightTitle => RelatedContact.RightTitle;

        public string LeftSubTitle => RelatedContact.LeftSubTitle;

        public string RightSubTitle => RelatedContact.RightSubTitle;

        public RelatedContactItemVm()
        {
            CmdShowDetail = new RelayCommand(ShowDetail);
        }

        private void ShowDetail(object param)
        {
            OnShowDetail?.Invoke(param as RelatedContactItemVm);
        }
    }

    /// <summary>
    /// Row for an activity whose Title and SubTitle are set directly rather than derived;
    /// ActivityItem holds the source item and raises no change notification.
    /// </summary>
    public class RelatedActivityItemVm : RelatedItem
    {
        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                // Static string.Equals compares ordinally, so only an exact match skips the
                // notification.
                if (string.Equals(value, _title)) return;
                _title = value;
                OnPropertyChanged();
            }
        }

        private string _subTitle;

        public string SubTitle
        {
            get { return _subTitle; }
            set
            {
                if (string.Equals(value, _subTitle)) return;
                _subTitle = value;
                OnPropertyChanged();
            }
        }

        public IActivityItem ActivityItem { get; set; }

        public RelayCommand CmdShowDetail { get; protected set; }
        public Action<RelatedActivityItemVm> OnShowDetail;

        /// <summary>
        /// Typed as object and notified on every assignment, even of an equal value.
        /// </summary>
        private object _iconKey;
        public object IconKey
        {
            get => _iconKey;
            set
            {
                _iconKey = value;
                OnPropertyChanged();
            }
        }

        public RelatedActivityItemVm()
        {
            CmdShowDetail = new RelayCommand(ShowDetail);
        }

        private void ShowDetail(object param)
        {
            OnShowDetail?.Invoke(param as RelatedActivityItemVm);
        }
    }
    /// <summary>
    /// Activity row with a completion flag; it inherits the detail command, but OnShowDetail still
    /// receives the item typed as RelatedActivityItemVm.
    /// </summary>
    public class RelatedTaskItemVm : RelatedActivityItemVm
    {
        private bool _isTaskComplete;
        public bool IsTaskComplete
        {
            get
            {
                return _isTaskComplete;
            }
            set
            {
                if (value.Equals(_isTaskComplete))
                    return;
                _isTaskComplete = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Event row carrying only the activity item, with no display strings or command of its own.
    /// </summary>
    public class RelatedEventItemVm : RelatedItem
    {
        public IActivityItem ActivityItem { get; set; }
    }

    /// <summary>
    /// Row for a contact together with its source; titles come from OriginalContact, the left
    /// subtitle from SourceName, and the right subtitle is always empty.
    /// </summary>
    public class RelatedOriginalContactVm : RelatedItem
    {
        private IContactModel _originalContact;

        /// <summary>
        /// Also raises CanEdit, a plain auto-property, so bindings see a changed CanEdit only when
        /// this setter runs.
        /// </summary>
        public IContactModel OriginalContact
        {
            get { return _originalContact; }
            set
            {
                _originalContact = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(NameInitials));
                OnPropertyChanged(nameof(LeftTitle));
                OnPropertyChanged(nameof(RightTitle));
                OnPropertyChanged(nameof(LeftSubTitle));
                OnPropertyChanged(nameof(RightSubTitle));
                OnPropertyChanged(nameof(CanEdit));
            }
        }

        public RelayCommand CmdShowDetail { get; protected set; }
        public Action<RelatedOriginalContactVm> OnShowDetail;

        public string NameInitials => OriginalContact.NameInitials;

        public string LeftTitle => OriginalContact.LeftTitle;

        public string RightTitle => OriginalContact.RightTitle;

        /// <summary>
        /// SourceName notifies nothing itself; a binding to LeftSubTitle picks up a new SourceName
        /// only when OriginalContact is assigned afterwards.
        /// </summary>
        public string LeftSubTitle => SourceName;

        public string SourceName { get; set; }

        public string RightSubTitle => string.Empty;

        /// <summary>
        /// True until a caller sets it.
        /// </summary>
        public bool CanEdit { get; set; } = true;

        public RelatedOriginalContactVm()
        {
            CmdShowDetail = new RelayCommand(ShowDetail);
        }

        private void ShowDetail(object param)
        {
            OnShowDetail?.Invoke(param as RelatedOriginalContactVm);
        }
    }

    /// <summary>
    /// Row wrapping a metadata Field; RelatedField raises no change notification.
    /// </summary>
    public class RelatedItemFieldView : RelatedItem
    {
        public Field RelatedField { get; set; }
    }
}
