/*
 * Builds the app-status notification shown to the user from a set of status info items. The
 * template is chosen before the base constructor runs, from whether a pause item is present and
 * whether manual pause is allowed. The constructor then picks out the pause item and the
 * server-connection item and joins their status lines into the description. Equality compares
 * title, description, both picked items and the visible status lines of every item, so callers can
 * tell whether a new status actually differs from the one already shown.
 */
using System;
using System.Linq;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Status;
using MiroNor.Common.Configuration;
using MiroNor.Common.Notification;
using MiroNor.Common.Extensions;
using MiroNor.Common.Resources;
using MiroNor.DeviceRegistration.Portable;
using MiroNor.NotificationReceiver.Portable.Resources;

namespace MiroNor.NotificationReceiver.Portable
{
	public abstract class AppStatusNotification : ActionableNotification
	{
		/// <summary>
		/// Every item passed in, kept whole so Equals can also compare items that are neither a
		/// pause nor a server-connection item.
		/// </summary>
		private readonly IAppStatusNotificationInfo[] _info;
		private readonly AppPauseStatusNotificationInfo _pauseInfo;
		private readonly AppStatusNotificationInfo _serverConnectionInfo;

		protected AppStatusNotification([NotNull] IAppStatusNotificationInfo[] info, [NotNull] IBaseSettings baseSettings)
			: base(GetTemplate(info, baseSettings))
		{
			_info = info ?? throw new ArgumentNullException(nameof(info));
			Id = AppAssets.AppStatusNotification;
			CollapseKey = "APPSTATUS_NR_COLLAPSE_KEY";
			Title = Resources.Strings.Caption_AppStatus;

			// Resolving always reports false, so this notification never resolves itself.
			TryResolve = () => TaskEx.False;

			foreach (var i in _info)
			{
				switch (i)
				{
					// The pause case is tested first, so an item that matched both patterns would
					// land in _pauseInfo; if several items match one case, the last one wins.
					case AppPauseStatusNotificationInfo pauseInfo:
						_pauseInfo = pauseInfo;
						break;

					case AppStatusNotificationInfo serverConnectionInfo:
						_serverConnectionInfo = serverConnectionInfo;
						break;
				}
			}

			// Runs after the loop because GetStatus reads the two fields the loop fills.
			Description = GetStatus();
		}

		public override bool Equals(IActionableNotification other)
		{
			if (!base.Equals(other))
				return false;

			var statusNotification = other as AppStatusNotification;
			if (statusNotification == null) return false;

			if (!string.Equals(Title, statusNotification.Title)) return false;
			if (!string.Equals(Description, statusNotification.Description)) return false;

			if (!Equals(_pauseInfo, statusNotification._pauseInfo)
				|| !Equals(_serverConnectionInfo, statusNotification._serverConnectionInfo))
			{
				return false;
			}

			// Matching below only checks that each item has some partner with the same visibility
			// and line, so equal lengths stop a short array passing against a longer one.
			// Duplicates can still pair loosely: [A, A, B] and [A, B, B] compare equal.
			if (_info.Length != statusNotification._info.Length)
				return false;

			foreach (var info in _info)
			{
				if (!statusNotification._info.Any(i => info.IsVisible == i.IsVisible && info.StatusLine == i.StatusLine))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Puts the pause line first and the server line second, one per line. It returns an empty
		/// string when neither item is present.
		/// </summary>
		protected string GetStatus()
		{
			var status = new System.Collections.Generic.List<string>();

			if (_pauseInfo != null)
			{
				status.Add(_pauseInfo.StatusLine);
			}

			if (_serverConnectionInfo != null)
			{
				status.Add(_serverConnectionInfo.StatusLine);
			}

			return string.Join("\n", status);
		}

		/// <summary>
		/// Static because it runs as the base constructor argument, before any field is set. A
		/// pause item selects the resume template; otherwise manual pause being allowed selects the
		/// pause template; otherwise the pause-disabled template is used.
		/// </summary>
		private static IActionableNotificationTemplate GetTemplate(IAppStatusNotificationInfo[] info,
			IBaseSettings baseSettings)
		{
			var paused = (AppPauseStatusNotificationInfo)info.FirstOrDefault(i => i is AppPauseStatusNotificationInfo);
			if (paused != null)
			{
				return ModuleAssets.AppStatusNotificationResumeTemplate;
			}

			if (baseSettings.PauseManuallyEnabled.IsAllowed())
			{
				return ModuleAssets.AppStatusNotificationPauseTemplate;
			}

			return ModuleAssets.AppStatusNotificationPauseDisabledTemplate;
		}
	}
}
