/*
 * Returns the current user's information from UserInfoProvider on GET api/user.
 */
using static ServiceBridge.HttpBridge;
using Shared;
using System.Web.Http;

namespace ServiceBridge
{
    public class UserInfoController : ApiController
    {
        [Route("api/user")]
        [HttpGet]
        public UserInfo GetUserInfo()
        {
            return ServiceInteractions.UserInfoProvider.UserInfo;
        }
    }
}
