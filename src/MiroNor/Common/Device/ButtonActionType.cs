namespace MiroNor.Common.Device
{
  /// <summary>
  /// How a button was pressed.
  /// </summary>
  public enum ButtonActionType
  {
    Press,
    /// <summary>
    /// Chosen when the hold reaches LongPressInterval.
    /// </summary>
    LongPress,
  }
}
