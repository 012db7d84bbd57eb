/*
 * Fetches queued notifications on a timer and hands each one to the NotificationReceived handlers
 * in turn. Start creates one timer and fires it at once; each poll drains the queue in a loop and
 * then re-arms the same timer for the next interval. The _timer field, guarded by _sync, marks the
 * current run: Stop clears it, and a poll whose timer is no longer current stops raising
 * notifications and does not re-arm.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Log;
using MiroNor.Common.Timing;
using MiroNor.NotificationReceiver.Portable.Data;
using MiroNor.NotificationReceiver.Portable.Services;
using MiroNor.NotificationReceiver.Portable.Settings;

namespace MiroNor.NotificationReceiver.Portable.Communication
{
    /// <summary>
    /// Polls the MessageCentre queue of this registration (GET {registrationId}/queued): at start, then every
    /// <see cref="ISettings.NotificationPollingInterval"/> (only once when it is not positive), and again at once
    /// while the server says more notifications remain.
    /// </summary>
    public sealed class PollingNotificationReceiver : INotificationReceiver
    {
        private const string LogPrefix = nameof(PollingNotificationReceiver);

        private readonly ILogging _logging;
        private readonly IClock _clock;
        private readonly ISettings _settings;
        private readonly INotificationService _notificationService;
        private readonly object _sync = new object();

        /// <summary>
        /// Null while the receiver is stopped; a non-null value makes Start return without doing
        /// anything.
        /// </summary>
        private ITimer _timer;

        public PollingNotificationReceiver([NotNull] ILogging logging,
                                           [NotNull] IClock clock,
                                           [NotNull] ISettings settings,
                                           [NotNull] INotificationService notificationService)
        {
            _logging = logging;
            _clock = clock;
            _settings = settings;
            _notificationService = notificationService;
        }

        public event Func<INotification, Task> NotificationReceived;

        public void Start()
        {
            lock (_sync)
            {
                if (_timer != null)
                    return;

                // Declared before the lambda so that the callback can pass its own timer to
                // PollAsync for the currency checks.
                ITimer timer = null;
                timer = _clock.CreateTimer(() => PollAsync(timer));
                _timer = timer;
                _logging.Diagnostic($"{LogPrefix} started, interval '{_settings.NotificationPollingInterval}'");
                timer.Change(TimeSpan.Zero);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _timer?.Dispose();
                _timer = null;
            }
            _logging.Diagnostic($"{LogPrefix} stopped");
        }

        private bool IsCurrent(ITimer timer)
        {
            lock (_sync)
                return _timer == timer;
        }

        /// <summary>
        /// async void, so nothing awaits it; every exception is caught inside.
        /// </summary>
        private async void PollAsync(ITimer timer)
        {
            try
            {
                bool remaining;
                do
                {
                    var (notifications, hasRemainingNotifications) = await _notificationService.FetchNotificationQueue();
                    var received = notifications.ToList();
                    foreach (var notification in received)
                    {
                        // Checked before each handler call, so after Stop, or after Stop followed
                        // by Start, no further notification of the old poll is raised.
                        if (!IsCurrent(timer))
                            return;
                        await NotificationReceived.RaiseAsync(notification, _logging, LogPrefix);
                    }
                    // An empty batch ends the loop even when the server reports more remaining, so
                    // the fetch cannot repeat without end.
                    remaining = hasRemainingNotifications && received.Count > 0;
                } while (remaining && IsCurrent(timer));
            }
            catch (Exception e)
            {
                _logging.Diagnostic($"{LogPrefix} polling failed: {e.Message}");
            }
            finally
            {
                // Re-arming sits in finally so that a failed fetch still schedules the next poll;
                // an interval of zero or less leaves the timer idle after this poll.
                var interval = _settings.NotificationPollingInterval;
                lock (_sync)
                {
                    if (_timer == timer && interval > TimeSpan.Zero)
                        timer.Change(interval);
                }
            }
        }
    }
}
