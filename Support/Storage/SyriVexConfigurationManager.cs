namespace Support.Storage
{
  /// <summary>
  /// The signed-in user's identity and the analytics switch, as the tray, the title bar and analytics read them.
  /// </summary>
  public static class SyriVexConfigurationManager
  {
    public static string ApplicationTitle => AppConstants.AppName;
    public static string DeviceId { get; set; }
    public static string UserId { get; set; }
    public static string Username { get; set; }
    public static string FirstName { get; set; }
    public static bool SegmentEnabled { get; set; }

    /// <summary>Forgets the signed-in user.</summary>
    public static void ClearCredentialInformation()
    {
      // DeviceId and SegmentEnabled stay set; only the user's identity is cleared.
      UserId = null;
      Username = null;
      FirstName = null;
    }
  }
}
