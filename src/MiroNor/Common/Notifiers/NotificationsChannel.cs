/*
 * Keeps at most one notification per Type in a concurrent map, shows and withdraws them through a
 * resolvable notifier, and raises ChannelChanged with the new count when the map grows or shrinks.
 * Interval adds attach a clock timer that keeps withdrawing and re-notifying the same
 * notification; Remove and RemoveAll dispose those timers. Resolution asks the notification itself
 * through its TryResolve delegate and removes it on success.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Common.Extensions;
using MiroNor.Common.Notification;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Notifiers
{
    public class NotificationsChannel : INotificationsChannel
    {
        private readonly IResolvableNotifier _notifier;
        private readonly IClock _clock;

        private readonly ConcurrentDictionary<Guid, IResolvableNotification> _notifications =
            new ConcurrentDictionary<Guid, IResolvableNotification>();

        /// <summary>
        /// Timers are keyed by notification instance, not by Type.
        /// </summary>
        private readonly ConcurrentDictionary<IResolvableNotification, ITimer> _timers =
            new ConcurrentDictionary<IResolvableNotification, ITimer>();

        public NotificationsChannel(IResolvableNotifier notifier, IClock clock)
        {
            _notifier = notifier;
            _clock = clock;
        }

        public event EventHandler<NotificationsChannelEventArgs> ChannelChanged;

        void INotificationsChannel.Add(IResolvableNotification notification, bool show) => Add(notification, show);

        public void Add(IResolvableNotification notification, bool show = true, DateTime? scheduledTime = null)
        {
            // If an entry with the same Type exists, the new instance is not stored and no event
            // fires, but show still displays it.
            if (_notifications.TryAdd(notification.Type, notification))
                ChannelChanged?.Invoke(this, new NotificationsChannelEventArgs(_notifications.Count));
            if (show) Show(notification);
        }

        public void Add(IResolvableNotification notification, bool show, TimeSpan interval)
        {
            Add(notification, show);

            // Declared before assignment so the callback can refer to the timer and re-arm it.
            ITimer timer = null;
            timer = _clock.CreateTimer(() =>
            {
                try
                {
                    // Withdraw, a 500 ms pause, then Notify re-presents the notification;
                    // exceptions are swallowed so the re-arm step below still runs.
                    _notifier.Withdraw(notification);
                    Thread.Sleep(500.Milliseconds());
                    _notifier.Notify(notification);
                }
                catch
                {
                }

                try
                {
                    // Re-arming after each run makes the callback fire again one interval later;
                    // exceptions here are ignored.
                    timer.Change(interval);
                }
                catch
                {
                }
            });

            // Disposing an earlier timer for the same instance keeps two schedules from running
            // for it at once.
            if (_timers.TryRemove(notification, out ITimer previous))
                previous.Dispose();
            _timers[notification] = timer;
            timer.Change(interval);
        }

        public IResolvableNotification FindByType(Guid type)
        {
            IResolvableNotification result;
            return _notifications.TryGetValue(type, out result) ? result : null;
        }

        public void Show(IResolvableNotification notification)
        {
            _notifier.Notify(notification);
        }

        public void Remove(IResolvableNotification notification)
        {
            // Lookup is by Type, so the stored instance, which may differ from the argument, is
            // the one whose timer is disposed and which is withdrawn. An unlisted notification is
            // only withdrawn and raises no event.
            if (!_notifications.TryRemove(notification.Type, out var listed))
            {
                _notifier.Withdraw(notification); // shown (Show) without being listed
                return;
            }
            notification = listed;

            if (_timers.TryRemove(notification, out ITimer timer))
                timer.Dispose();

            ChannelChanged?.Invoke(this, new NotificationsChannelEventArgs(_notifications.Count));
            _notifier.Withdraw(notification);
        }

        public IEnumerable<IResolvableNotification> GetAll()
        {
            return _notifications.Values;
        }

        public void RemoveAll()
        {
            // ToList takes a snapshot so Remove can change the map during the loop; each removal
            // raises its own ChannelChanged.
            foreach (var notification in _notifications.Values.ToList())
                Remove(notification); // withdraws it and raises ChannelChanged
            // Any timers still left after the removals are cleared and disposed as well.
            var timers = _timers.Values.ToList();
            _timers.Clear();
            timers.ForEach(t =>
            {
                t.Dispose();
            });
        }

        public async Task<bool> TryResolve(IResolvableNotification notification)
        {
            // A null notification, as TryResolve(Guid) passes for an unknown type, or one with no
            // TryResolve delegate, counts as unresolved.
            if (notification?.TryResolve == null)
                return false;

            if (await notification.TryResolve())
            {
                Remove(notification);
                return true;
            }
            return false;
        }

        public Task<bool> TryResolve(Guid typeId) => TryResolve(FindByType(typeId));

        public int Count() => _notifications.Count;

        public void NotifyWithMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return;

            _notifier.Notify(message);
        }
    }
}
