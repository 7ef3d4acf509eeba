/*
 * Shows a short preview of a related list inside a detail view, taken from a CxRelatedListVm. The
 * constructor copies the source's add label and add command, and wires the expand command to push
 * the full list onto the view-model stack. Refresh rebuilds View, HasItems and ShowExpand from the
 * source's Items, and must be called again whenever those items change.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ViewModel.Lists.ListItems;

namespace ViewModel.Detail
{
    public class CxRelatedPreviewVm : DetailItem
    {
        public CxRelatedPreviewVm(CxRelatedListVm sourceVm, int previewCount, IViewModelStack vmStack) : base("-", "-", sourceVm?.Title)
        {
            _previewCount = previewCount;
            SourceVm = sourceVm;
            VmStack = vmStack;
            // The label and command are read once here, and this class does not pick up later
            // changes to them on the source.
            AddLabel = SourceVm.AddLabel;
            CmdAdd = SourceVm.CmdAdd;
            // Expanding opens the same source view model rather than a copy, so the full list
            // shows the source's current Items.
            CmdExpand = new RelayCommand(x => VmStack.Push(SourceVm));

            // When the source has no Items yet, the preview keeps its default empty state until
            // Refresh is called.
            if (SourceVm?.Items == null) return;
            Refresh();
        }

        public CxRelatedListVm SourceVm { get; }
        public IViewModelStack VmStack { get; }

        private readonly int _previewCount;

        private bool _showExpand;

        public bool ShowExpand
        {
            get => _showExpand;
            set
            {
                if (value == _showExpand) return;
                _showExpand = value;
                OnPropertyChanged(nameof(ShowExpand));
            }
        }

        private ICommand _cmdExpand;

        public ICommand CmdExpand
        {
            get => _cmdExpand;
            set
            {
                if (Equals(value, _cmdExpand)) return;
                _cmdExpand = value;
                OnPropertyChanged(nameof(CmdExpand));
            }
        }

        private ICommand _cmdAdd;

        public ICommand CmdAdd
        {
            get => _cmdAdd;
            set
            {
                if (Equals(value, _cmdAdd)) return;
                _cmdAdd = value;
                OnPropertyChanged(nameof(CmdAdd));
            }
        }

        private string _addLabel;
        public string AddLabel
        {
            get => _addLabel;
            set
            {
                if (value == _addLabel) return;
                _addLabel = value;
                OnPropertyChanged(nameof(AddLabel));
            }
        }

        private bool _hasItems;

        public bool HasItems
        {
            get => _hasItems;
            set
            {
                if (value == _hasItems) return;
                _hasItems = value;
                OnPropertyChanged(nameof(HasItems));
            }
        }

        private string _noItemText;
        public string NoItemText
        {
            get => _noItemText;
            set
            {
                if (value == _noItemText) return;
                _noItemText = value;
                OnPropertyChanged(nameof(NoItemText));
            }
        }

        private CxListItemVm[] _view;

        public CxListItemVm[] View
        {
            get { return _view; }
            set
            {
                if (Equals(value, _view)) return;
                _view = value;
                OnPropertyChanged(nameof(View));
            }
        }
        
        public System.Action Updater { get; set; }

        public void Refresh()
        {
            if (SourceVm?.Items == null)
            {
                HasItems = false;
                ShowExpand = false;
                View = null;
                return;
            }

            HasItems = SourceVm.Items.Any();
            // A preview count of zero or less falls back to two items; for example, 5 items with a
            // count of 3 give a View of 3 items, and with a count of 0 they give 2.
            View = SourceVm.Items.Take(_previewCount <= 0 ? 2 : _previewCount).ToArray();
            // The expand flag compares against a fixed two, not the preview count: 3 items show it
            // and 2 items hide it.
            ShowExpand = SourceVm.Items.Length > 2;
        }        
    }
}
