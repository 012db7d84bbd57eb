/*
 * A broadcast receiver under a fixed Java name that only logs a diagnostic when it receives a
 * broadcast; nothing is logged when ServiceLocator.Instance or the logging instance is null.
 */
using Android.Content;
using Android.Runtime;
using MiroNor.Common.Device;
using MiroNor.Common.Log;

namespace MiroNor.Common.Droid.Device
{
    [Register("mironor.common.droid.device.DummyBootReceiver")]
    public sealed class DummyBootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            ServiceLocator.Instance?.GetService<ILogging>().Instance?.Diagnostic("DummyBootReceiver - OnReceive");
        }
    }
}
