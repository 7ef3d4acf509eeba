/*
 * Wraps an OpportunityLite record as a bindable list row. Update stores the record in
 * BaseOpportunity and copies its name, account name, formatted amount, closed flag and close date
 * into properties that raise OnPropertyChanged. Most setters skip the event when the value is
 * unchanged, but IsRemoved and SearchTag raise it on every set. The constructor calls Update, so a
 * new item is filled at once, and later calls refresh the same row.
 */
namespace ViewModel
{
    using System;

    public class OpportunityListItemVm : VmBase, IListViewItem
    {
        private string _heading1;
        private string _heading2;
        private string _text1;
        private string _text2;
        private bool _isClosed;
        private DateTime? _closeDate;
        private bool _isRemoved;
        private Shared.Models.Model.OpportunitySearchItem _searchTag;
        private bool _isSelected ;
        public OpportunityListItemVm(Shared.Models.Model.OpportunityLite oppty)
        {
            Update(oppty);
        }

        /// <summary>
        /// Reads the stored record each time, so it follows the latest Update.
        /// </summary>
        public string SearchBasedOn => this.BaseOpportunity.Name;

        public void Update(Shared.Models.Model.OpportunityLite oppty)
        {
            // Set before the try, so the record is kept even when mapping throws; fields assigned
            // before the throw keep their new values and later ones keep their old values.
            this.BaseOpportunity = oppty;
            try
            {
                Heading1 = oppty.Name;
                Heading2 = oppty.AccountName;
                Text2 = OpportunitiesVm.GetCurrencyString(oppty.Amount);
                // A missing closed flag counts as open.
                IsClosed = oppty.IsClosed.GetValueOrDefault();
                // A missing date becomes zero seconds, i.e. 1 January 1970 UTC, so CloseDate is
                // not left null after a successful Update.
                CloseDate = DateTimeOffset.FromUnixTimeSeconds(oppty.CloseDate.GetValueOrDefault()).DateTime;
                // Same UTC instant as CloseDate, formatted in the current culture; 86400 seconds
                // gives "02-Jan-1970".
                Text1 = DateTimeOffset.FromUnixTimeSeconds(oppty.CloseDate.GetValueOrDefault()).ToString("dd-MMM-yyyy");
            }
            catch (Exception)
            {
            }
        }

        public string Heading1
        {
            get => _heading1;
            set
            {
                if (value == _heading1) return;
                _heading1 = value;
                OnPropertyChanged(nameof(Heading1));
            }
        }

        public string Heading2
        {
            get => _heading2;
            set
            {
                if (value == _heading2) return;
                _heading2 = value;
                OnPropertyChanged(nameof(Heading2));
            }
        }

        public string Text1
        {
            get => _text1;
            set
            {
                if (value == _text1) return;
                _text1 = value;
                OnPropertyChanged(nameof(Text1));
            }
        }

        public string Text2
        {
            get => _text2;
            set
            {
                if (value == _text2) return;
                _text2 = value;
                OnPropertyChanged(nameof(Text2));
            }
        }

        public bool IsClosed
        {
            get => _isClosed;
            set
            {
                if (value == _isClosed) return;
                _isClosed = value;
                OnPropertyChanged(nameof(IsClosed));
            }
        }

        public bool IsRemoved
        {
            get { return _isRemoved; }
            set { _isRemoved = value; OnPropertyChanged(nameof(IsRemoved)); }
        }

        public DateTime? CloseDate
        {
            get => _closeDate;
            set
            {
                if (value == _closeDate) return;
                _closeDate = value;
                OnPropertyChanged(nameof(CloseDate));
            }
        }

        public Shared.Models.Model.OpportunitySearchItem SearchTag
        {
            get => _searchTag;
            set
            {
                _searchTag = value;
                OnPropertyChanged(nameof(SearchTag));
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; Update replaces it.
        /// </summary>
        public Shared.Models.Model.OpportunityLite BaseOpportunity { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value!=_isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
