namespace MiroNor.Common.Device
{
  /// <summary>
  /// A sequence of actions on one button that triggers something.
  /// </summary>
  public interface IButtonPattern
  {
    /// <summary>
    /// Gets the number of actions in the sequence.
    /// </summary>
    int Length { get; }

    /// <summary>
    /// The one button that every action of the pattern must be done on.
    /// </summary>
    ButtonType Button { get; }

    /// <summary>
    /// Determines whether the given action fits the pattern (at the position it tells).
    /// </summary>
    bool IsMatch(IButtonAction action);
  }
}
