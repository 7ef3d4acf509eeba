/*
 * Builds a fixed-size window whose content and data context are the view model, so a data template
 * renders it, and returns it with a show action that nothing runs here.
 */
namespace Shared
{
    using System.Windows;

    /// <summary>
    /// Dialog service of the client window: a window that shows a view model through its data template.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <inheritdoc/>
        public DialogObject GetDialog(string title, object viewModel, bool modal, Window owner = null)
        {
            // Without an owner, the window centers on screen and appears in the taskbar; with one,
            // it centers on the owner instead.
            var window = new Window
            {
                Title = title,
                Content = viewModel,
                DataContext = viewModel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = owner == null,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            };

            if (owner != null)
            {
                window.Owner = owner;
            }

            return new DialogObject(window, () =>
            {
                // A modal show blocks until the window closes, while the other kind returns at
                // once.
                if (modal)
                {
                    window.ShowDialog();
                }
                else
                {
                    window.Show();
                }
            });
        }
    }
}
