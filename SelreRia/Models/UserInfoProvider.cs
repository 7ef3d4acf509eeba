/*
 * Supplies the current user's info from the service context, or null when no user is set.
 */
using Shared;

namespace SelreRia.Models
{
    public class UserInfoProvider : IUserInfoProvider
    {
        public UserInfo UserInfo => ServiceContext.Instance.User?.Info;
    }
}
