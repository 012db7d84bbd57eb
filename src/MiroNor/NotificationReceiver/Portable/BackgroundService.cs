/*
 * Runs the receiver's background work: logging, notification provider, push registration,
 * connection monitoring, call state and a minimum-volume guard. Start and stop are serialized
 * through one delegate queue, so they never overlap. Start subscribes to app, volume and call
 * events only once, through the _started flag, applies the current pause state, then brings up
 * registration and the provider. Provider, call and connection events are re-raised as this
 * service's own events. Stop undoes the subscriptions and stops the parts it started, and Dispose
 * additionally detaches the provider handlers once that stop completes.
 */
using System;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application;
using MiroNor.Common.Application.Threading;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;
using MiroNor.DeviceRegistration.Portable;
using MiroNor.NotificationReceiver.Portable.Communication;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Settings;

namespace MiroNor.NotificationReceiver.Portable
{
	public sealed class BackgroundService : IBackgroundService, IDisposable, IConnectionHandler
	{
		private const string LogPrefix = "Portable.BackgroundService";

		private readonly ILogging _logging;
		private readonly IBackgroundThread _thread;

		private readonly ICallManager _callManager;
		private readonly IPnsRegistrar _pnsRegistrar;
		private readonly IDeviceRegistrationSender _deviceRegistrationSender;
		private readonly IConnectionMonitor _connectionMonitor;
		private readonly IClock _clock;

		private readonly INotificationChannels _notificationChannels;
		private readonly IAppControl _appControl;

		private ISettings _settings;
		private INotificationProvider _notificationProvider;
		private IVolumeManager _volumeManager;
		/// <summary>
		/// Created in RunIfNeed, so it exists only after the first start. StopAsync and the timer
		/// callback rely on that.
		/// </summary>
		private ITimer _volumeTimer;

		/// <summary>
		/// Set only by RunIfNeed and cleared by StopAsync. It guards against subscribing twice and
		/// against stopping parts that were never started.
		/// </summary>
		private bool _started;

		private readonly DelegateQueue _syncContext;

		public event Action<INotification> NotificationReceived;

		public event Action<INotification> NotificationUpdated;

		public event Action NotificationListUpdated;

		public event Action<INotification> NotificationDismissed;

		public event Action<ICallInfo> CallStatusChanged;

		public event Action<Guid> SystemNotificationAcquired;

		public event Action<Guid> SystemNotificationExpired;

		public BackgroundService(
			[NotNull] ILogging logging,
			[NotNull] IBackgroundThread thread,
			[NotNull] ISettings settings,
			[NotNull] INotificationProvider notificationProvider,
			[NotNull] IVolumeManager volumeManager,
			[NotNull] IDeviceRegistrationSender deviceRegistrationSender,
			[NotNull] IConnectionMonitor connectionMonitor,
			[NotNull] ICallManager callManager,
			[NotNull] IPnsRegistrar pnsRegistrar,
			[NotNull] IClock clock,
			[NotNull] INotificationChannels notificationChannels,
			[NotNull] IAppControl appControl)
		{
			_logging = logging;
			_thread = thread;
			_settings = settings;
			_notificationProvider = notificationProvider;
			_volumeManager = volumeManager;
			_deviceRegistrationSender = deviceRegistrationSender;
			_connectionMonitor = connectionMonitor;
			_callManager = callManager;
			_pnsRegistrar = pnsRegistrar;
			_clock = clock;
			_notificationChannels = notificationChannels;
			_appControl = appControl;

			_notificationProvider.NotificationReceived += OnNotificationReceived;
			_notificationProvider.NotificationUpdated += OnNotificationUpdated;
			_notificationProvider.NotificationDismissed += OnNotificationDismissed;
			_notificationProvider.NotificationListUpdated += OnNotificationListUpdated;

			_syncContext = new DelegateQueue();
		}

		public Task StartAsync()
		{
			// The whole start sequence goes through the queue and runs on the background thread,
			// so a StopAsync issued meanwhile waits until start has finished.
			return _syncContext.DoAsync(() => _thread.Run(async () =>
			{
				if (_settings.EnableLogging.IsAllowed())
				{
					_logging.Enable();
				}
				else
				{
					_logging.Disable();
				}

				_logging.Diagnostic(LogPrefix + " Starting");

				// Subscriptions come before the pause or resume call, so PauseAsync and
				// ResumeAsync find the volume timer already created.
				RunIfNeed();

				if (_appControl.IsPaused)
				{
					await PauseAsync();
				}
				else
				{
					await ResumeAsync();
				}

				await _pnsRegistrar.Register();
				_connectionMonitor.Register(this);
				// Receivers are set and awaited before senders are set and the provider is
				// started, so the provider has its channels before it begins work.
				await _notificationProvider.SetReceivers(_notificationChannels.GetReceivers());
				_notificationProvider.SetSenders(_notificationChannels.GetSenders());
				await _notificationProvider.Start();
				_deviceRegistrationSender.Start();
			}));
		}

