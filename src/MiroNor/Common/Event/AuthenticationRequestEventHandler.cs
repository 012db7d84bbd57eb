/*
 * Base for authentication services that answer request events. The constructor registers for
 * AuthenticationRequestEvent, then announces AuthenticationServiceStartedEvent, which makes
 * waiting AuthenticationByEvent instances resend. Each request is passed to the derived
 * Authenticate, and the outcome is returned as a success or failed event keyed by the request's
 * ClientId.
 */
using System;
using System.Security.Authentication;

using MiroNor.Common.Log;
using MiroNor.Common.Interfaces;

using static System.Environment;
using MiroNor.Common.Primitives;

namespace MiroNor.Common.Event
{
    public abstract class AuthenticationRequestEventHandler : IDisposable
    {
        private readonly IEventService _eventService;
        private readonly EventRegistrations _authRequestRegistration;

        public AuthenticationRequestEventHandler(IEventService eventService)
        {
            _eventService = eventService;
            _authRequestRegistration = new EventRegistrations(eventService);

            _authRequestRegistration.Add<AuthenticationRequestEvent>(OnAuthRequest);

            // If the announcement throws, the registration just added is released before the
            // exception is rethrown.
            try
            {
                _eventService.SendEvent(new AuthenticationServiceStartedEvent());
            }
            catch
            {
                _authRequestRegistration.Dispose();
                throw;
            }
        }

        private void OnAuthRequest(AuthenticationRequestEvent are)
        {
            MethodResult<IUserInfo> result;
            Credential credential;

            // Reading the credential is inside the try block, so a request with an empty username
            // or password becomes a failed event whose flag is false, because the error is an
            // ArgumentNullException.
            try
            {
                credential = are.Credential;
                result = Authenticate(credential);
                // A success without a user is treated as a rejected credential rather than being
                // sent on as a null user.
                if (result.IsSuccess && result.Value == null)
                    result = InvalidCredential(credential);
            }
            catch (Exception e)
            {
                // Any exception from Authenticate becomes a failed result through the assignment,
                // so nothing thrown here escapes to the event service.
                result = e;
            }

            if (result.IsSuccess)
            {
                _eventService.SendEvent(
                    new AuthenticationSuccessEvent(result.Value, are.ClientId));
            }
            else
            {
                // Only InvalidCredentialException sets the flag, and the client later rebuilds it
                // as that exception type; every other error comes back as AuthenticationException.
                var invalidCredential = (result.Error is InvalidCredentialException);

                _eventService.SendEvent(
                    new AuthenticationFailedEvent(result.Error.Message, invalidCredential, are.ClientId));
            }
        }

        /// <summary>
        /// Builds the standard rejection, with a message that names the username, for derived
        /// classes and for the null-user case above.
        /// </summary>
        protected static InvalidCredentialException InvalidCredential(Credential credential)
        {
            return new InvalidCredentialException(
                "Invalid username + password combination for username " + credential.Username);
        }

        protected abstract MethodResult<IUserInfo> Authenticate(Credential credential);

        public virtual void Dispose()
        {
            _authRequestRegistration.Dispose();
        }
    }
}
