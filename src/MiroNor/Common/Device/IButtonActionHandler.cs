using System;

namespace MiroNor.Common.Device
{
  /// <summary>
  /// Turns button presses and releases into matched <see cref="IButtonPattern"/>s.
  /// </summary>
  public interface IButtonActionHandler
  {
    /// <summary>
    /// Raised with the pattern once the presses and releases so far match it.
    /// </summary>
    event Action<IButtonPattern> PatternMatched;

    void OnUp(ButtonType button);

    void OnDown(ButtonType button);
  }
}
