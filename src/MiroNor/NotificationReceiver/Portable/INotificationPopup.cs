using System;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.NotificationReceiver.Portable.Data;

namespace MiroNor.NotificationReceiver.Portable
{
	/// <summary>
	/// The alert that shows one notification and its buttons.
	/// </summary>
	public interface INotificationPopup
	{
		/// <summary>
		/// The notification timed out while shown.
		/// </summary>
		event Action Expired;

		/// <summary>A button was pressed: the notification id and the button's text.</summary>
		event Action<Guid, string> Replied;

		/// <summary>
		/// Raised once the device has been unlocked, when Show was asked to require it.
		/// </summary>
		event Action Unlocked;

		event Action Dismissed;

		/// <summary>
		/// The notification last given to SetNotification.
		/// </summary>
		INotification Notification { get; }

		void SetNotification(INotification notification);

		/// <summary>Shows the alert; the task ends when the alert closes or <paramref name="token"/> is cancelled.</summary>
		Task Show(bool requireUnlock, CancellationToken token);
	}
}
