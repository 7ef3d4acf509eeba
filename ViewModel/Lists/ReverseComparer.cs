/*
 * Reverses another comparer's order by calling it with the arguments swapped; for example,
 * wrapping the numeric comparer puts the highest numbers first.
 */
using System.Collections.Generic;
using ViewModel.Lists.ListItems;

namespace ViewModel.Lists
{
    public class ReverseComparer : IComparer<CxCustomListItemVm>
    {
        private readonly IComparer<CxCustomListItemVm> _original;

        public ReverseComparer(IComparer<CxCustomListItemVm> original)
        {
            this._original = original;
        }

        public int Compare(CxCustomListItemVm x, CxCustomListItemVm y)
        {
            return this._original.Compare(y, x);
        }
    }
}
