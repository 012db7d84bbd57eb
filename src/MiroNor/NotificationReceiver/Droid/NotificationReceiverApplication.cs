/*
 * Application object that plays notification alerts and links the app to its background service.
 * OnBeforeStartupApplication resolves services and builds the NotificationManager, passing it
 * delegates for sound, vibration and replies, so it must run before any method that uses that
 * manager. PlaySound prepares the shared MediaPlayer, and its Prepared handler switches the ringer
 * to Normal before starting. Completion of a non-looping sound, or StopSound, restores the earlier
 * ringer mode. The service reference is set and cleared by ServiceConnected and
 * ServiceDisconnected, and GetService waits for it when it is still missing. SetVolumeLevel raises
 * volume gradually on a timer and lowers it at once.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Java.Util;
using MiroNor.Authorization.Common;
using MiroNor.Common;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Configuration;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Device;
using MiroNor.Common.Droid;
using MiroNor.Common.Droid.Activities;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Log;
using MiroNor.Common.Mvvm;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Timing;
using MiroNor.NotificationReceiver.Droid;
using MiroNor.NotificationReceiver.Droid.Alerts;
using MiroNor.NotificationReceiver.Droid.Background;
using MiroNor.NotificationReceiver.Portable.Settings;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.ViewModels;
using MiroNor.UI.Droid.Extensions;
using NotificationManager = MiroNor.NotificationReceiver.Droid.Alerts.NotificationManager;
using INotification = MiroNor.NotificationReceiver.Portable.Data.INotification;

namespace MiroNor.NotificationReceiver.Droid
{
	[Application(Debuggable = false,
		AllowBackup = false,
		UsesCleartextTraffic = false)]
	public partial class NotificationReceiverApplication : Authorization.Droid.BaseApplication
	{
		/// <summary>
		/// This value serves as both the number of restart rounds and the number of polls per round
		/// in GetService.
		/// </summary>
		private const int MaxAttemptsOfGettingService = 5;

		/// <summary>
		/// The ringer is forced to this mode while a sound plays, then restored.
		/// </summary>
		private const RingerMode RequiredRingerMode = RingerMode.Normal;

		public static Android.Media.Stream NotificationAudioStream { get; } = Android.Media.Stream.System;

		public override int NotificationSmallIcon { get; } = Resource.Drawable.logo_white;

		/// <summary>
		/// This is the asset subfolder for PlaySound. A url "alarm.mp3" opens the asset
		/// "sound/alarm.mp3".
		/// </summary>
		public string SoundFolder { get; } = "sound";

		/// <summary>
		/// This lock lets only one thread at a time wait for or restart the background service.
		/// </summary>
		private object _syncObj = new object();

		private readonly long[] _vibrationPattern;
		private readonly MediaPlayer _mediaPlayer;
		private NotificationManager _notificationManager;
		private System.Timers.Timer _volumeTimer;
		private BackgroundService _service;
		private IPermissionManager _permissionManager;
		private ILogging _logging;
		/// <summary>
		/// This holds the ringer mode that was active before playback forced Normal. Null means
		/// there is nothing to restore.
		/// </summary>
		private RingerMode? _originalRingerMode;
		private IAuthorizationService _authorizationService;

		private AudioManager AudioManager => (AudioManager) GetSystemService(AudioService);

		public override Type MainActivity => typeof(MainActivity);

		protected override Type SignInActivity { get; } = typeof(Authorization.Droid.SignInActivity);

		/// <summary>
		/// The media player is created once and reused for every sound. Its Prepared and Completion
		/// handlers drive the ringer-mode switch.
		/// </summary>
		public NotificationReceiverApplication(IntPtr handle, JniHandleOwnership ownerShip) : base(handle, ownerShip)
		{
			CurrentActivityChanged += OnCurrentActivityChanged;

			StartupActivity.ContentResourceId = Resource.Layout.Start;

            _mediaPlayer = new MediaPlayer();
			_mediaPlayer.SetAudioStreamType(NotificationAudioStream);
			_mediaPlayer.Prepared += MediaPlayerOnPrepared;
			_mediaPlayer.Completion += MediaPlayerOnCompletion;

			// {Vibration off 100ms, vibration on 200ms, vibration off 100ms}.
			_vibrationPattern = new long[] {100, 200, 100};

			Portable.Application.ActiveNotification.SetFontSize(this, Resource.Dimension.notification_font_size);
			Portable.Application.CompletedNotification.SetFontSize(this, Resource.Dimension.notification_font_size);
		}

		/// <summary>
		/// The notification is removed from the manager's queue, and then the lists are resynced.
		/// </summary>
		public void NotificationDismissed(INotification notification)
		{
			LogContext.Event($"Notification '{notification.Id}' dismissed");

			_notificationManager.RemoveFromQueue(notification.Id);

			NotificationListUpdated();
		}

		/// <summary>
		/// The method is async void, so callers cannot await it. Any exception from the lookup or
		/// the sync is caught and dropped. A null view model skips the sync.
		/// </summary>
		public async void NotificationListUpdated()
		{
			try
			{
				LogContext.Event("Update notification lists");

				using (var notificationsLifeTime = ServiceLocator.GetService<NotificationListViewModel>())
				{
					var notificationsVm = notificationsLifeTime.Instance;

					if (notificationsVm != null)
					{
						LogContext.Diagnostic($"Start to update list of Notifications");

						await notificationsVm.SyncAsync();

						LogContext.Diagnostic($"Notifications updated");
					}
				}
			}
			catch
			{
			}
		}

		public void ServiceConnected(BackgroundService service)
		{
			LogContext.Event("BackgroundService connected");

			_service = service;
		}

		public void ServiceDisconnected()
		{
			LogContext.Event("BackgroundService disconnected");

			_service = null;
		}

		/// <summary>
		/// When no service can be obtained, an empty Notification is returned instead of null.
		/// </summary>
		public async Task<INotification> GetNotification(Guid id)
		{
			var service = await GetService();

			return service != null
				? await service.GetNotification(id).ConfigureAwait(false)
				: new Portable.Data.Notification();
		}

		public void ShowNotificationAlert(INotification notification, bool playSound = true, bool requireUnlock = false)
		{
			LogContext.Event($"Called ShowNotificationAlert for {notification.Id} {(playSound ? "with" : "without")} sound"
			                 + $"and " + (requireUnlock ? "with" : "without") + " require unlock.");

			_notificationManager.Open(notification, playSound, requireUnlock);
		}

		/// <summary>
		/// A playing sound is stopped and reset so the same player can take the new source. The
		/// volume is applied only within 0 to 1; otherwise the previous volume stays. Playback
		/// itself begins in MediaPlayerOnPrepared, not here.
		/// </summary>
		public void PlaySound(string url, float volumeLevel = 1.0f, bool looping = false)
		{
			LogContext.Event($"PlaySound: '{url}'; volumeLevel = {volumeLevel}; looping = {looping}");

			if (_mediaPlayer == null)
			{
				LogContext.Warning("Media Player is null");
				return;
			}

			if (_mediaPlayer.IsPlaying)
			{
				LogContext.Diagnostic("Media Player is playing");

				_mediaPlayer.Stop();
				_mediaPlayer.Reset();
			}

			using (var c = Assets.OpenFd(Path.Combine(SoundFolder, url)))
			{
				if (volumeLevel >= 0 && volumeLevel <= 1.0f) 
					_mediaPlayer.SetVolume(volumeLevel, volumeLevel);
				_mediaPlayer.Looping = looping;
				_mediaPlayer.SetDataSource(c.FileDescriptor, c.StartOffset, c.Length);
				_mediaPlayer.Prepare();

				LogContext.Diagnostic("Media Player prepare");
			}
		}

		/// <summary>
		/// The ringer mode is restored before the player stops, including for looping sounds that
		/// never raise Completion's reset path.
		/// </summary>
		public void StopSound()
		{
			LogContext.Diagnostic("StopSound called");

			if (_mediaPlayer == null)
			{
				LogContext.Warning("Media Player is null");
				return;
			}

			ResetRingerMode();
			_mediaPlayer.Stop();
			_mediaPlayer.Reset();
		}

		/// <summary>
		/// Rising targets ramp on a timer; equal or lower targets apply at once and cancel any
		/// ramp. From 0.5 to 0.8, each second adds 0.1, and the ramp stops once a step would pass
		/// 0.8, clamping to it.
		/// </summary>
		public void SetVolumeLevel(float volume)
		{
			LogContext.Event($"Set volume level to {volume}");

			if (_notificationManager.VolumeLevel < volume)
			{
				StartIncreaseVolume(_notificationManager.VolumeLevel, volume);

				LogContext.Diagnostic($"Start increase volume to {volume}");
			}
			else 
			{
				DecreaseVolume(volume);
				
				LogContext.Diagnostic($"Decrease volume to {volume}");
			}
		}

		public void Vibrate(bool looping = false)
		{
			LogContext.Diagnostic($"Vibrate => looping: {looping}");

			var vibrator = (Vibrator)GetSystemService(VibratorService);
			if (vibrator.HasVibrator)
			{
				// A repeat index of 0 replays the pattern from its start until StopVibrate; -1
				// plays it once.
				vibrator.Vibrate(_vibrationPattern, looping ? 0 : -1);
			}
		}

		public void StopVibrate()
		{
			LogContext.Diagnostic("StopVibrate called");

			var vibrator = (Vibrator)GetSystemService(VibratorService);
			if (vibrator.HasVibrator)
			{
				vibrator.Cancel();
			}
		}

		protected override Task<bool> HasValidAuthorizationInfo()
		{
			// This returns false until OnBeforeStartupApplication has set the authorization
			// service.
			return _authorizationService?.TryAuthorize() ?? Task.FromResult(false);
		}

		protected override void SetupApplication(Context context)
		{
			MiroNor.Sense.PushNotification.Droid.Application.Start(this);
		}

		public async Task OnStartup(IServiceLocator locator, CancellationToken cancellation)
		{
			await base.OnStartup(locator, cancellation);
		}

		/// <summary>
		/// The NotificationManager receives callbacks into this class. The sound callback casts its
		/// second argument to float for PlaySound.
		/// </summary>
		protected override void OnBeforeStartupApplication()
		{
			using (var ls = ServiceLocator.GetService<ISettings>())
			using (var lc = ServiceLocator.GetService<IClock>())
			using (var ld = ServiceLocator.GetService<IDialogFeature>())
			using (var la = ServiceLocator.GetService<IAuthorizationService>())
			using (var lt = ServiceLocator.GetService<IUIThread>())
			using (var lp = ServiceLocator.GetService<IPermissionManager>())
			using (var lg = ServiceLocator.GetService<ILogging>())
			{
				var settings = ls.Instance;
				var clock = lc.Instance;
				var dialog = ld.Instance;
				_authorizationService = la.Instance;

				_notificationManager = new NotificationManager(this, settings, lt.Instance, clock, dialog,
					ReplyAction, (s, d, l) => PlaySound(s, (float)d, l), StopSound, b => Vibrate(b), StopVibrate, LogContext);
				_permissionManager = lp.Instance;
				_logging = lg.Instance;
			}
		}

		protected override async Task StartService()
		{
			// The yield returns control to the caller before the service is started.
			await Task.Yield();

			BackgroundService.Start(this);
		}

		/// <summary>
		/// If the service is already connected, it is returned at once. Otherwise the wait runs on
		/// a pool thread under the lock and rechecks the field. The first round only polls; each
		/// later round also calls Start again. Each round polls up to 5 times at 500 ms, over at
		/// most 5 rounds, so waiting ends after about 12.5 seconds. If the service is still
		/// missing, a system notification is shown on the UI thread and null is returned.
		/// </summary>
		private async Task<BackgroundService> GetService()
		{
			if (_service != null)
			{
				return _service;
			}

			LogContext.Diagnostic($"BackgroundService is not available yet.");

			int attempts = 0;

			return await Task<BackgroundService>.Factory.StartNew(() =>
			{
				BackgroundService result;
				lock (_syncObj)
				{
					if(_service != null)
					{
						return _service;
					}

					do
					{
						if (attempts > 0)
						{
							LogContext.Diagnostic($"Try to start BackgroundService.");

							// Try to start background service
							Task.Run(() => BackgroundService.Start(this));
						}

						for (int i = 0; i < MaxAttemptsOfGettingService; i++)
						{
							LogContext.Diagnostic($"Waiting BackgroundService.");

							Thread.Sleep(500);

							if (_service != null)
								break;
						}

					} while (++attempts < MaxAttemptsOfGettingService && _service == null);


					if (_service == null)
					{
						LogContext.Diagnostic($"{Portable.Resources.Strings.Caption_BackgroundServiceCannotBeStarted}");

						UIThread.Run(() =>
						{
							DisplaySystemNotification(Portable.Resources.Strings.Caption_BackgroundServiceCannotBeStarted);
						});
					}

					result = _service;
				}

				return result;
			});
		}

		/// <summary>
		/// Sending the reply is fire-and-forget. If the service lookup fails or yields null,
		/// nothing is sent; otherwise the outcome of sending is only logged.
		/// </summary>
		private void ReplyAction(Guid id, string repliedButton)
		{
			LogContext.Event($"ReplyAction called for {id} with option '{repliedButton}'");

			GetService().ContinueWith(tr =>
			{
				if (tr.IsCompletedSuccessfully && tr.Result != null)
				{
					tr.Result.ReplyNotificationAsync(id, repliedButton).ContinueWith(
						t =>
						{
							if (t.IsCompletedSuccessfully)
							{
								LogContext.Diagnostic($"Reply send successful to server ({id}/'{repliedButton}')");
							}
							else
							{
								LogContext.Event($"Reply NOT send successful to server ({id}/'{repliedButton}') {(t.IsCanceled ? "Cancellled" : t.Exception.GetDescriptiveMessage())}");
							}
						});
				}
			});
		}

		/// <summary>
		/// The ringer is switched to Normal before Start so the sound plays under the required
		/// mode.
		/// </summary>
		private void MediaPlayerOnPrepared(object sender, EventArgs e)
		{
			var player = (MediaPlayer)sender;
			SetRequiredRingerMode();
			player.Start();

			LogContext.Diagnostic("Media Player started");
		}

		private void MediaPlayerOnCompletion(object sender, EventArgs e)
		{
			var player = (MediaPlayer)sender;
			// A looping sound never reaches this branch for cleanup; it keeps playing until
			// StopSound.
			if (!player.Looping)
			{
				ResetRingerMode();
				player.Stop();
				player.Reset();
			}
		}

        protected override void OnUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
			base.OnUnhandledExceptionRaiser(sender, e);

			using (var s = ServiceLocator.GetService<ISettingsManager>())
			{
				// The crash flag is keyed by the full name of BaseDrawerActivity.
				s.Instance?.SetIsPreviousLaunchCrashedFlag(typeof(BaseDrawerActivity).FullName);
			}
		}

        protected override void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
			base.OnUnhandledException(sender, e);
		}

		/// <summary>
		/// The closure keeps its own copy of current, which rises 0.1 per one-second tick.
		/// System.Timers raises Elapsed on a pool thread.
		/// </summary>
		private void IncreaseVolume(float current, float volume)
		{
			_volumeTimer = new System.Timers.Timer(1000);
			_volumeTimer.Elapsed += (sender, e) =>
			{
				current += 0.1f;

				if (current > volume)
				{
					current = volume;
					_volumeTimer?.Stop();
				}

				SetVolume(current);
			};
			_volumeTimer.Start();
		}

		private void DecreaseVolume(float volume)
		{
			StopIncreaseVolume();
			SetVolume(volume);
		}

		private void SetVolume(float volume)
		{
			// Keeping the manager's VolumeLevel in step lets the next SetVolumeLevel compare
			// against the level actually applied.
			_notificationManager.VolumeLevel = volume;
			_mediaPlayer?.SetVolume(volume, volume);

			LogContext.Diagnostic($"Volume set to {volume}");
		}

		private void StartIncreaseVolume(float current, float volume)
		{
			StopIncreaseVolume();
			IncreaseVolume(current, volume);
		}

		/// <summary>
		/// The timer is stopped, disposed and cleared, so a later ramp starts fresh.
		/// </summary>
		private void StopIncreaseVolume()
		{
			if (_volumeTimer != null)
			{
				_volumeTimer.Stop();
				_volumeTimer.Dispose();
				_volumeTimer = null;
			}
		}

		private void DisplaySystemNotification(string message)
		{
			var sl = Common.Device.ServiceLocator.Instance;
			using (var l = sl.GetService<ILogging>())
			using (var c = sl.GetService<INotificationsChannel>())
			{
				var log = l.Instance;
				log.Warning($"DisplaySystemNotification called with: '{message}'");

				var channel = c.Instance;
				channel.NotifyWithMessage(message);
			}
		}

		/// <summary>
		/// The ringer mode changes only when AccessNotificationPolicy is granted; otherwise a
		/// warning is logged. Callers start this method without awaiting it.
		/// </summary>
		private async Task SetRingerMode(RingerMode ringerMode)
		{
			if (await _permissionManager.IsGranted(Permission.AccessNotificationPolicy))
			{
				AudioManager.RingerMode = ringerMode;
			}
			else
			{
				_logging.Warning(
					$"Could not change AudioManager.RingerMode, permission {Permission.AccessNotificationPolicy.Id} is not granted.");
			}
		}

		/// <summary>
		/// The original mode is recorded only when it differs from Normal. Already being Normal
		/// clears the record, so nothing is restored later.
		/// </summary>
		private void SetRequiredRingerMode()
		{
			var actual = AudioManager.RingerMode;
			if (actual != RequiredRingerMode)
			{
				_originalRingerMode = actual;
				SetRingerMode(RequiredRingerMode).Touch();
			}
			else
			{
				_originalRingerMode = null;
			}
		}

		private void ResetRingerMode()
		{
			// The mode is restored only when one was recorded and the current mode differs, and
			// the record is cleared afterwards. For example, a phone on Vibrate is set to Normal
			// for playback and returned to Vibrate here.
			if(_originalRingerMode != null && AudioManager.RingerMode != _originalRingerMode)
			{
				var ringerMode = _originalRingerMode.Value;
				SetRingerMode(ringerMode).Touch();
				_originalRingerMode = null;
			}
		}
	}
}
