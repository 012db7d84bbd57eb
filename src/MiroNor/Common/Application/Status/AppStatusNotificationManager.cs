/*
 * Keeps one app status notification in the system notification channel up to date while the app is
 * started. The app lifetime's Started event subscribes to every info's Updated event and creates a
 * periodic timer. Both sources, plus UpdateNow, run ShowNotification, which asks the factory for a
 * notification built from the visible infos. It replaces the shown notification only when the new
 * one differs. A counter coalesces overlapping requests so that only one show runs at a time, and
 * a throttle delay follows each completed show. The Stopped event undoes the subscriptions,
 * disposes the timer and removes the last notification shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Device;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using MiroNor.Common.Notification;
using MiroNor.Common.Notifiers;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Application.Status
{
    public sealed class AppStatusNotificationManager : IAppStatusNotificationManager, IInstantiateAtStartup, MiroNor.Common.Dependencies.IInstantiateAtStartup
    {
        /// <summary>
        /// Floor for the timer period. Smaller values from the supplied function are raised to
        /// this.
        /// </summary>
        private static readonly TimeSpan MinimumUpdateInterval = TimeSpanExtensions.Seconds(30);
        /// <summary>
        /// Pause after a completed show before the in-progress counter is cleared; it limits how
        /// often the notification is refreshed.
        /// </summary>
        private static readonly TimeSpan UpdateNotificationThrottling = TimeSpanExtensions.Seconds(5);
        private readonly IAppLifetime _appLifetime;
        private readonly IAppStatusNotificationFactory _notificationFactory;
        private readonly IEnumerable<IAppStatusNotificationInfo> _notificationsInfo;
        private readonly ILogging _logging;
        private readonly IClock _clock;
        private readonly Func<TimeSpan> _updateIntervalFunc;
        private readonly ISystemNotificationsChannel _systemNotificationsChannel;
        /// <summary>
        /// Replaced or cleared with Interlocked because start, stop and timer callbacks can touch
        /// it from different threads.
        /// </summary>
        private ITimer _updateAppStatusNotificationTimer;
        private IActionableNotification _currentNotification;
        /// <summary>
        /// Counts show requests since the current show began; 0 means idle, 1 means one show
        /// running, higher values mean requests arrived meanwhile.
        /// </summary>
        private int _pendingShowActions;

        public AppStatusNotificationManager([NotNull] IEnumerable<IAppStatusNotificationInfo> notificationsInfo,
            [NotNull] IAppStatusNotificationFactory notificationFactory,
            [NotNull] IAppLifetime appLifetime,
            [NotNull] ISystemNotificationsChannel systemNotificationsChannel,
            [NotNull] IClock clock,
            [NotNull] ILogging logging,
            Func<TimeSpan> updateIntervalFunc)
        {
            if (notificationsInfo == null)
            {
                throw new ArgumentNullException(nameof(notificationsInfo));
            }

            // Copies the sequence once, so later enumerations do not re-run the caller's query.
            _notificationsInfo = notificationsInfo.ToList();
            _notificationFactory = notificationFactory ?? throw new ArgumentNullException(nameof(notificationFactory));
            _appLifetime = appLifetime ?? throw new ArgumentNullException(nameof(appLifetime));
            _systemNotificationsChannel =
                systemNotificationsChannel ?? throw new ArgumentNullException(nameof(systemNotificationsChannel));
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            _logging = logging ?? throw new ArgumentNullException(nameof(logging));
            // Wraps the supplied function so the interval never drops below MinimumUpdateInterval.
            // For example, 10 seconds becomes 30, 60 seconds stays 60, and an exception from the
            // function also yields 30.
            _updateIntervalFunc = () =>
            {
                try
                {
                    var value = updateIntervalFunc();
                    return value > MinimumUpdateInterval ? value : MinimumUpdateInterval;
                }
                catch
                {
                    return MinimumUpdateInterval;
                }
            };
            _appLifetime.Started += OnAppFunctionalityHasBeenStarted;
            _appLifetime.Stopped += OnAppFunctionalityHasBeenStopped;
        }

        /// <summary>
        /// Goes through the same started and in-progress checks, so it can be dropped or merged
        /// with a show already running.
        /// </summary>
        public void UpdateNow()
        {
            ShowNotification();
        }

        private void OnAppFunctionalityHasBeenStarted()
        {
            DiagnosticLog("Starting timer and subscribing to event updates");

            foreach (var info in _notificationsInfo)
            {
                info.Updated += OnAppStatusNotificationInfoUpdated;
            }

            var interval = _updateIntervalFunc();
            DiagnosticLog($"Use `{interval}` as timer interval between updates");

            // Swaps in the new timer before disposing any old one, so repeated Started events
            // leave a single live timer.
            var timer = Interlocked.Exchange(ref _updateAppStatusNotificationTimer,
                            Clock.CreateTimer(_clock, ShowNotification, interval));
            timer?.Dispose();
            // Applies the freshly computed interval to the timer just stored.
            ResetNotificationTimer();
            DiagnosticLog("Started timer and subscribed to event updates");
        }

        private void OnAppFunctionalityHasBeenStopped()
        {
            DiagnosticLog("Stopping timer and unsubscribing from event updates");
            foreach (var info in _notificationsInfo)
            {
                info.Updated -= OnAppStatusNotificationInfoUpdated;
            }

            var timer = Interlocked.Exchange(ref _updateAppStatusNotificationTimer, null);
            timer?.Dispose();

            // Clears the field atomically before removing, so only one caller removes a given
            // notification.
            var currentNotification = Interlocked.Exchange(ref _currentNotification, null);
            if (currentNotification != null)
            {
                _systemNotificationsChannel.Remove(currentNotification);
            }

            DiagnosticLog("Stopped timer, unsubscribed from event updates and dismiss existing app status notification");
        }

        private void DiagnosticLog(string message)
        {
            _logging.Diagnostic($"[{nameof(AppStatusNotificationManager)}] {message}");
        }

        private void OnAppStatusNotificationInfoUpdated(IAppStatusNotificationInfo info)
        {
            ShowNotification();
        }

        private void ShowNotification()
        {
            DiagnosticLog("Attempt to show app status notification");

            // Requests made while the app is not started are discarded and do not touch the
            // counter.
            if (!_appLifetime.IsStarted)
            {
                DiagnosticLog("Cannot show app status notification while app is not started");
                return;
            }

            // Only the call that moves the counter from 0 to 1 proceeds. Later calls just raise
            // the count and return, and the running show picks them up when it finishes.
            var pendingShowActions = Interlocked.Increment(ref _pendingShowActions);
            if (pendingShowActions > 1)
            {
                DiagnosticLog("There is a app status notification show in progress");
                return;
            }

            // Pushes the next periodic tick a full interval away, because a show is happening now.
            ResetNotificationTimer();
            // Deferred query: IsVisible is read when the factory enumerates it, not at this line.
            var visibleBasedNotificationInfo = _notificationsInfo.Where(info => info.IsVisible);
            _notificationFactory.GetNotificationAsync(visibleBasedNotificationInfo)
                .ContinueWith(task =>
                {
                    // Cancellation, a fault or a null result counts as failure; returning false
                    // skips the throttle delay below.
                    if (task.IsCanceled || task.IsFaulted || task.Result == null)
                    {
                        var reason = task.IsCanceled
                            ? "It was cancelled"
                            : (task.IsFaulted ? task.Exception.InnerException.Message : "Null received");
                        DiagnosticLog($"Could not get app status notification itself. {reason}");
                        return false;
                    }

                    var notification = task.Result;
                    // CompareExchange with null for both values is used as an atomic read of the
                    // field.
                    var currentNotification = Interlocked.CompareExchange(ref _currentNotification, null, null);
                    if (currentNotification != null)
                    {
                        // A notification with a different Id is removed first, so the channel does
                        // not keep two status notifications.
                        if (currentNotification.Id != notification.Id)
                        {
                            DiagnosticLog($"Remove current app status notification `{currentNotification.Id}` which is different than new `{notification.Id}`");
                            _systemNotificationsChannel.Remove(currentNotification);
                        }

                        // An equal notification is not shown again. This continuation still
                        // returns true, so the throttle delay applies.
                        if (notification.Equals(currentNotification))
                        {
                            DiagnosticLog(
                                $"App status notification `{notification.Id}` description was not changed. Do not show it.");
                            return true;
                        }
                    }

                    DiagnosticLog($"Show app status notification `{notification.Id}`");
                    _systemNotificationsChannel.Show(notification);
                    // Recorded only after Show, so the next comparison is made against what is
                    // actually displayed.
                    Interlocked.Exchange(ref _currentNotification, notification);
                    DiagnosticLog($"Keep app status notification `{notification.Id}` as last shown");

                    return true;
                })
                .ContinueWith(async task =>
                {
                    if (task.Result)
                    {
                        await Task.Delay(UpdateNotificationThrottling);
                    }

                    // Clears the counter only after the throttle. For example, three updates
                    // during the 5 second delay leave the counter at 4, and they trigger exactly
                    // one more ShowNotification.
                    var newOperations = Interlocked.Exchange(ref _pendingShowActions, 0);
                    DiagnosticLog("Reset the progress of showing a app status notification");
                    if (newOperations > 1)
                    {
                        ShowNotification();
                    }
                });
        }

        private void ResetNotificationTimer()
        {
            // CompareExchange with null for both values is an atomic read; no timer exists before
            // the first Started or after Stopped.
            var notificationTimer = Interlocked.CompareExchange(ref _updateAppStatusNotificationTimer, null, null);
            if (notificationTimer == null)
            {
                return;
            }

            var interval = _updateIntervalFunc();
            DiagnosticLog($"Reset timer with `{interval}` interval between updates");
            notificationTimer.Change(interval);
        }
    }
}
