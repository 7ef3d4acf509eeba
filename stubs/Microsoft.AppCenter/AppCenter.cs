// Stand-in for the Microsoft.AppCenter package (crash-report service), which NuGet doesn't serve here.
// A plain stand-in: it keeps the calls that the program makes (see Crashes.cs and Analytics.cs beside it) and sends nothing.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Entry point of the crash-report service.
    /// </summary>
    public static class AppCenter
    {
        /// <summary>
        /// Starts the given services: nothing to start here.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }

        /// <summary>
        /// Turns the service on or off: nothing is sent either way.
        /// </summary>
        public static Task SetEnabledAsync(bool enabled)
        {
            return Task.CompletedTask;
        }
    }
}
