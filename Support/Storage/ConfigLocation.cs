namespace Support.Storage
{
  /// <summary>
  /// Members are numbered 0 to 2 by position; inserting one renumbers later ones.
  /// </summary>
  public enum ConfigLocation
  {
    Secured, // Stored as encrypted file
    UnSecured, // Named + Value pairs in generic section
    AppConfig, // Named + Value pairs in ApplicationSettings section
  }
}
