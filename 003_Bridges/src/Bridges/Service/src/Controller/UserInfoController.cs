using HttpBridge;
using Shared;
using System.Web.Http;

namespace ServiceBridge
{
    public class UserInfoController
    {
        [Route("api/user")]
        [HttpGet]
        public UserInfo GetUserInfo()
        {
            return ServiceInteractions.UserInfoProvider.UserInfo;
        }
    }
}
