/*
 * Orders list items by their object's SortNumber, treating a missing item, object or number as
 * zero.
 */
using System.Collections.Generic;
using ViewModel.Lists.ListItems;

namespace ViewModel.Lists
{
    public class CxCustomNumComparer : IComparer<CxCustomListItemVm>
    {
        public int Compare(CxCustomListItemVm x, CxCustomListItemVm y)
        {
            return decimal.Compare(x?.Amo?.SortNumber ?? default, y?.Amo?.SortNumber ?? default);
        }
    }
}
