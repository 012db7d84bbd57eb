using System;
using Android.OS;
using MiroNor.Common.Application.Threading;

namespace MiroNor.Common.Droid.Application.Threading
{
  public class UIThread : IUIThread
  {
    /// <summary>
    /// Queues the action on the main looper and returns before it runs, even from the UI thread.
    /// </summary>
    public void Run(Action action)
    {
      using var handler = new Handler(Looper.MainLooper);

      // We can also use RunOnUiThread function but it need implicit cast to Activity
      // Using a handler is guaranteed to always work
      handler.Post(action);
    }
  }
}
