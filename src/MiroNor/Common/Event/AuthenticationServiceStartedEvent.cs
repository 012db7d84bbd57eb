/*
 * Payload-free event that AuthenticationRequestEventHandler sends when it is constructed;
 * AuthenticationByEvent resends its pending request when this event arrives.
 */
using System.Security.Authentication;

namespace MiroNor.Common.Event
{
    public sealed class AuthenticationServiceStartedEvent : EventPrototype
    {
        public const string EventName = "nb.event.auth.started";

        public AuthenticationServiceStartedEvent()
            : base(EventName)
        {
        }
    }
}
