/*
 * Authentication handler for tests that accepts only the configured user, matched by username
 * alone; the password is never checked.
 */
using System;
using System.Security.Authentication;

using MiroNor.Common.Log;
using MiroNor.Common.Interfaces;

using static System.Environment;

namespace MiroNor.Common.Event
{
    public sealed class TestAuthenticationRequestEventHandler : AuthenticationRequestEventHandler
    {
        private readonly IUserInfo _user;

        public TestAuthenticationRequestEventHandler(IEventService eventService, IUserInfo user)
            : base(eventService)
        {
            _user = user;
        }

        protected override MethodResult<IUserInfo> Authenticate(Credential credential)
        {
            // Without a user this fails as AuthenticationException, so the failed event has
            // InvalidCredential false and is distinct from a wrong username.
            if (_user == null)
            {
                return new AuthenticationException("Could not contact data source.");
            }
            // Ordinal case-sensitive string equality; any password is accepted for the matching
            // username.
            if (credential.Username == _user.UserName)
            {
                return new MethodResult<IUserInfo>(_user);
            }

            return InvalidCredential(credential);
        }
    }
}
