/*
 * Old and new version strings, both settable and not validated.
 */
namespace Shared
{
    public class VersionInfo
    {
        public string OldVersion { get; set; }
        public string NewVersion { get; set; }
    }
}
