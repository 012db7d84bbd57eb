using System;
using System.Threading.Tasks;
using MiroNor.Common.Log;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    internal static class NotificationReceivedExtensions
    {
        /// <summary>
        /// Hands a received notification to each handler in turn and waits for it; a failing handler is logged and skipped.
        /// </summary>
        public static async Task RaiseAsync(this Func<INotification, Task> handlers, INotification notification, ILogging logging, string sender)
        {
            // No subscribers means the event delegate is null, so there is nothing to raise.
            if (handlers == null)
                return;

            // Each subscriber is awaited one after another, so a subscriber sees a notification
            // only after the earlier ones have finished with it.
            foreach (Func<INotification, Task> handler in handlers.GetInvocationList())
            {
                try
                {
                    await handler(notification);
                }
                catch (Exception e)
                {
                    // A throwing subscriber does not stop the later ones.
                    logging.Diagnostic($"{sender} failed to hand over '{notification.OriginalMessage}': {e.Message}");
                }
            }
        }
    }
}
