/*
 * Takes log entries over HTTP POST and sends each one to a logger chosen by domain and name. The
 * level and method come from the route, and the message and an optional exception come from the
 * JSON body.
 */
using System.Web.Http;
using static ServiceBridge.HttpBridge;
using Shared;

namespace ServiceBridge
{
    public class LogController : ApiController
    {
        public class LogData
        {
            public string Data { set; get; }
            public System.Exception Error { set; get; }
        }

        [Route("api/log/{level}/{domain}/{name}/{method}")]
        [HttpPost]
        public void Log(string domain, string name, string method, string level, [FromBody] LogData data)
        {
            IVelririxLogger logger = ServiceInteractions.GetHttpLogger(domain, name);
            // Levels are matched exactly and case-sensitively, so "debug" or "WARN" matches no
            // case: nothing is logged and the request still succeeds.
            switch(level)
            {
                case "DEBUG":
                    logger.Debug(data.Data, method);
                    break;
                case "TRACE":
                    logger.Trace(data.Data, method);
                    break;
                case "INFO":
                    logger.Info(data.Data, method);
                    break;
                case "ERROR":
                    // ERROR is the only level that passes the exception from the body on to the
                    // logger.
                    logger.Error(data.Data, data.Error, method);
                    break;
            }
        }
    }
}
