/*
 * Base class for notification rows, wrapping a NotificationItem. Id, type, timestamp and read
 * state are read through to the wrapped item, so setting IsRead changes the item itself.
 * Subclasses fill Title, SubTitle and Group. Selecting a row passes the row to the onSelected
 * callback.
 */
using System;
using Shared.Notification;
using System.Windows.Input;
using System.Windows;
using Shared;
using Shared.Models;
namespace ViewModel.Lists.ListItems
{
    public abstract class NotificationListItemVm : VmBase
    {
        private CxListRowVm _title;
        private CxListRowVm _subTitle;
        private ICommand _cmdSelect;

        public string Id => NotificationItem.Id;
        public NotificationItem NotificationItem { get; }

        protected NotificationListItemVm(NotificationItem notificationItem, Action<NotificationListItemVm> onSelected)
        {
            NotificationItem = notificationItem;
            Title = new CxListRowVm();
            SubTitle = new CxListRowVm();
            // With a null callback, selecting the row does nothing.
            CmdSelect = new RelayCommand(e => { onSelected?.Invoke(this); });
        }

        public string NotificationType => NotificationItem.NotificationType;


        public CxListRowVm Title
        {
            get => _title;
            set
            {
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

        public bool IsRead
        {
            get => NotificationItem.IsRead ;
            set
            {
                // The read flag is stored on the wrapped item, not in this row, so the item keeps
                // the state after the row is gone.
                if (value == NotificationItem.IsRead) return;
                NotificationItem.IsRead = value;
                OnPropertyChanged();
            }
        }

        public DateTime TimeStamp => NotificationItem.TimeStamp;

        /// <summary>
        /// The grouping label is set by subclasses.
        /// </summary>
        private string _group;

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
    }
}
