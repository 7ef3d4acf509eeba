/*
 * Shows an opportunity as a list row. The title has the name on the left and the close date on the
 * right, the amount goes to the right subtitle, and rows are grouped by the close date's month and
 * year. Refresh fills the left subtitle with the account name, or with Division__s when the row is
 * shown in the master context.
 */
using System;
using System.Globalization;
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
    public class CxOpportunityListItemVm : CxListItemVm<CxOpportunity>
    {
        protected static string[] Fields = {"AccountId.Name"};
        protected static string[] MasterFields = {"Division__s"};

        /// <inheritdoc />
        public CxOpportunityListItemVm(CxOpportunity data, Func<string, MetadataObject> metadataProvider,
            Func<AmoReference, Task<CruxObject>> loader, Action<AmoReference> onSelect, bool masterContext = false,
            bool isAutoSelect = false) : base(data, metadataProvider, loader, onSelect, isAutoSelect)
        {
            MasterContext = masterContext;
            SetDisplayFields();
        }

        /// <summary>
        ///     Gets a value indicating whether the display of this dlist tiem should be modified for the master context.
        /// </summary>
        public bool MasterContext { get; }

        /// <summary>
        ///     Gets the value of the close date field as a <see cref="CrmDate"/> number.
        /// </summary>
        public long? CloseDateNumber { get; private set; }

        /// <inheritdoc />
        protected override async Task Refresh()
        {
            // The field list is chosen by MasterContext, and First returns the first non-empty
            // value from it.
            SubTitle.Left = await First(MasterContext ? MasterFields : Fields);
        }

        private void SetDisplayFields()
        {
            string n           = Amo.GetValue("Name", "string")?.ToString();
            decimal? amount    = (decimal?)Amo.GetValue("Amount", "currency");
            // The close date is stored as an integer and converted through CrmDate. When that
            // gives no date, the right title and Group are both null. The amount is formatted with
            // US "C2" whatever the current culture is.
            CloseDateNumber    = (long?)Amo.GetValue("CloseDate", "int");
            DateTime? closeDate = new CrmDate(CloseDateNumber).ToDateTime();
            Title.Left         = n;
            Title.Right        = closeDate?.ToString("MMM dd, yyyy");
            SubTitle.Right = amount?.ToString("C2", new CultureInfo("en-US"));
            Group          = closeDate?.ToString("MMMM yyyy");
        }
    }
}
