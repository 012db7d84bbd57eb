/*
 * Declares a resolvable notifier that also registers templates and sends actionable notifications,
 * optionally at a scheduled time.
 */
using System;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Notifiers
{
    public interface IActionableNotifier : IResolvableNotifier
    {
        void RegisterTemplate(IActionableNotificationTemplate template);
        void Notify(IActionableNotification notification, DateTime? scheduledTime = null);
    }
}
