/*
 * Immutable snapshot of a call's state and participants; the params array is stored by reference,
 * not copied.
 */
using System.Collections.Generic;

namespace MiroNor.Common.Device
{
  public sealed class CallInfo : ICallInfo
  {
    public CallInfo(CallState state, params string[] participants)
    {
      State = state;
      Participants = participants;
    }

    public CallState State { get; }
    public IEnumerable<string> Participants { get; }
  }
}
