/*
 * Carries the channel's notification count after a change.
 */
using System;

namespace MiroNor.Common.Notifiers
{
    public class NotificationsChannelEventArgs : EventArgs
    {
        public NotificationsChannelEventArgs(int count) => Count = count;
        public int Count { get; }
    }
}
