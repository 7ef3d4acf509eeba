using Shared;

namespace ViewModel
{
    /// <summary>
    /// A navigation bar entry that leads to the list of one custom object type.
    /// </summary>
    public class AppCustomListNavItem : AppNavItemBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppCustomListNavItem"/> class.
        /// </summary>
        /// <param name="objectType">the custom object type listed.</param>
        public AppCustomListNavItem(string objectType)
        {
            // ObjectType is what tells custom entries apart, since all of them share the
            // CustomList target. OnNavigate sends it as the event data.
            ObjectType = objectType;
        }

        /// <summary>
        /// Gets the custom object type listed.
        /// </summary>
        public string ObjectType { get; }

        /// <summary>
        /// Gets the screen the entry leads to.
        /// </summary>
        public AppNavigateEventData.NavigationTarget Target => AppNavigateEventData.NavigationTarget.CustomList;
    }
}
