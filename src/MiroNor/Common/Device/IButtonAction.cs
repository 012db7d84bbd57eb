namespace MiroNor.Common.Device
{
  /// <summary>
  /// Something done with a button.
  /// </summary>
  public interface IButtonAction
  {
    /// <summary>
    /// The button the action was done on.
    /// </summary>
    ButtonType Button { get; }
  }
}
