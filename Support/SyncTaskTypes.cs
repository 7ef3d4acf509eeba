namespace Support
{
  /// <summary>
  /// Undefined is 4, equal to the number of members before it.
  /// </summary>
  public enum SyncTaskTypes
  {
    Invalid = 0,
    Me,
    Trickle,
    Cuddle,

    // Must be last
    Undefined,
  }
}
