/*
 * Declares a channel holding resolvable notifications, which can be added at once, at a scheduled
 * time or on a repeating interval, found by type id, shown, listed, counted, removed or resolved,
 * with ChannelChanged raised for listeners.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroNor.Common.Notification;

namespace MiroNor.Common.Notifiers
{
    public interface INotificationsChannel
    {
        [Obsolete("Should be using overload with DateTime..")]
        void Add(IResolvableNotification notification, bool show = true);
        void Add(IResolvableNotification notification, bool show, DateTime? scheduledTime);
        void Add(IResolvableNotification notification, bool show, TimeSpan interval);
        void Remove(IResolvableNotification notification);
        IResolvableNotification FindByType(Guid type);
        void Show(IResolvableNotification notification);
        IEnumerable<IResolvableNotification> GetAll();
        void RemoveAll();
        /// <summary>
        /// Both TryResolve overloads yield a task of bool, so callers await whether resolution
        /// succeeded, either for a given notification or for one found by its type id.
        /// </summary>
        Task<bool> TryResolve(IResolvableNotification notification);
        Task<bool> TryResolve(Guid typeId);
        int Count();
        void NotifyWithMessage(string message);
        event EventHandler<NotificationsChannelEventArgs> ChannelChanged;
    }
}
