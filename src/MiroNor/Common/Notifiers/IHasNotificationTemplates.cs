/*
 * Declares a source of actionable notification templates for registration.
 */
using System.Collections.Generic;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Notifiers
{
    public interface IHasNotificationTemplates
    {
        IEnumerable<IActionableNotificationTemplate> GetTemplates();
    }
}
