/*
 * Keeps a deprecated Notify that takes a plain notification plus a separate callback whose task
 * reports whether resolution succeeded.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Notifiers
{
    public interface ISnackBarNotifier : IResolvableNotifier
    {
        [Obsolete("Should be using the Notify from IResolvableNotifier")]
        void Notify(INotification notification, Func<Task<bool>> resolve);
    }
}
