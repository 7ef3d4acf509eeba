/*
 * Base class for list rows. It holds the title and subtitle rows, detail text, grouping, selection
 * and removal flags, and the select command, all bindable. Subclasses fill the text in Refresh.
 * RefreshProperties runs Refresh at most once per completed call and sets Refreshed afterwards,
 * which subclasses read to tell the first load from later edits. Related holds the ids a row
 * depends on, and IsRelatedTo matches change events against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Shared.Metadata;
using Shared.Models.Abstract;

namespace ViewModel.Lists.ListItems
{
    public abstract class CxListItemVm : VmBase
    {
        private CxListRowVm _title;
        private CxListRowVm _subTitle;
        private bool _isRemoved;
        private ICommand _cmdSelect;
        private string _searchGroup;
        private string _group;
        private bool _isSelected;
        private bool _hasIcon;
        private string _detailRow;

        public HashSet<string> Related { get; protected set; }
        public string Id { get; }

        protected readonly Func<string, MetadataObject> MetadataProvider;
        protected readonly Func<AmoReference, Task<CruxObject>> Loader;
        protected bool Refreshed;

        protected abstract Task Refresh();

        protected CxListItemVm(string id, Func<string, MetadataObject> metadataProvider, Func<AmoReference, Task<CruxObject>> loader)
        {
            // Related starts with the row's own id, so changes to the row's own record match
            // IsRelatedTo. Subclasses may replace the set.
            Related = new HashSet<string> { id };
            Title = new CxListRowVm();
            SubTitle = new CxListRowVm();
            MetadataProvider = metadataProvider;
            Loader = loader;
            Id = id;
        }

        public CxListRowVm Title
        {
            get => _title;
            set
            {
                // There is no equality check here, so assigning the same row object still raises a
                // change.
                _title = value;
                OnPropertyChanged();
            }
        }

        public CxListRowVm SubTitle
        {
            get => _subTitle;
            set
            {
                _subTitle = value;
                OnPropertyChanged();
            }
        }

        public string DetailRow
        {
            get => _detailRow;
            set
            {
                if (value == _detailRow) return;
                _detailRow = value;
                OnPropertyChanged();
            }
        }

        public string Group
        {
            get => _group;
            set
            {
                if (value == _group) return;
                _group = value;
                OnPropertyChanged();
            }
        }

        public bool IsRemoved
        {
            get => _isRemoved;
            set
            {
                if (value == _isRemoved) return;
                _isRemoved = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public string SearchGroup
        {
            get => _searchGroup;
            set
            {
                if (value == _searchGroup) return;
                _searchGroup = value;
                OnPropertyChanged();
            }
        }

        public bool HasIcon
        {
            get => _hasIcon;
            set
            {
                if (value == _hasIcon) return;
                _hasIcon = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdSelect
        {
            get => _cmdSelect;
            set
            {
                if (Equals(value, _cmdSelect)) return;
                _cmdSelect = value;
                OnPropertyChanged();
            }
        }

        public async Task RefreshProperties()
        {
            // Refreshed is set only after Refresh completes. If Refresh throws, the flag stays
            // false and the next call tries again.
            if (Refreshed) return;
            await Refresh();
            Refreshed = true;
        }

        public bool IsRelatedTo(string[] ids)
        {
            // Returns true when any given id is in Related. An empty array gives false.
            return ids.Any(x => Related.Contains(x));
        }

        /// <summary>
        /// The date part is compared with local today to give the localized "Yesterday", "Today" or
        /// "Tomorrow" labels. Other dates use a month name with a two-digit day, or day, short
        /// month and year when showYear is set. Month names follow the current culture.
        /// </summary>
        protected static string GetFriendlyDateString(DateTime? value, bool showYear = false)
        {
            if (!value.HasValue) return null;

            var date = value.Value;
            if (date.Date == DateTime.Today.AddDays(-1)) return Application.Current.Resources["Yesterday"]?.ToString();
            if (date.Date == DateTime.Today) return Application.Current.Resources["Today"]?.ToString();
            if (date.Date == DateTime.Today.AddDays(1)) return Application.Current.Resources["Tomorrow"]?.ToString();
            return !showYear ? date.ToString("MMMM dd") : date.ToString("dd-MMM-yyyy");
        }
    }
}
