namespace MiroNor.Common.Device
{
  /// <summary>
  /// The kind of network a device is connected to.
  /// </summary>
  public enum NetworkType
  {
    None,
    WiFi,
    Cellular,
    Ethernet,

    /// <summary>
    /// Aliases share the values above, so either spelling compares equal.
    /// </summary>
    Wifi = WiFi,
    MobileDevice = Cellular,
  }
}
