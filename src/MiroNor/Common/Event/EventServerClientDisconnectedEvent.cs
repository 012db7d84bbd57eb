/*
 * Payload of the event announcing that a client left an event server, with the client and server
 * ids.
 */
using System;

namespace MiroNor.Common.Event
{
    public sealed class EventServerClientDisconnectedEvent : EventPrototype
    {
        /// <summary>
        /// Private, so this event is selected by type rather than by name constant.
        /// </summary>
        private const string EventName = "nb.event.disconnected";

        [Obsolete("This constructor is only used for reflection.", true)]
        public EventServerClientDisconnectedEvent()
            : base(EventName)
        {
        }

        public EventServerClientDisconnectedEvent(Guid clientId, Guid serverId)
            : base(EventName)
        {
            this.ClientId = clientId;
            this.ServerId = serverId;
        }

        public Guid ClientId { get; set; }
        public Guid ServerId { get; set; }
    }
}
