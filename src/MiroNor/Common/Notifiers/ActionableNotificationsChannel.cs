/*
 * Keeps the notification list in an inner NotificationsChannel but shows notifications through an
 * actionable notifier, which can also register templates and take a scheduled time. The Add
 * overloads that accept a scheduled time store the notification without letting the inner channel
 * show it, then call the notifier directly so the time reaches it. Interval adds, lookups,
 * removal, resolution and counts go straight to the inner channel, and its ChannelChanged events
 * are re-raised with this channel as sender.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Notification;
using MiroNor.Common.Timing;

namespace MiroNor.Common.Notifiers
{
    public class ActionableNotificationsChannel : IActionableNotificationsChannel
    {
        private readonly IActionableNotifier _notifier;
        private readonly NotificationsChannel _channel;

        public ActionableNotificationsChannel(IActionableNotifier notifier, IClock clock)
        {
            _notifier = notifier;
            // The inner channel is given the same notifier, so its Withdraw and repeated Notify
            // calls act on the same display.
            _channel = new NotificationsChannel(notifier, clock);
            _channel.ChannelChanged += RaiseChannelChanged;
        }

        public void RegisterTemplate(IActionableNotificationTemplate template)
        {
            _notifier.RegisterTemplate(template);
        }

        void INotificationsChannel.Add(IResolvableNotification notification, bool show)
        {
            // show is forced to false here so the inner channel does not display it too; the
            // notifier is called below only when show is true.
            _channel.Add(notification, false, null);
            if (show) _notifier.Notify(notification);
        }

        public void Add(IActionableNotification notification, bool show, DateTime? scheduledTime)
        {
            _channel.Add(notification, false, scheduledTime);
            if (show) _notifier.Notify(notification, scheduledTime);
        }

        private void RaiseChannelChanged(object sender, NotificationsChannelEventArgs e)
        {
            ChannelChanged?.Invoke(this, e);
        }

        void INotificationsChannel.Add(IResolvableNotification notification, bool show, DateTime? scheduledTime)
        {
            _channel.Add(notification, false, scheduledTime);
            if (show) _notifier.Notify(notification, scheduledTime);
        }

        /// <summary>
        /// Unlike the other Add overloads, show is passed through, so the inner channel shows the
        /// notification and repeats it on its timer.
        /// </summary>
        public void Add(IResolvableNotification notification, bool show, TimeSpan interval) =>
            _channel.Add(notification, show, interval);

        public void Remove(IResolvableNotification notification) => _channel.Remove(notification);

        public IResolvableNotification FindByType(Guid type) => _channel.FindByType(type);

        void INotificationsChannel.Show(IResolvableNotification notification) => _channel.Show(notification);

        public IEnumerable<IResolvableNotification> GetAll() => _channel.GetAll();

        public void RemoveAll() => _channel.RemoveAll();

        public async Task<bool> TryResolve(IResolvableNotification notification) => await _channel.TryResolve(notification);

        public async Task<bool> TryResolve(Guid typeId) => await _channel.TryResolve(typeId);

        public int Count() => _channel.Count();

        public void NotifyWithMessage(string message) => _channel.NotifyWithMessage(message);

        public event EventHandler<NotificationsChannelEventArgs> ChannelChanged;
    }
}
