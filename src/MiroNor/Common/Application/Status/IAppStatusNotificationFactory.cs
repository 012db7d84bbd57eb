/*
 * Declares an async factory that turns app status notification info items into one actionable
 * notification.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Application.Status
{
    public interface IAppStatusNotificationFactory
    {
        Task<IActionableNotification> GetNotificationAsync(IEnumerable<IAppStatusNotificationInfo> info);
    }
}
