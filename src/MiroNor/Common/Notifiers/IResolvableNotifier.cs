/*
 * Extends INotifier with resolvable notifications that can be posted, optionally scheduled, and
 * withdrawn.
 */
using System;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Notifiers
{
    public interface IResolvableNotifier : INotifier
    {
        [Obsolete("Use the overload with scheduled time")]
        void Notify(IResolvableNotification notification);

        /// <summary>
        /// A call passing only the notification binds to the obsolete overload above, since C#
        /// prefers a candidate needing no default arguments, so scheduledTime must be written out
        /// to reach this one.
        /// </summary>
        void Notify(IResolvableNotification notification, DateTime? scheduledTime = null);

        void Withdraw(IResolvableNotification notification);
    }
}