		public Task StopAsync()
		{
			return _syncContext.DoAsync(() =>
			{
				_logging.Diagnostic(LogPrefix + " Stopping");

				// Without this return, Unregister and the timer Dispose would run on parts that
				// were never set up.
				if (!_started)
				{
					_logging.Diagnostic(LogPrefix + " is not running so it is Stopped");

					return;
				}

				_pnsRegistrar.Unregister();
				_connectionMonitor.Unregister(this);
				_notificationProvider.Stop();
				_deviceRegistrationSender.Stop();
				_volumeManager.VolumeChanged -= OnVolumeChanged;
				_volumeTimer.Dispose();
				_callManager.CallStateChanged -= OnCallStateChanged;
				_appControl.OnResume -= ResumeAsync;
				_appControl.OnPause -= PauseAsync;
				_started = false;

				_logging.Diagnostic(LogPrefix + " Stopped");
			});
		}

		public async Task<INotification> GetNotificationAsync(Guid id)
		{
			// When the provider has no notification for the id, a new one is made with that id, so
			// callers always get a value rather than null.
			return await _notificationProvider.GetAsync(id) ?? Notification.New(id);
		}

		public async Task ReplyNotificationAsync(Guid notificationId, string replyWith)
		{
			await _notificationProvider.SendReplyAsync(notificationId, replyWith);
		}

		public void Dispose()
		{
			// The handlers are detached and the references dropped only after the queued stop
			// finishes, because stop still uses the provider and the volume manager. The
			// continuation runs whether stop succeeded or not.
			StopAsync().ContinueWith(t =>
			{
				_notificationProvider.NotificationReceived -= OnNotificationReceived;
				_notificationProvider.NotificationUpdated -= OnNotificationUpdated;
				_notificationProvider.NotificationDismissed -= OnNotificationDismissed;
				_notificationProvider.NotificationListUpdated -= OnNotificationListUpdated;

				_notificationProvider = null!;
				_volumeManager = null!;
				_settings = null!;
				_volumeTimer = null!;
			});
		}

		private void RunIfNeed()
		{
			if (_started)
				return;

			// Each tick enforces the volume threshold and then reschedules itself with the
			// configured interval. The null check lets a tick that fires after Dispose do nothing.
			_volumeTimer = _clock.CreateTimer(() =>
			{
				if (_volumeTimer == null)
					return;

				OnVolumeChanged(_volumeManager.GetVolume());
				_volumeTimer.Change(_settings.CheckingVolumeInterval);
			});

			_appControl.OnResume += ResumeAsync;
			_appControl.OnPause += PauseAsync;
			_volumeManager.VolumeChanged += OnVolumeChanged;
			_callManager.CallStateChanged += OnCallStateChanged;
			_started = true;
		}

		private Task PauseAsync()
		{
			_notificationProvider.AutoReply(null);
			// Passes the largest possible interval to the timer, so the volume check no longer
			// comes round at the normal rate while paused.
			_volumeTimer?.Change(TimeSpan.MaxValue);

			// Clears any registration-lost notification while paused.
			SystemNotificationExpired?.Invoke(Notification.RegistrationLostNotificationId);

			return Task.CompletedTask;
		}

		private Task ResumeAsync()
		{
			_notificationProvider.StopAutoReply();
			OnVolumeChanged(_volumeManager.GetVolume());

			// With a zero or negative interval, the timer is not restarted and volume is enforced
			// only here and on VolumeChanged events.
			if (_settings.CheckingVolumeInterval > TimeSpan.Zero)
			{
				_volumeTimer?.Change(_settings.CheckingVolumeInterval);
			}

			return Task.CompletedTask;
		}

		private void OnNotificationReceived(INotification notification)
		{
			NotificationReceived?.Invoke(notification);
		}

		private void OnNotificationUpdated(INotification notification)
		{
			NotificationUpdated?.Invoke(notification);
		}

		private void OnNotificationListUpdated()
		{
			NotificationListUpdated?.Invoke();
		}

		private void OnNotificationDismissed(INotification notification)
		{
			NotificationDismissed?.Invoke(notification);
		}

		/// <summary>
		/// Only raises volume, never lowers it: with a threshold of 0.5, a level of 0.3 is set to
		/// 0.5 and a level of 0.7 is left alone. Nothing changes when the manager says volume
		/// cannot be changed.
		/// </summary>
		private void OnVolumeChanged(double currentVolumeLevel)
		{
			if (currentVolumeLevel < _settings.ThresholdVolumeLevel && _volumeManager.VolumeCanBeChanged)
			{
				_volumeManager.SetVolume(_settings.ThresholdVolumeLevel);
			}
		}
		private void OnCallStateChanged(ICallInfo callInfo)
		{
			CallStatusChanged?.Invoke(callInfo);
		}

		/// <summary>
		/// Lost raises the registration-lost system notification, Active withdraws it, and any
		/// other state is ignored.
		/// </summary>
		async Task IConnectionHandler.OnReceive(IConnectionMonitor sender, ConnectionMonitoringState state)
		{
			if (state == ConnectionMonitoringState.Lost)
			{
				SystemNotificationAcquired?.Invoke(Notification.RegistrationLostNotificationId);
			}
			else if (state == ConnectionMonitoringState.Active)
			{
				SystemNotificationExpired?.Invoke(Notification.RegistrationLostNotificationId);
			}
		}
	}
}
