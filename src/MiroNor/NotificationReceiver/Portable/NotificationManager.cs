/*
 * Shows incoming notifications as popups built by the subclass, playing sound and vibration chosen
 * from settings while a popup is open. Open records each notification by Id with its own
 * cancellation source and queues a show on a delegate queue. A repeat Open for a still-pending Id
 * only swaps the stored notification, and one for the open popup updates that popup in place.
 * ShowNotification wires popup events to replies, cancellation and the dismiss alert, then in its
 * finally block stops media, clears the current popup and drops the pending entry. RemoveFromQueue
 * cancels a pending entry's token but leaves the entry for that finally block to remove.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Interfaces;
using MiroNor.Common.Interfaces.Dialogs;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Extensions;
using MiroNor.NotificationReceiver.Portable.Resources;
using MiroNor.NotificationReceiver.Portable.Settings;

namespace MiroNor.NotificationReceiver.Portable
{
	public abstract class NotificationManager
	{
		private const string LogPrefix = "NotificationManager";

		private readonly ISettings                _settings;
		protected readonly ILogging              Logging;
		protected readonly IClock                Clock;
		private readonly IDialogFeature           _dialogFeature;
		protected readonly Action<Guid, string>   ReplyWith;
		protected readonly Action<string, double, bool>     PlaySound;
		protected readonly Action               StopSound;
		protected readonly Action<bool>         StartVibrate;
		protected readonly Action               StopVibrate;
		/// <summary>
		/// Set by ShowNotification once a popup is built, and reset to null when that show ends;
		/// Open reads it to detect a repeat of the displayed notification.
		/// </summary>
		private          INotificationPopup       _currentNotification;
		private readonly DelegateQueue            _syncContext;

		private float _volumeLevel = 1;

		/// <summary>
		/// Holds one entry per notification Id from Open until its ShowNotification finishes; the
		/// token source is what RemoveFromQueue and the popup events cancel.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, (INotification notification, CancellationTokenSource token)> _pendingNotifications = new ConcurrentDictionary<Guid, (INotification, CancellationTokenSource)>();

		protected abstract Task<INotificationPopup> GetNotificationPopupFor(INotification notification);

		protected NotificationManager([NotNull] ISettings settings, [NotNull] ILogging logging, [NotNull] IClock clock,
		                              [NotNull] IDialogFeature dialogFeature,
		                              [CanBeNull] Action<Guid, string> replyWith = null, [CanBeNull] Action<string, double, bool> playSound = null, [CanBeNull] Action stopSound = null,
		                              [CanBeNull] Action<bool> startVibrate = null, [CanBeNull] Action stopVibrate = null)
		{
			_settings = settings;
			Logging   = logging;
			Clock     = clock;

			_dialogFeature = dialogFeature;
			// Missing callbacks become no-ops, so the rest of the class can invoke them without
			// null checks.
			ReplyWith      = replyWith ?? ((l, s) => { });
			PlaySound      = playSound ?? ((s, d, b) => { });
			StopSound      = stopSound ?? (() => { });
			StartVibrate   = startVibrate ?? (b => { });
			StopVibrate    = stopVibrate ?? (() => { });

			_syncContext = new DelegateQueue();
		}

		public float VolumeLevel
		{
			get => _volumeLevel;
			set
			{
				// Clamps to the range 0 to 1, so 1.5 becomes 1 and -0.2 becomes 0; NaN fails both
				// comparisons and is stored unchanged.
				if (value > 1) value = 1;
				if (value < 0) value = 0;

				_volumeLevel = value;
			}
		}

		public void Open(INotification notification, bool hasPlaySound, bool requireUnlock)
		{
			Logging.Diagnostic($"{LogPrefix} try to open notification ({notification?.MessageId})");

			if (notification == null)
			{
				Logging.Diagnostic("NotificationManager could not open notification because is null");
				return;
			}

			// Compare-exchange with null on both sides never changes the field; it is used here as
			// an atomic read.
			var currentNotification = Interlocked.CompareExchange(ref _currentNotification, null, null);

			if (currentNotification?.Notification.Id == notification.Id)
			{
				Logging.Diagnostic($"{LogPrefix} The notification was already the active popup, updating it. ({notification.MessageId})");
				currentNotification.SetNotification(notification);
				return;
			}

			// This source is only kept if TryAdd succeeds; otherwise it is discarded and the
			// existing entry's source stays in use.
			var cts = new CancellationTokenSource();

			if (_pendingNotifications.TryAdd(notification.Id, (notification, cts)))
			{
				_ = _syncContext.DoAsync(() =>
				{
					// The entry is read when the queued delegate runs, not when it was queued, so
					// a notification swapped in by a later Open is the one shown.
					if (_pendingNotifications.TryGetValue(notification.Id, out var tuple))
					{
						return ShowNotification(tuple.notification, hasPlaySound, requireUnlock, tuple.token);
					}

					return Task.CompletedTask;
				});
			}
			else
			{
				if (_pendingNotifications.TryGetValue(notification.Id, out var tuple))
				{
					// Keeps the original token so RemoveFromQueue still cancels the queued show;
					// if the entry changed since it was read, TryUpdate fails and this
					// notification is dropped.
					_pendingNotifications.TryUpdate(notification.Id, (notification, tuple.Item2), tuple);
				}
			}
		}

		public void RemoveFromQueue(Guid notificationId)
		{
			Logging.Diagnostic($"{LogPrefix} try to remove notification '{notificationId}' from queue");

			// We only cancel the task if it was already queued so that it doesn't keep processing.
			// The task will be removed from the dictionary in the finally block at ShowNotification(...)
			// We don't remove it from here because NotificationManager.Open(...) could try to show the same notification again right away
			if (_pendingNotifications.TryGetValue(notificationId, out var tuple))
			{
				tuple.Item2.Cancel();
			}
		}

		private async Task ShowNotification(INotification notification, bool hasPlaySound, bool requireUnlock, CancellationTokenSource cts)
		{
			try
			{
				INotificationPopup popup = await GetNotificationPopupFor(notification);

				// Completed or expired notifications get no reply, expiry or unlock handlers, but
				// can still be dismissed.
				if (!notification.IsCompleted && !IsNotificationExpired(notification.ReceivedAt, notification.ExpireTimeout))
				{
					// Expiry answers with the notification's default button after cancelling the
					// token given to Show.
					popup.Expired  += () => { cts.Cancel(); OnExpired(notification); };
					popup.Replied  += (id, option) => { cts.Cancel(); Reply(id, option); };
					popup.Unlocked += () => { StopSound(); StopVibrate(); };
				}

				popup.Dismissed += () =>
				{
					cts.Cancel();
					OnDismiss(notification, requireUnlock);
				};

				_currentNotification = popup;

				(string soundFilePath, bool isVibrationAllowed) = GetMediaSettings(notification);

				// Any sound or vibration already running is stopped first; vibration only starts
				// when a sound is also played.
				if (!String.IsNullOrWhiteSpace(soundFilePath) && hasPlaySound)
				{
					StopSound();
					StopVibrate();
					PlaySound(soundFilePath, VolumeLevel, true);
					if(isVibrationAllowed)
						StartVibrate(true);
				}

				await popup.Show(requireUnlock, cts.Token);
			}
			catch (Exception e)
			{
				Logging.Error(e);
			}
			finally
			{
				StopSound();
				StopVibrate();

				// Cleared atomically so a concurrent Open sees either the finished popup or none.
				Interlocked.Exchange(ref _currentNotification, null);
				// Must use notification.Id NEVER popup.Notification.Id
				_pendingNotifications.TryRemove(notification.Id, out _);
			}
		}


		/// <summary>
		/// Compares against the clock's UTC time, e.g. received 10:00:00 UTC with a 30 second
		/// timeout counts as expired from 10:00:30 on; both conditions are true exactly when now is
		/// at or past that moment.
		/// </summary>
		protected bool IsNotificationExpired(DateTime receivedAt, TimeSpan expireTimeout)
		{
			var localDateTime = Clock.UtcNow;
			var utc      = receivedAt.ToUniversalTime();
			var expireAt = utc.Add(expireTimeout);
			var difference = expireAt.Subtract(localDateTime);

			return localDateTime >= expireAt || difference < TimeSpan.Zero;
		}

		protected Tuple<string, bool> GetMediaSettings(INotification notification)
		{
			// Get Sound and Vibrate settings for this notification
			if (notification.IsConnectionLostNotification())
				return Tuple.Create(_settings.ConnectionLostSoundFilePath, _settings.ConnectionLostVibrate.IsAllowed());

			// Connection-lost notifications are handled above regardless of priority; any priority
			// other than 1, 2 or 3, including 0 or negatives, uses the low settings.
			switch (notification.Priority)
			{
			case 1:
				return Tuple.Create(_settings.PriorityCriticalSoundFilePath, _settings.PriorityCriticalVibrate.IsAllowed());
			case 2:
				return Tuple.Create(_settings.PriorityHighSoundFilePath, _settings.PriorityHighVibrate.IsAllowed());
			case 3:
				return Tuple.Create(_settings.PriorityNormalSoundFilePath, _settings.PriorityNormalVibrate.IsAllowed());
			default:
				return Tuple.Create(_settings.PriorityLowSoundFilePath, _settings.PriorityLowVibrate.IsAllowed());
			}
		}

		private void Reply(Guid id, string buttonText)
		{
			Logging.Diagnostic($"{LogPrefix} reply with '{buttonText}' for notification '{id}'");

			ReplyWith(id, buttonText);

			Logging.Diagnostic("NotificationManager ReplyWith called");
		}

		private void OnExpired(INotification notification)
		{
			Reply(notification.Id, notification.DefaultButton);
		}

		private void OnDismiss(INotification notification, bool showWarningAboutActiveNotification)
		{
			// Only popups shown with requireUnlock trigger the still-active warning on dismissal.
			if (!showWarningAboutActiveNotification) return;

			// If the popup was for RegistrationLost do not warn users. Because this notification cannot be replied with.
			if (notification.Id != Notification.RegistrationLostNotificationId)
			{
				_dialogFeature.ShowAlert(GetOnDismissNotificationPopupAlertOptions());
			}
		}

		private AlertDialogOptions GetOnDismissNotificationPopupAlertOptions()
		{
			// The alert's callback does nothing beyond returning a completed task.
			return new AlertDialogOptions(
				Strings.Caption_NotificationStillActive,
				Strings.Caption_NotificationStillActiveYouCanFindItOnActiveNotifications,
				() => Task.CompletedTask
			);
		}
	}
}
