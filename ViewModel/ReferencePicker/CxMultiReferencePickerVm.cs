using System;
using System.Collections.Generic;
using System.Linq;
using Shared;
using Shared.Formula;
using Shared.Metadata;
using Shared.Models;
using Shared.Models.Abstract;
using Shared.Salesflow;
using ViewModel.Lists.ListItems;

namespace ViewModel.ReferencePicker
{
    /// <summary>
    /// A reference picker where each selected item toggles in and out of the selection, which the confirm command hands back.
    /// </summary>
    public class CxMultiReferencePickerVm : CxReferencePickerVm
    {
        private readonly List<ReferenceObject> _selection;

        /// <summary>
        /// Initializes a new instance of the <see cref="CxMultiReferencePickerVm"/> class.
        /// </summary>
        /// <param name="division">division of the records listed.</param>
        /// <param name="serviceInteractions">service interactions.</param>
        /// <param name="vmStack">view model stack.</param>
        /// <param name="previousContext">salesflow context of the caller.</param>
        /// <param name="referenceableType">the types that can be picked, a tab each.</param>
        /// <param name="fieldName">the header, or null for the default.</param>
        /// <param name="filterConditions">lookup filter by type, or null.</param>
        /// <param name="formulaContext">the context the lookup filters are evaluated in.</param>
        /// <param name="currentlySelected">the selection to start from.</param>
        public CxMultiReferencePickerVm(string division, IServiceInteractions serviceInteractions, IViewModelStack vmStack,
            SalesflowContext previousContext, IEnumerable<string> referenceableType, string fieldName,
            Dictionary<string, ReferenceFilterNode> filterConditions, FormulaFieldContext formulaContext,
            IReadOnlyCollection<ReferenceObject> currentlySelected)
            : base(division, serviceInteractions, vmStack, previousContext, referenceableType, fieldName, filterConditions, formulaContext, currentlySelected)
        {
            // ToList makes a copy, so toggling items never changes the caller's collection; a null
            // start gives an empty selection.
            _selection = currentlySelected?.ToList() ?? new List<ReferenceObject>();
            AllowMultiSelect = true;
            // Confirm hands back the whole selection, including items picked on other tabs.
            CmdConfirm = new RelayCommand(x =>
            {
                // Unlink runs before the callback, so the commands are cleared and the search
                // stream is disposed before the caller reacts.
                Unlink();
                NotifyCloseMultipleItems?.Invoke(_selection);
            });

            // cancel closes with no selection; a record created from the picker joins the selection and closes it
            NotifyClose = bundle =>
            {
                if (bundle?.ReferenceObject != null)
                {
                    _selection.Add(bundle.ReferenceObject);
                }

                // A bundle without a ReferenceObject still closes with the current selection; only
                // a null bundle means cancel.
                NotifyCloseMultipleItems?.Invoke(bundle == null ? null : _selection);
            };
        }

        /// <summary>
        /// Gets or sets what is told the selection when the picker closes: null when cancelled.
        /// </summary>
        public Action<List<ReferenceObject>> NotifyCloseMultipleItems { get; set; }

        /// <inheritdoc />
        protected override void ItemSelected(CruxObject amo)
        {
            // Filter is read once, so the check and the toggle both apply to the same tab.
            var filter = Filter;
            if (amo == null || filter == null)
            {
                return;
            }

            var reference = ConvertToReferenceObject(amo);
            // The direction comes from the tab's selected ids, not from _selection; a second pick
            // of the same record deselects it.
            var selected = !filter.SelectedIds.Contains(amo.Id);
            if (selected)
            {
                filter.Select(amo.Id);
                _selection.Add(reference);
            }
            else
            {
                filter.DeSelect(amo.Id);
                // This matches on type and identifier because ConvertToReferenceObject builds a
                // new instance on every call.
                _selection.RemoveAll(x => x.GetReferenceObjectType() == reference.GetReferenceObjectType() && x.GetIdentifier() == reference.GetIdentifier());
            }

            // Search results hold their own item view models, separate from the tab's items, so
            // the row shown there is updated here as well.
            var found = (SearchResults?.Data as IEnumerable<CxListItemVm>)?.FirstOrDefault(x => x.Id == amo.Id);
            if (found != null)
            {
                found.IsSelected = selected;
            }
        }
    }
}
