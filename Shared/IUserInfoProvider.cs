namespace Shared
{
    public interface IUserInfoProvider
    {
        /// <summary>
        /// Get-only, so consumers cannot replace the UserInfo through this interface.
        /// </summary>
        UserInfo UserInfo { get; }
    }
}
