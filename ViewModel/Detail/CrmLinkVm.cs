using System.Windows.Input;

namespace ViewModel.Detail
{
    /// <summary>
    /// The link of a detail screen to the record in the CRM's web pages.
    /// </summary>
    public class CrmLinkVm : VmBase
    {
        private ICommand _cmdOpen;

        /// <summary>
        /// Creates the link.
        /// </summary>
        /// <param name="url">The record's page in the CRM.</param>
        /// <param name="isEnabled">Whether the record is in the CRM, so that the link can be opened.</param>
        public CrmLinkVm(string url, bool isEnabled)
        {
            // The URL is stored as given; nothing here checks it against isEnabled.
            Url = url;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// The record's page in the CRM.
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Whether the link can be opened.
        /// </summary>
        public bool IsEnabled { get; }

        /// <summary>
        /// Opens the link; the detail screen sets it.
        /// </summary>
        public ICommand CmdOpen
        {
            get => _cmdOpen;
            set
            {
                // Assigning the same command again raises no PropertyChanged.
                if (Equals(value, _cmdOpen))
                {
                    return;
                }

                _cmdOpen = value;
                OnPropertyChanged(nameof(CmdOpen));
            }
        }
    }
}
