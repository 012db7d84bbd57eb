/*
 * Supplies the Android status notification: GetNotificationAsync wraps the given status infos and
 * the base settings in a StatusNotification and returns it as an already completed task, with no
 * work done asynchronously. StatusNotification adds nothing to AppStatusNotification.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Configuration;
using MiroNor.NotificationReceiver.Portable;

namespace MiroNor.NotificationReceiver.Droid
{
	/// <summary>
	/// Makes the app's status notification (pause state and server connection) from the status infos.
	/// </summary>
	internal sealed class StatusNotificationFactory : AppStatusNotificationFactory
	{
		private readonly IBaseSettings _baseSettings;

		public StatusNotificationFactory([NotNull] IBaseSettings baseSettings)
		{
			// A null settings object fails here, when the factory is built, not later when a
			// notification is built.
			_baseSettings = baseSettings ?? throw new ArgumentNullException(nameof(baseSettings));
		}

		protected override Task<AppStatusNotification> GetNotificationAsync(IAppStatusNotificationInfo[] info)
		{
			return Task.FromResult<AppStatusNotification>(new StatusNotification(info, _baseSettings));
		}

		private sealed class StatusNotification : AppStatusNotification
		{
			public StatusNotification(IAppStatusNotificationInfo[] info, IBaseSettings baseSettings) : base(info, baseSettings)
			{
			}
		}
	}
}
