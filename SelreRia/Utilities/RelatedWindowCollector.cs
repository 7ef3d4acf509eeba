using System.Linq;
using System.Windows;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Looks at the program's windows: whether the user has the client window in front of them.
    /// </summary>
    public static class RelatedWindowCollector
    {
        /// <summary>
        /// Whether the client window is minimized, hidden or not there: then the server's calls are background syncs.
        /// </summary>
        public static bool IsVelririxWindowMinimizedOrClosed()
        {
            var application = Application.Current;
            // With no WPF application there is no window, so this case counts as closed.
            if (application == null)
            {
                return true;
            }

            // Application.Windows must be read on the UI thread, hence the Dispatcher call. Only
            // SyriVex windows that are visible and not minimized count as open.
            return application.Dispatcher.Invoke(() => !application.Windows.OfType<Velririx.SyriVex>()
                .Any(w => w.IsVisible && w.WindowState != WindowState.Minimized));
        }
    }
}
