/*
 * Orders opportunity list items by close date and then by title, both ascending; the reverse
 * comparer passes its arguments swapped to give descending order.
 */
using Shared;
using Shared.Salesflow;
using System.Collections.Generic;
using ViewModel.Lists.ListItems;

namespace ViewModel.Lists
{
    public class CxOpportunityListComparer : IComparer<CxOpportunityListItemVm>
    {
        public int Compare(CxOpportunityListItemVm x, CxOpportunityListItemVm y)
        {
            // Items with the same record Id are equal, and items without a close date sort before
            // dated ones.
            if (x?.Amo.Id == y?.Amo.Id)
            {
                return 0;
            }
            if (x?.CloseDateNumber.HasValue != true)
            {
                return y?.CloseDateNumber.HasValue != true ? 0 : -1;
            }
            if (y?.CloseDateNumber.HasValue != true)
            {
                return 1;
            }

            // Sort first by date.
            var compare = x.CloseDateNumber.Value.CompareTo(y.CloseDateNumber.Value);

            if (compare != 0)
            {
                return compare;
            }

            // Then sort by name.
            compare = (x.Title.Left ?? "").CompareTo(y.Title.Left ?? "");

            if (compare != 0)
            {
                return compare;
            }

            // When both date and title tie, 1 is returned, so two items with different Ids never
            // compare equal; null titles count as empty strings.
            return 1;
        }
    }

    public class CxOpportunityListReverseComparer : IComparer<CxOpportunityListItemVm>
    {
        private CxOpportunityListComparer _comparer;

        public CxOpportunityListReverseComparer()
        {
            _comparer = new CxOpportunityListComparer();
        }

        public int Compare(CxOpportunityListItemVm x, CxOpportunityListItemVm y)
        {
            return _comparer.Compare(y, x);
        }
    }
}
