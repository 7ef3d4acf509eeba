/*
 * Turns a record's sync status and CRM source into a display text and an icon resource key for
 * binding. Both are read from static tables keyed on the (status, CRM) pair, and the text is
 * formatted with the company name given to the constructor. Setting Status or Crm also raises
 * change notifications for the derived StrStatus and StatusIconKey, so bound views refresh both.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using static Shared.Models.CoreModel.Enums;

namespace ViewModel.Detail
{
    /// <summary>View Model class for <see cref="Shared.Models.CoreModel.Enums.RecordSyncStatus"/>.</summary>
    public class SyncStatusVm : VmBase
    {
        /// <summary>
        /// Starts as Unknown, which maps to empty text and no icon for every CRM in the tables.
        /// </summary>
        private RecordSyncStatus _status = RecordSyncStatus.Unknown;
        private string _lastSyncAt = string.Empty;
        private readonly string _companyName;
        /// <summary>
        /// Holds the enum's default value until Crm is set.
        /// </summary>
        private EnumCrm _crm;

        /// <summary>
        /// Covers all twelve pairs of four statuses and three CRM values, and only the Salesforce
        /// pairs other than Unknown have text. Tuple keys compare by their component values, so a
        /// freshly built tuple finds its entry. The localized strings are fetched once, when the
        /// static fields are initialized.
        /// </summary>
        private static readonly ImmutableDictionary<Tuple<RecordSyncStatus, EnumCrm>, string> DicStatus = new Dictionary<Tuple<RecordSyncStatus, EnumCrm>, string>
        {
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Broken, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Broken, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Broken, EnumCrm.Salesforce), Utils.GetLocalizedString("StrSyncToSfFailed") },

            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Unknown, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Unknown, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Unknown, EnumCrm.Salesforce), string.Empty },

            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.LocalChange, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.LocalChange, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.LocalChange, EnumCrm.Salesforce), Utils.GetLocalizedString("StrPendingSyncToSf") },

            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Synced, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Synced, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Synced, EnumCrm.Salesforce), Utils.GetLocalizedString("StrSyncedWithSf") }
        }.ToImmutableDictionary();

        /// <summary>
        /// Uses the same twelve keys as DicStatus, with icon resource keys exactly where DicStatus
        /// has text. A pair missing from either table makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly ImmutableDictionary<Tuple<RecordSyncStatus, EnumCrm>, string> DicStatusIconKey = new Dictionary<Tuple<RecordSyncStatus, EnumCrm>, string>
        {
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Broken, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Broken, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Broken, EnumCrm.Salesforce), "IconSyncErrorSf" },

            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Unknown, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Unknown, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Unknown, EnumCrm.Salesforce), string.Empty },

            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.LocalChange, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.LocalChange, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.LocalChange, EnumCrm.Salesforce), "IconSyncPendingSf" },

            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Synced, EnumCrm.None), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Synced, EnumCrm.EvleVex), string.Empty },
            { new Tuple<RecordSyncStatus, EnumCrm>(RecordSyncStatus.Synced, EnumCrm.Salesforce), "IconSyncSuccessSf" }
        }.ToImmutableDictionary();

        /// <summary>Initializes with the value set to Unknown.</summary>
        /// <param name="companyName">The company name.</param>
        public SyncStatusVm(string companyName) => this._companyName = companyName;

        /// <summary>Gets or set the status of the record.</summary>
        public RecordSyncStatus Status
        {
            get => _status;
            set
            {
                if (Equals(this._status, value)) return;
                if (this._status != RecordSyncStatus.Synced ||
                    this._status != RecordSyncStatus.LocalChange ||
                    this._status != RecordSyncStatus.Broken)
                {
                    this._status = RecordSyncStatus.Unknown;
                }

                _status = value;
                OnPropertyChanged(nameof(Status));
                // StrStatus uses the DicStatus text as a format string with the company name as
                // its argument. For example, (Synced, Salesforce) gives the StrSyncedWithSf text
                // with the company name in any {0} placeholder, while an empty entry gives an
                // empty string.
                OnPropertyChanged(nameof(StrStatus));
                OnPropertyChanged(nameof(StatusIconKey));
            }
        }

        /// <summary>Gets or set the crm source.</summary>
        public EnumCrm Crm
        {
            get => _crm;
            set
            {
                if (Equals(this._crm, value)) return;
                _crm = value;
                // Both derived properties also depend on Crm, so they are notified here as well.
                OnPropertyChanged(nameof(Crm));
                OnPropertyChanged(nameof(StrStatus));
                OnPropertyChanged(nameof(StatusIconKey));
            }
        }

        /// <summary>Gets the localizable string for representing the status.</summary>
        public string StrStatus => String.Format(DicStatus[new Tuple<RecordSyncStatus, EnumCrm>(Status, Crm)], _companyName);

        /// <summary>Gets the usable resource key for the sync status icon.</summary>
        public string StatusIconKey => DicStatusIconKey[new Tuple<RecordSyncStatus, EnumCrm>(Status, Crm)];

        /// <summary>Gets or set the date and time of the last sync.</summary>
        public string LastSyncAt
        {
            get => _lastSyncAt;
            set
            {
                // Compares by string content, so setting the same text again raises no
                // notification.
                if (this._lastSyncAt.Equals(value)) return;
                this._lastSyncAt = value;
                OnPropertyChanged(nameof(LastSyncAt));
            }
        }
    }
}
