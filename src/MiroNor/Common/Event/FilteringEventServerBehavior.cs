/*
 * Gives each event server client its own filter collection, fed by RegisterFilter and
 * DeregisterFilter. Incoming events that no registered filter matches are dropped, and receiving
 * is blocked while the client has no filters. Outgoing events pass untouched.
 */
using System;
using System.Collections.Generic;

namespace MiroNor.Common.Event
{
    public sealed class FilteringEventServerBehavior : IEventServerBehavior
    {
        private sealed class Client : IEventServerClientBehavior
        {
            private readonly IEventFilterCollection _filters = new SimpleEventFilterCollection();

            bool IEventServerClientBehavior.BlocksSendingEvents { get { return false; } }

            public bool BlocksReceivingEvents
            {
                get
                {
                    // A client that has registered nothing receives nothing, so the server can
                    // skip it entirely.
                    return _filters.IsEmpty;
                }
            }

            public void RegisterFilter(ref EventFilter filter)
            {
                _filters.Add(filter);
            }

            public void DeregisterFilter(ref EventFilter filter)
            {
                _filters.Remove(filter);
            }

            void IEventServerClientBehavior.SendingEvent(ref Event @event)
            {
            }

            public void ReceivingEvent(ref Event @event)
            {
                // Setting the ref argument to null drops the event for this client only.
                if (!_filters.Matches(@event))
                    @event = null;
            }

            public void Dispose()
            {
                _filters.Dispose();
            }
        }

        public IEventServerClientBehavior ForClient(IEventServerClient client)
        {
            return new Client();
        }

        void IDisposable.Dispose()
        {
        }
    }
}
