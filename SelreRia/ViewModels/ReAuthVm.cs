namespace SelreRia.ViewModels
{
    /// <summary>
    /// Re-authorizing: the stored user's session expired, so the login page signs the same user in again and the
    /// program returns to LoggedIn with the user's data kept.
    /// </summary>
    public class ReAuthVm : SalesforceLoginVm
    {
        /// <summary>
        /// Creates the re-authorizing login page for the stored user.
        /// </summary>
        public ReAuthVm() : base(true)
        {
        }
    }
}
