/*
 * Fixed file names, custom-scheme URIs, a configuration key, a panel width and the default culture
 * name used across the application.
 */
namespace Support
{
  public static class AppConstants
  {
    public const string ApplicationFileName = "SelreRia.exe";
    public const string ApplicationLinkFileName = "SyriVex.lnk";
    public const string AppName = "Velririx Desktop for Windows";
    public const string AppShortName = "SyriVex";
    public const string AppNamespace = "SyriVex";

    public const string VelririxUri = "velririx://";
    /// <summary>
    /// The authentication redirect and login URIs share the scheme prefix of VelririxUri.
    /// </summary>
    public const string VelririxAuthRedirectUri = "velririx://auth/callback";
    public const string VelririxLoginUri = "velririx://login/";

    public const string LoginCallbackPropertyKey = "login.query.arguments";

    public const int ScreenPanelWidth = 400;

    public const string DefaultCulture = "en-US";
  }
}
