/*
 * Settable user profile record holding ids, name parts, email, division, profile name and a
 * per-user data folder path, with no validation.
 */
namespace Shared
{
    public class UserInfo
    {
        public string UserId { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string UserDataFolderPath { get; set; }
        public string Division { get; set; }
        public string ProfileName { get; set; }
    }
}
