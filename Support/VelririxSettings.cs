namespace Support
{
  /// <summary>
  /// Build-time settings of the program.
  /// </summary>
  public static class VelririxSettings
  {
    /// <summary>
    /// Consts copy MasterAssemblyInfo's values into each caller at compile time, so a new build
    /// number needs those callers rebuilt.
    /// </summary>
    public const string BuildNumber = MasterAssemblyInfo.BuildNumber;
    public const string ApplicationVersion = MasterAssemblyInfo.AssemblyVersion;

    /// <summary>The sign-in site; its /auth/error page explains a failed sign-in.</summary>
    public const string AuthHostUrl = "https://auth-portal.example";

    /// <summary>The Segment write key; none is configured, so analytics stay off unless the user enables them.</summary>
    public const string SegmentWriteKey = "";
    public const bool SegmentForceEnabled = false;
  }
}
