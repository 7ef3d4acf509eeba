using System.Windows;

namespace Shared
{
    /// <summary>
    /// Dialog service.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Gets a dialog object for housing a ui control.
        /// </summary>
        /// <param name="title">dialog title.</param>
        /// <param name="viewModel">parent view model.</param>
        /// <param name="owner">parent window.</param>
        /// <param name="modal">shown modal?.</param>
        /// <returns>dialog object.</returns>
        DialogObject GetDialog(string title, object viewModel, bool modal, Window owner = null);
    }
}
