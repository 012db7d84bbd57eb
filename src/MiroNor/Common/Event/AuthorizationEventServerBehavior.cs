/*
 * Gates each event server client by the domain of its last successful authentication. The first
 * time an outgoing authentication request is seen, it is marked and its ClientId is recorded as
 * pending, and the known domain is cleared. The reply with that id sets or clears the pending
 * state and, on success, stores the domain. Later outgoing events are tagged with the domain.
 * Incoming tagged events pass only when their domain matches. Untagged events in either direction
 * are dropped while authentication is required and no domain is known.
 */
using System;
using System.Security.Authentication;
using System.Security.Cryptography;

using MiroNor.Common.Config;

using Newtonsoft.Json.Converters;

using static System.Linq.Expressions.Expression;
using static System.Reflection.BindingFlags;

namespace MiroNor.Common.Event
{
    public sealed class AuthorizationEventServerBehavior : IEventServerBehavior
    {
        /// <summary>
        /// Parameter key under which the domain Guid travels on events.
        /// </summary>
        public static readonly ParameterDefinition<Guid> DomainId =
            new ParameterDefinition<Guid>(".domainId");

        private sealed class Client : EventServerClientBehaviorBase
        {
            /// <summary>
            /// Marks a request that has already been handled, so another pass through SendingEvent
            /// does not reset the pending state again.
            /// </summary>
            private static readonly ParameterDefinition<bool> Ignore =
                new ParameterDefinition<bool>(".evAuthIgnore", false);

            private readonly bool _isAuthenticationRequired;
            private Guid? _pendingRequest;
            private Guid? _domainId;

            public Client(bool isAuthenticationRequired)
            {
                _isAuthenticationRequired = isAuthenticationRequired;
            }

            /// <summary>
            /// Receiving is blocked only while authentication is required and the client has
            /// neither sent a request nor obtained a domain.
            /// </summary>
            public override bool BlocksReceivingEvents
            {
                get
                {
                    return _isAuthenticationRequired && !_pendingRequest.HasValue && !_domainId.HasValue;
                }
            }

            public override void SendingEvent(ref Event @event)
            {
                const string AUTH_REQ = AuthenticationRequestEvent.EventName;

                // An unmarked outgoing request starts a new authentication: it is marked, its id
                // becomes pending and the previous domain is forgotten, so all events are dropped
                // until the reply.
                if (@event.Name == AUTH_REQ && !@event.Get(Ignore))
                {
                    @event = @event.AsWritable().Set(Ignore, true);
                    _pendingRequest = @event.ClientId;
                    _domainId = null;

                    return;
                }

                // Without a domain, events are dropped only when authentication is required;
                // otherwise they pass untagged.
                if (!_domainId.HasValue)
                {
                    if (_isAuthenticationRequired)
                        @event = null;

                    return;
                }

                Guid domainId;
                // A domain the sender already set is kept; only untagged events get the client's
                // domain.
                if (!@event.TryGet(DomainId, out domainId))
                {
                    @event = @event.AsWritable().Set(DomainId, _domainId.Value);
                }
            }

            public override void ReceivingEvent(ref Event @event)
            {
                Guid domainId;

                // The reply to the pending request is handled first and delivered unchanged, even
                // though this client has no domain yet.
                if (@event.ClientId == _pendingRequest)
                {
                    switch (@event.Name)
                    {
                        case AuthenticationFailedEvent.EventName:
                            _pendingRequest = null;
                            return;

                        case AuthenticationSuccessEvent.EventName:
                            _pendingRequest = null;

                            var ase = EventBuilder.TryParse<AuthenticationSuccessEvent>(@event);
                            // If the payload cannot be parsed, the pending id is still cleared but
                            // no domain is set, so the client stays unauthenticated.
                            if (ase)
                                _domainId = ase.Value.DomainId;

                            return;
                    }
                }

                if (@event.TryGet(DomainId, out domainId))
                {
                    // Compared with the nullable field, so when no domain is known every tagged
                    // event is dropped, e.g. a tagged event arriving before any success.
                    if (domainId != _domainId)
                        @event = null;

                    return;
                }

                // Untagged events pass once a domain is known, or always when authentication is
                // not required.
                if (_isAuthenticationRequired && _domainId == null)
                    @event = null;
            }
        }

        private readonly bool _isAuthenticationRequired;

        public AuthorizationEventServerBehavior(bool isAuthenticationRequired)
        {
            _isAuthenticationRequired = isAuthenticationRequired;
        }

        public bool IsAuthenticationRequired { get { return _isAuthenticationRequired; } }

        /// <summary>
        /// Each client gets its own state; the client argument is not used.
        /// </summary>
        public IEventServerClientBehavior ForClient(IEventServerClient client)
        {
            return new Client(IsAuthenticationRequired);
        }

        void IDisposable.Dispose()
        {
        }
    }
}
