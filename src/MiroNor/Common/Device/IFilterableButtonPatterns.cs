using System;

namespace MiroNor.Common.Device
{
  /// <summary>
  /// A set of button patterns that is narrowed down by each applied action.
  /// </summary>
  public interface IFilterableButtonPatterns
  {
    /// <summary>
    /// Gets the number of patterns that still match.
    /// </summary>
    int Count { get; }

    /// <summary>
    /// Gets the hold duration from which on a press counts as a long press.
    /// </summary>
    TimeSpan LongPressInterval { get; }

    /// <summary>
    /// Applies a press of the button that was held for the given time.
    /// </summary>
    void Apply(ButtonType button, TimeSpan holdingTime);

    /// <summary>
    /// Applies a single action; patterns it does not fit drop out and Count falls. Once Count
    /// reaches zero, TryGet returns null until the set starts over.
    /// </summary>
    void Apply(IButtonAction action);

    /// <summary>
    /// Gets the pattern matched so far: true if exactly one pattern matches completely and no other can,
    /// false if the sequence may still go on (a complete match, if any, is given), null if nothing matches.
    /// </summary>
    bool? TryGet(out IButtonPattern pattern);

    /// <summary>
    /// Starts over with all patterns.
    /// </summary>
    void Reset();

    /// <summary>
    /// Makes the next applied action start over with all patterns.
    /// </summary>
    void NeedReset();
  }
}
