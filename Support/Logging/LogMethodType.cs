namespace Support.Logging
{
  /// <summary>
  /// Writes one message of the given kind to the log; <see cref="Logging.Log"/> is the one the views hold.
  /// </summary>
  public delegate void LogMethodType(DebugMessageType type, string message);
}
