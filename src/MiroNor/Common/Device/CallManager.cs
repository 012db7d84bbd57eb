/*
 * Lazily created shared ICallManager whose answer attempt returns TaskEx.False and which never
 * raises CallStateChanged. Default can be replaced.
 */
using System;
using System.Threading.Tasks;

using MiroNor.Common.Extensions;

namespace MiroNor.Common.Device
{
  public sealed class CallManager : ICallManager, IDisposable
  {
    private static ICallManager _callManager;

    private CallManager()
    {
    }

    public static ICallManager Default
    {
      get => _callManager ?? (_callManager = new CallManager());
      // Assigning null makes the next read create a fresh CallManager.
      set => _callManager = value;
    }

    public event Action<ICallInfo> CallStateChanged;

    public Task<bool> TryAnswerRingingCall(bool onSpeaker)
    {
      return TaskEx.False;
    }

    public void Dispose()
    {
    }
  }
}
