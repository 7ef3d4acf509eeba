namespace SelreRia
{
    /// <summary>
    /// Build-time settings of the service (App.OnStartup reads them before ServiceContext starts).
    /// </summary>
    public static class ServiceConfig
    {
        /// <summary>
        /// The App Center app secret that crash reporting starts with. None is configured: the App Center stand-in
        /// sends nothing, and a build that reports crashes sets its own secret here.
        /// </summary>
        public const string MyAppCenterClientId = "";
    }
}
