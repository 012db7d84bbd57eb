using System;
using System.Threading.Tasks;

namespace MiroNor.Common.Device
{
  /// <summary>
  /// Watches and answers phone calls.
  /// </summary>
  public interface ICallManager
  {
    /// <summary>
    /// Raised with the new state and participants each time the call state changes.
    /// </summary>
    event Action<ICallInfo> CallStateChanged;

    /// <summary>
    /// Answers the call that is ringing, if any; returns whether a call was answered.
    /// </summary>
    Task<bool> TryAnswerRingingCall(bool onSpeaker);
  }
}
