/*
 * Reports a failed authentication for one request id, carrying the reason text and whether the
 * credential itself was rejected.
 */
using System;
using System.Security.Authentication;

namespace MiroNor.Common.Event
{
    public sealed class AuthenticationFailedEvent : EventPrototype
    {
        public const string EventName = "nb.event.auth.failed";

        /// <summary>
        /// Marked obsolete as an error, so code that calls it directly does not compile; only
        /// reflection can use it.
        /// </summary>
        [Obsolete("This constructor is only used for reflection.", true)]
        public AuthenticationFailedEvent()
            : base(EventName)
        {
        }

        public AuthenticationFailedEvent(string reason, bool invalidCredential, Guid requestId)
            : base(EventName, requestId)
        {
            Reason = reason;
            InvalidCredential = invalidCredential;
        }

        public string Reason { get; set; }
        public bool InvalidCredential { get; set; }

        /// <summary>
        /// Rebuilt on each read: InvalidCredentialException when InvalidCredential is true,
        /// otherwise AuthenticationException, both with Reason as the message.
        /// </summary>
        [EventBuilder.Ignore]
        public Exception Exception
        {
            get
            {
                return InvalidCredential
                    ? (Exception) new InvalidCredentialException(Reason)
                    : new AuthenticationException(Reason);
            }
        }
    }
}
