/*
 * Shows one contact-like object (a person, lead or company) as a list row, built on
 * CxListItemVm<CxContact>. The constructor copies the type and favorite flags from Amo, then sets
 * the title, initials and group. Refresh fills the left subtitle with the first non-empty value
 * from a field list chosen by type, where a dotted key is followed through a reference.
 * GetInitials is static and is also used by the user list row.
 */
using System;
using Shared;
using Shared.Constants;
using Shared.Metadata;
using Shared.Models.Concrete;
using Shared.Models.Abstract;
using System.Threading.Tasks;
using Shared.Models;

namespace ViewModel.Lists.ListItems
{
    /// <inheritdoc />
    public class CxContactListItemVm : CxListItemVm<CxContact>
    {
        /// <summary>
        /// Each array is a list of candidates that First tries in order, keeping the first
        /// non-empty value. "AccountId.Name" loads the referenced account and reads its Name.
        /// </summary>
        private static readonly string[] LeadFields = {"Company", "Title"};
        private static readonly string[] ContactFields = {"AccountId.Name", "Company", "Title"};
        private static readonly string[] DeviceFields = {"Company", "Title"};

        /// <summary>
        /// Gets access to various services.
        /// </summary>
        public IServiceInteractions ServiceInteractions { get; }

        /// <inheritdoc />
        public CxContactListItemVm(CxContact data, IServiceInteractions serviceInteractions, Func<string, MetadataObject> metadataProvider,
            Func<AmoReference, Task<CruxObject>> loader, Action<AmoReference> onSelect,
            bool isAutoSelect = false) : base(data, metadataProvider, loader, onSelect, isAutoSelect)
        {
            ServiceInteractions = serviceInteractions;
            HasIcon = true;
            SetDisplayFields();
        }

        private void SetDisplayFields()
        {
            IsMerged     = Amo.IsMerged;
            IsFavorite   = Amo.IsFavorite;
            IsPerson     = Amo.IsPerson;
            IsLead       = Amo.IsLead;
            IsCompany    = Amo.IsCompany;
            // Name becomes the title for every kind of record. Companies keep it and are marked
            // Refreshed, which Update checks before it re-runs a refresh. Persons and leads
            // replace it with the trimmed first and last name; for example, a null first name and
            // "Lee" gives " Lee", which trims to "Lee". Only persons and leads get initials.
            string s     = Title.Left = ResolveValue(Amo, "Name", "string");
            if (IsCompany)
            {
                Title.Left = s;
                Refreshed  = true;
            }
            else if (IsLead || IsPerson)
            {
                string firstName = ResolveValue(Amo, "FirstName", "string");
                string lastName  = ResolveValue(Amo, "LastName", "string");
                Title.Left       = (firstName + " " + lastName).Trim();
                Initials         = GetInitials(firstName, lastName);
            }
            Group = Amo.Section;
        }

        private string _initials;

        /// <summary>
        /// This setter, like the flag setters below, returns early when the value is unchanged, so
        /// no change notification is raised for the same value.
        /// </summary>
        public string Initials
        {
            get => _initials;
            set
            {
                if (value == _initials)
                {
                    return;
                }

                _initials = value;
                OnPropertyChanged(nameof(Initials));
            }
        }

        private bool _isPerson;

        public bool IsPerson
        {
            get => _isPerson;
            set
            {
                if (value == _isPerson)
                {
                    return;
                }

                _isPerson = value;
                OnPropertyChanged(nameof(IsPerson));
            }
        }

        private bool _isLead;

        public bool IsLead
        {
            get => _isLead;
            set
            {
                if (value == _isLead)
                {
                    return;
                }

                _isLead = value;
                OnPropertyChanged(nameof(IsLead));
            }
        }

        private bool _isCompany;

        public bool IsCompany
        {
            get => _isCompany;
            set
            {
                if (value == _isCompany)
                {
                    return;
                }

                _isCompany = value;
                OnPropertyChanged(nameof(IsCompany));
            }
        }

        private bool _isFavorite;

        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                if (value == _isFavorite)
                {
                    return;
                }

                _isFavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
            }
        }

        private bool _isMerged;

        public bool IsMerged
        {
            get => _isMerged;
            set
            {
                if (value == _isMerged)
                {
                    return;
                }

                _isMerged = value;
                OnPropertyChanged(nameof(IsMerged));
            }
        }

        /// <inheritdoc />
        protected override async Task Refresh()
        {
            // Leads use LeadFields. Persons use DeviceFields only when their source is found and
            // reports a device; an unknown source counts as not a device. Companies leave the
            // subtitle as it is.
            if (IsLead)
            {
                SubTitle.Left = await First(LeadFields);
            }
            else
            if (IsPerson)
            {
                bool? isDevice = ServiceInteractions.SourcesProvider.GetSourceById(Amo.Source)?.IsDevice();
                SubTitle.Left  = await First(isDevice == true ? DeviceFields : ContactFields);
            }

            // The favorite flag is read again on every refresh, so a change to Amo shows up in the
            // row.
            IsFavorite = Amo.IsFavorite;
        }

        /// <summary>
        ///     Gets the initials from the <paramref name="firstName"/> and <paramref name="lastName"/>.  If only
        ///     one of these names exists, take the first two letters of that name.
        /// </summary>
        /// <param name="firstName">The first name.</param>
        /// <param name="lastName">The last name.</param>
        /// <returns>The initials.</returns>
        public static string GetInitials(string firstName, string lastName)
        {
            // Gives up to two upper-cased leading characters of one name, or an empty string for a
            // null or empty name. For example, "bo" gives "BO" and "x" gives "X".
            string SingleStrInitials(string name)
            {
                if (string.IsNullOrEmpty(name))
                {
                    return string.Empty;
                }

                return name.Substring(0, name.Length >= 2 ? 2 : 1).ToUpperInvariant();
            }

            // Both names are trimmed first, so a name made only of spaces counts as missing. For
            // example, ("  ", "lee") gives "LE", and two missing names give an empty string.
            firstName = firstName?.Trim();
            lastName  = lastName?.Trim();
            if (string.IsNullOrEmpty(lastName))
            {
                // No last name, use the first
                // two characters of whatever we have.
                return SingleStrInitials(firstName);
            }

            if (string.IsNullOrEmpty(firstName))
            {
                // No first name, use the first
                // two characters of whatever we have.
                return SingleStrInitials(lastName);
            }

            // With both names present, the result is the first letter of each: ("ann", "lee")
            // gives "AL".
            return ($"{firstName[0]}{lastName[0]}").ToUpperInvariant();
        }
    }
}
