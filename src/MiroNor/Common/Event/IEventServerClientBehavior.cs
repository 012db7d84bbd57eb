/*
 * Per-client hooks that can block events in either direction; the ref parameters let each hook
 * replace the filter or event object the caller holds.
 */
using System;

namespace MiroNor.Common.Event
{
    public interface IEventServerClientBehavior : IDisposable
    {
        bool BlocksSendingEvents { get; }

        bool BlocksReceivingEvents { get; }

        void RegisterFilter(ref EventFilter filter);

        void DeregisterFilter(ref EventFilter filter);

        void SendingEvent(ref Event @event);

        void ReceivingEvent(ref Event @event);
    }
}
