/*
 * A row in a record's activity list: a note, log, task or event. Refresh fills the title, the date
 * and the icon key according to the activity's concrete type. Tasks get an IsClosed state instead
 * of an icon. Setting IsClosed after the row has been refreshed writes the flag into the task
 * under change tracking and hands the task to onEdit for saving.
 */
using System.Threading.Tasks;
using System.Windows;
using Shared.Constants;
using Shared.Models;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;

namespace ViewModel.Lists.ListItems
{
    public class CxActivityListItem : CxListItemVm
    {
        private readonly System.Action<VelririxActivityItem> _onEdit;
        private bool _isClosed;
        private bool _isTask;

        /// <summary>
        /// Creates the list entry of an activity (note, log, task or event) of a record.
        /// </summary>
        /// <param name="item">The activity.</param>
        /// <param name="onSelect">Opens the activity.</param>
        /// <param name="onEdit">Saves the activity after the user closed or reopened a task from the list.</param>
        public CxActivityListItem(VelririxActivityItem item, System.Action<VelririxActivityItem> onSelect, System.Action<VelririxActivityItem> onEdit)
            : base(item.GetIdentifier(), null, null)
        {
            // The activity's identifier becomes the row Id and its only Related entry. The
            // metadata provider and loader passed to the base are null.
            Item = item;
            _onEdit = onEdit;
            IsTask = item is VelririxTask;
            CmdSelect = new RelayCommand(x => onSelect?.Invoke(Item));
        }

        public VelririxActivityItem Item { get; set; }
        private string _iconKey;

        /// <summary>
        /// The icon is looked up in application resources on every read. It is null when no key is
        /// set, as with tasks, whose Refresh sets no IconKey.
        /// </summary>
        public object Icon => string.IsNullOrEmpty(_iconKey) ? null : Application.Current.Resources[_iconKey];

        public string IconKey
        {
            get => _iconKey;
            set
            {
                if (value == _iconKey) return;
                _iconKey = value;
                OnPropertyChanged();
                // Icon is derived from IconKey, so its change is raised together with it.
                OnPropertyChanged(nameof(Icon));
            }
        }

        public bool IsTask
        {
            get => _isTask;
            set
            {
                if (value == _isTask) return;
                _isTask = value;
                OnPropertyChanged();
            }
        }

        public bool IsClosed
        {
            get => _isClosed;
            set
            {
                if (value == _isClosed) return;
                _isClosed = value;
                OnPropertyChanged();

                // Refreshed is still false while the first Refresh runs. The IsClosed value set
                // there only loads state and never saves. Later changes made from the list do
                // save.
                if (Refreshed && _onEdit != null)
                {
                    if (Item is VelririxTask task)
                    {
                        // Tracking starts only if it is not already on, which keeps any changes
                        // already being tracked on the task.
                        if (!task.IsChangeTrackingEnabled())
                        {
                            task.BeginChangeTracking();
                        }

                        task.SetClosed(_isClosed);

                        _onEdit(task);
                    }
                }
            }
        }

        protected sealed override async Task Refresh()
        {
            // Activity types not listed here leave the title empty.
            switch (Item)
            {
                case VelririxNote note:
                    Title.Left = note.GetSubject();
                    Title.Right = CxListItemVm.GetFriendlyDateString(note.GetTimestamp());
                    IconKey = "IconContactNote";
                    break;
                case VelririxLog log:
                    Title.Left = log.GetSubject();
                    Title.Right = CxListItemVm.GetFriendlyDateString(log.GetTimestamp());
                    IconKey = "IconContactLog";
                    break;
                case VelririxTask task:
                    // The subject field is used when it holds a string; otherwise the "Title"
                    // value is tried.
                    Title.Left = (task.GetValue(SharedConstants.FIELD_SUBJECT) as string) ?? (task.GetValue("Title") as string);
                    Title.Right = CxListItemVm.GetFriendlyDateString(task.GetTimestamp());
                    // Only a result of exactly true counts as closed; false or null leaves the
                    // task open.
                    IsClosed = task.IsClose() == true;
                    break;
                case VelririxOriginalEvent @event:
                    Title.Left = @event.GetSubject();
                    // The event start is converted to universal time before formatting. A missing
                    // start gives no date text.
                    Title.Right = CxListItemVm.GetFriendlyDateString(@event.StartAt()?.ToUniversalTime());
                    IconKey = "IconContactEvent";
                    break;
            }
        }
    }
}
