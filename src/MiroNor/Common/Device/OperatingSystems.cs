namespace MiroNor.Common.Device
{
  /// <summary>
  /// The platforms an application or setting is for; the names are sent to the servers.
  /// </summary>
  public enum OperatingSystems
  {
    /// <summary>
    /// Default value. Renaming a member changes the name the servers receive.
    /// </summary>
    Unknown,

    /// <summary>Any platform (cross-platform applications).</summary>
    Any,
    Windows,
    Linux,
    MacOS,
    Android,
  }
}
