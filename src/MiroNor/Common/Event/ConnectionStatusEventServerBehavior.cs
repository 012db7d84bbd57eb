/*
 * Announces each event server client: EventServerClientConnectedEvent when its behavior is created
 * and EventServerClientDisconnectedEvent when it is disposed. Both carry the client and server ids
 * and are sent through the client's own event service.
 */
using System;

namespace MiroNor.Common.Event
{
    public sealed class ConnectionStatusEventServerBehavior : IEventServerBehavior
    {
        private sealed class Client : EventServerClientBehaviorBase
        {
            private readonly IEventServerClient _client;

            public Client(IEventServerClient client)
            {
                _client = client;

                // Sent from the constructor, so calling ForClient itself emits the event;
                // AuthenticationByEvent resends its request when it sees it.
                _client.EventService.SendEvent(new EventServerClientConnectedEvent(
                    _client.Id, _client.ServerId));
            }

            public override void Dispose()
            {
                _client.EventService.SendEvent(new EventServerClientDisconnectedEvent(
                    _client.Id, _client.ServerId));
            }
        }

        public IEventServerClientBehavior ForClient(IEventServerClient client)
        {
            return new Client(client);
        }

        void IDisposable.Dispose()
        {
        }
    }
}
