namespace MiroNor.Common.Device
{
  /// <summary>
  /// The hardware buttons of a device.
  /// </summary>
  public enum ButtonType
  {
    /// <summary>
    /// A pattern matches only actions with its own button.
    /// </summary>
    Green,
    Red,
    Yellow,
    PTT,
    SOS,
    HeadsetHook,
  }
}
