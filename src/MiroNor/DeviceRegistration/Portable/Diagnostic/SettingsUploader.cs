/*
 * Collects every registered app settings object through ProcessSettings and sends the result to
 * the registration service while the loading overlay is shown. It then reports success, or failure
 * with the exception's display message, through the notifications channel. Send failures are
 * reported rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using MiroNor.Authorization.Portable.Resources;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Configuration;
using MiroNor.Common.Configuration.Extensions;
using MiroNor.Common.Diagnostic;
using MiroNor.Common.Extensions;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Overlays;
using MiroNor.DeviceRegistration.API.Common.Device;

namespace MiroNor.DeviceRegistration.Portable.Diagnostic
{
	class SettingsUploader : ISettingsUploader
	{
		readonly IRegistrationService _registrationService;
		readonly INotificationsChannel _notificationsChannel;
		readonly IEnumerable<IAppSettings> _allRegisteredSettings;

		public SettingsUploader([NotNull] IRegistrationService registrationService, [NotNull] INotificationsChannel notificationsChannel, IEnumerable<IAppSettings> allRegisteredSettings)
		{
			_registrationService = registrationService ?? throw new ArgumentNullException(nameof(registrationService));
			_notificationsChannel = notificationsChannel ?? throw new ArgumentNullException(nameof(notificationsChannel));
			_allRegisteredSettings = allRegisteredSettings;
		}

		public async Task SendSettingsAsync()
		{
			// Yielding returns control to the caller before the settings are processed.
			await Task.Yield();

			// This runs outside the try, so a failure here propagates to the caller instead of
			// producing a notification.
			var settings = _allRegisteredSettings.ProcessSettings();

			try
			{
				await LoadingOverlay.Current.ShowFor(async () => await _registrationService.SendSettingsAsync(settings).ConfigureAwait(false)).ConfigureAwait(false);
				_notificationsChannel.NotifyWithMessage(Strings.SendSettingsSucceeded);
			}
			catch (Exception ex)
			{
				_notificationsChannel.NotifyWithMessage(Strings.SendSettingsFailed + "." + ex.GetDisplayMessage());
			}
		}
	}
}
