/*
 * Orders list items by their object's SortKey, case-insensitively under the invariant culture; an
 * item with no object or an empty key sorts before all keyed items and ties with other such items.
 */
using System;
using System.Collections.Generic;
using ViewModel.Lists.ListItems;

namespace ViewModel.Lists
{
    public class CxCustomAlphaComparer : IComparer<CxCustomListItemVm>
    {
        public int Compare(CxCustomListItemVm x, CxCustomListItemVm y)
        {
            if (string.IsNullOrEmpty(x?.Amo?.SortKey))
            {
                return string.IsNullOrEmpty(y?.Amo?.SortKey) ? 0 : -1;
            }
            if (string.IsNullOrEmpty(y?.Amo?.SortKey))
            {
                return 1;
            }
            return string.Compare(x.Amo.SortKey, y.Amo.SortKey, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
