/*
 * Payload of the event announcing that a client joined an event server, with the client and server
 * ids.
 */
using System;

namespace MiroNor.Common.Event
{
    public sealed class EventServerClientConnectedEvent : EventPrototype
    {
        /// <summary>
        /// Private, so listeners select this event by type, as AuthenticationByEvent does.
        /// </summary>
        private const string EventName = "nb.event.connected";

        [Obsolete("This constructor is only used for reflection.", true)]
        public EventServerClientConnectedEvent()
            : base(EventName)
        {
        }

        public EventServerClientConnectedEvent(Guid clientId, Guid serverId)
            : base(EventName)
        {
            this.ClientId = clientId;
            this.ServerId = serverId;
        }

        public Guid ClientId { get; set; }
        public Guid ServerId { get; set; }
    }
}
