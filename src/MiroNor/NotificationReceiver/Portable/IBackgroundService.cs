using System;
using System.Threading.Tasks;
using MiroNor.Common.Device;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Portable
{
	/// <summary>
	/// The app's background work: notifications, device registration, volume and call state, connection alerts.
	/// </summary>
	public interface IBackgroundService
	{
		event Action<INotification> NotificationReceived;

		event Action<INotification> NotificationUpdated;

		/// <summary>
		/// The stored list changed, with no single notification to name.
		/// </summary>
		event Action NotificationListUpdated;

		/// <summary>
		/// A notification was completed, possibly on another device, or deleted.
		/// </summary>
		event Action<INotification> NotificationDismissed;

		/// <summary>
		/// Raised when the call state changes.
		/// </summary>
		event Action<ICallInfo> CallStatusChanged;

		/// <summary>A system notification (e.g. <see cref="Notification.RegistrationLostNotificationId"/>) must be shown.</summary>
		event Action<Guid> SystemNotificationAcquired;

		/// <summary>A system notification must be dismissed.</summary>
		event Action<Guid> SystemNotificationExpired;

		Task StartAsync();

		Task StopAsync();

		Task<INotification> GetNotificationAsync(Guid id);

		Task ReplyNotificationAsync(Guid notificationId, string replyWith);
	}
}
