using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Web;
using Microsoft.Win32;
using Support;

namespace SelreRia.Utilities
{
    /// <summary>
    /// The program's velririx:// links: the one it was started with, what each one asks for, and the URL protocol
    /// handler that makes Windows start the program for them.
    /// </summary>
    public static class ProtocolUtils
    {
        /// <summary>
        /// The text before the first ':' of VelririxUri, which is used as the registry key name.
        /// </summary>
        private static readonly string Scheme = AppConstants.VelririxUri.Substring(0, AppConstants.VelririxUri.IndexOf(':'));

        /// <summary>
        /// The velririx:// link on the program's command line, or null.
        /// </summary>
        public static string GetUrl()
        {
            // The first argument is the program's own path, so it is skipped. The match is
            // case-insensitive, and only the first matching argument is returned.
            return Environment.GetCommandLineArgs().Skip(1)
                .FirstOrDefault(x => x.StartsWith(AppConstants.VelririxUri, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether <paramref name="url"/> is a login link (velririx://login/?domain=...&amp;version=...).
        /// </summary>
        public static bool IsLogin(string url)
        {
            return IsLink(url, AppConstants.VelririxLoginUri);
        }

        /// <summary>
        /// Whether <paramref name="url"/> is the OAuth redirect (velririx://auth/callback?code=... or ?error=...).
        /// </summary>
        public static bool IsAuthCallback(string url)
        {
            return IsLink(url, AppConstants.VelririxAuthRedirectUri);
        }

        /// <summary>
        /// Whether <paramref name="url"/> opens the assistant (velririx://assistant), the bridge's navigate/assistant.
        /// </summary>
        public static bool IsAssistant(string url)
        {
            return IsLink(url, AppConstants.VelririxUri + "assistant");
        }

        /// <summary>
        /// The query parameters of <paramref name="url"/> (empty when it has none or isn't a link).
        /// </summary>
        public static NameValueCollection GetQueryParams(string url)
        {
            // A null or relative url yields an empty collection rather than an exception.
            return HttpUtility.ParseQueryString(Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Query : string.Empty);
        }

        /// <summary>
        /// Registers the running program as the handler of velririx:// links for the current user
        /// (HKCU\Software\Classes\velririx), as the installer does.
        /// </summary>
        public static void RegisterHandler()
        {
            try
            {
                var exe = Assembly.GetEntryAssembly().Location;
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Scheme))
                {
                    key.SetValue(string.Empty, "URL: " + Scheme + " Protocol");
                    // An empty "URL Protocol" value is what makes Windows treat the key as a URL
                    // scheme. Writing under HKCU needs no administrator rights.
                    key.SetValue("URL Protocol", string.Empty);
                    using (var icon = key.CreateSubKey("DefaultIcon"))
                    {
                        icon.SetValue(string.Empty, exe + ",1");
                    }

                    using (var command = key.CreateSubKey(@"shell\open\command"))
                    {
                        // %1 is quoted so that the whole link arrives as a single argument, which
                        // GetUrl then finds.
                        command.SetValue(string.Empty, "\"" + exe + "\" \"%1\"", RegistryValueKind.ExpandString);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so the program keeps starting.
                Logger.Create(typeof(ProtocolUtils)).Error("Failed to register the " + Scheme + " URL protocol handler", ex);
            }
        }

        private static bool IsLink(string url, string link)
        {
            var target = new Uri(link);
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && string.Equals(uri.Scheme, target.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(uri.Host, target.Host, StringComparison.OrdinalIgnoreCase)
                && string.Equals(uri.AbsolutePath.TrimEnd('/'), target.AbsolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
