using System.Collections.Generic;

namespace MiroNor.Common.Device
{
  /// <summary>
  /// The state of the phone and the numbers taking part in the call.
  /// </summary>
  public interface ICallInfo
  {
    CallState State { get; }

    /// <summary>
    /// Numbers of the parties in the call; more than one can be listed.
    /// </summary>
    IEnumerable<string> Participants { get; }
  }
}
