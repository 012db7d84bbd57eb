/*
 * Lets callers pass any sequence of status items, copies it to an array and leaves building the
 * concrete notification to subclasses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Notification;

namespace MiroNor.NotificationReceiver.Portable
{
	public abstract class AppStatusNotificationFactory : IAppStatusNotificationFactory
	{
		public async Task<IActionableNotification> GetNotificationAsync(IEnumerable<IAppStatusNotificationInfo> info)
		{
			// Copies the sequence into an array once, so the subclass and the notification both
			// see a fixed set of items.
			return await GetNotificationAsync(info.ToArray());
		}

		protected abstract Task<AppStatusNotification> GetNotificationAsync(IAppStatusNotificationInfo[] info);
	}
}
