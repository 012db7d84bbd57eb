/*
 * Carries a username and password for one request id as plain string properties; the Credential
 * property rebuilds the credential object from them.
 */
using System;

namespace MiroNor.Common.Event
{
    public sealed class AuthenticationRequestEvent : EventPrototype
    {
        public const string EventName = "nb.event.auth.request";

        [Obsolete("This constructor is only used for reflection.", true)]
        public AuthenticationRequestEvent()
            : base(EventName)
        {
        }

        public AuthenticationRequestEvent(Credential credential, Guid requestId)
            : base(EventName, requestId)
        {
            // Null is rejected, so an outgoing request always has both fields set.
            if (credential == null)
                throw new ArgumentNullException("credential");

            Username = credential.Username;
            Password = credential.Password;
        }

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Goes through the Credential constructor, which throws ArgumentNullException when a
        /// received event has an empty or missing username or password.
        /// </summary>
        [EventBuilder.Ignore]
        public Credential Credential
        {
            get { return new Credential(Username, Password); }
        }
    }
}
