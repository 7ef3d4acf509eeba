// Stand-in for the Microsoft.AppCenter.Crashes package, which NuGet doesn't serve here.
// A plain stand-in: it keeps the calls that the program makes and reports nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Crash and error reports.
    /// </summary>
    public static class Crashes
    {
        /// <summary>
        /// Reports a handled error: not sent anywhere.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
        }

        /// <summary>
        /// Turns crash reports on or off: nothing is sent either way.
        /// </summary>
        public static Task SetEnabledAsync(bool enabled)
        {
            return Task.CompletedTask;
        }
    }
}
