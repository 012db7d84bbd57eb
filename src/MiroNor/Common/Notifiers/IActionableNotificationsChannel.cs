/*
 * Declares a channel that registers templates and adds actionable notifications, shown by default
 * and optionally scheduled.
 */
using System;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Notifiers
{
    public interface IActionableNotificationsChannel : INotificationsChannel
    {
        void RegisterTemplate(IActionableNotificationTemplate template);
        void Add(IActionableNotification notification, bool show = true, DateTime? scheduledTime = null);
    }
}
