/*
 * Turns an object's sync status into the flags, localized message and icon that a detail view uses
 * to show sync state. The constructor maps the status once and fills the company name into a
 * resource string. SetStatusError can later force the error state. Messages and icons both come
 * from application resources looked up by key.
 */
using System;
using System.Windows;
using Shared;
using Shared.Metadata;
using Shared.Models.Abstract;
using Shared.Models.ActivityItem;
using Shared.Models.Concrete;
using Shared.Repos;

namespace ViewModel.Detail
{
    public class CxSyncStatusVm : VmBase
    {
        private readonly string _company;

        public CxSyncStatusVm(bool show, CruxObject amo, string company)
        {
            _company = company;
            Show = show;
            // A hidden status sets nothing else and never reads amo, so all flags stay false and
            // Message and Icon stay null.
            if (!show) return;

            // Matching is exact and case-sensitive: only "Success" and "Error" are recognized, and
            // any other value, null included, is shown as pending.
            switch (amo.SyncStatus)
            {
                case "Success":
                    IsSuccess = true;
                    Message = string.Format(GetString("StrSyncedWithSf"), company);
                    Icon = Application.Current.Resources["IconSyncSuccessSf"];
                    break;
                case "Error":
                    IsError = true;
                    Message = string.Format(GetString("StrSyncToSfFailed"), company);
                    Icon = Application.Current.Resources["IconSyncErrorSf"];
                    break;
                default:
                    IsPending = true;
                    Message = string.Format(GetString("StrPendingSyncToSf"), company);
                    Icon = Application.Current.Resources["IconSyncPendingSf"];
                    break;
            }
        }

        /// <summary>
        /// Clears the other two flags, so only IsError is true afterwards; Show is left unchanged,
        /// so a hidden status stays hidden.
        /// </summary>
        public void SetStatusError()
        {
            IsSuccess = false;
            IsPending = false;
            IsError = true;
            Message = string.Format(GetString("StrSyncToSfFailed"), _company);
            Icon = Application.Current.Resources["IconSyncErrorSf"];
        }

        /// <summary>
        /// Returns null when the key is missing from the resources; otherwise the resource's string
        /// form is used as a format with one placeholder for the company.
        /// </summary>
        private static string GetString(string key) => Application.Current.Resources[key]?.ToString();

        private bool _show;

        public bool Show
        {
            get => _show;
            set
            {
                if (value == _show) return;
                _show = value;
                OnPropertyChanged(nameof(Show));
            }
        }

        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                if (value == _message) return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private bool _isSuccess;

        public bool IsSuccess
        {
            get => _isSuccess;
            set
            {
                if (value == _isSuccess) return;
                _isSuccess = value;
                OnPropertyChanged(nameof(IsSuccess));
            }
        }

        private bool _isPending;

        public bool IsPending
        {
            get => _isPending;
            set
            {
                if (value == _isPending) return;
                _isPending = value;
                OnPropertyChanged(nameof(IsPending));
            }
        }

        private bool _isError;

        public bool IsError
        {
            get => _isError;
            set
            {
                if (value == _isError) return;
                _isError = value;
                OnPropertyChanged(nameof(IsError));
            }
        }

        private Object _icon;

        public Object Icon
        {
            get => _icon;
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }
    }
}
