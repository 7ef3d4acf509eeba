using Shared;

namespace ViewModel
{
    /// <summary>
    /// A navigation bar entry that leads to one root screen.
    /// </summary>
    public class AppNavItemVm : AppNavItemBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppNavItemVm"/> class.
        /// </summary>
        /// <param name="target">the screen the entry leads to.</param>
        public AppNavItemVm(AppNavigateEventData.NavigationTarget target)
        {
            // The target is fixed at construction. AppNavVm matches external navigation requests
            // against it to find the entry.
            Target = target;
        }

        /// <summary>
        /// Gets the screen the entry leads to.
        /// </summary>
        public AppNavigateEventData.NavigationTarget Target { get; }
    }
}
