/*
 * Authenticates a credential by a round trip of events. The constructor registers listeners
 * filtered on a fresh request id, then sends an AuthenticationRequestEvent that carries the
 * credential and that id. A matching success or failure event completes the UserInfo task with the
 * user or with the failure's exception, and drops every registration. Service-started and
 * client-connected events cause the same request to be sent again, so a handler that starts
 * listening later still receives it. Dispose drops the registrations and cancels the task if it is
 * still open.
 */
using System;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;

using MiroNor.Common.Interfaces;

using static System.Linq.Expressions.Expression;

namespace MiroNor.Common.Event
{
    public sealed class AuthenticationByEvent : IDisposable
    {
        private static readonly WeakReference<AuthenticationByEvent> _instance = new WeakReference<AuthenticationByEvent>();

        public static AuthenticationByEvent Instance
        {
            get { return _instance.GetOrSet(() => new AuthenticationByEvent()); }
        }

        private readonly EventRegistrations _registrations;
        /// <summary>
        /// Completed at most once; the Try* calls below do nothing after the first outcome,
        /// whichever path sets it.
        /// </summary>
        private readonly TaskCompletionSource<IUserInfo> _userInfo = new TaskCompletionSource<IUserInfo>();
        private readonly Credential _credential;
        /// <summary>
        /// Sent as the request's ClientId, and the only value the success and failure filters
        /// accept, so replies to other instances are ignored.
        /// </summary>
        private readonly Guid _requestId = Guid.NewGuid();

        private AuthenticationByEvent()
            : this(EventServiceFactory.Create(), Maybe<Credential>.Nothing)
        {
        }

        public AuthenticationByEvent(IEventService eventService,
            string username, string password)
            : this(eventService, new Credential(username, password))
        {
        }

        public AuthenticationByEvent(IEventService eventService,
            Maybe<Credential> credential)
        {
            if (eventService == null)
                throw new ArgumentNullException("eventService");
            // A present credential that is null is rejected here; an absent credential is allowed
            // and handled below.
            if (credential.HasValue && credential.Value == null)
                throw new ArgumentNullException("credential");

            _registrations = new EventRegistrations(eventService);

            // With no credential, no listeners are added and nothing is sent; the task is
            // cancelled at once and Username returns null.
            if (!credential.HasValue)
            {
                _userInfo.SetCanceled();
                return;
            }

            _credential = credential.Value;

            // Listeners are added before the first send so that a reply arriving straight away
            // finds them.
            try
            {
                AddRegistrations();
                SendRequest(_requestId);
            }
            catch
            {
                // Releases any listeners already added if registering or sending throws, then
                // rethrows to the caller.
                _registrations.Dispose();
                throw;
            }
        }

        private void AddRegistrations()
        {
            _registrations.Add(EventMetaData<AuthenticationSuccessEvent>.Filter.Where(are => are.ClientId == _requestId),
                OnAuthSuccess);

            _registrations.Add(EventMetaData<AuthenticationFailedEvent>.Filter.Where(afe => afe.ClientId == _requestId),
                OnAuthFailed);

            // Resending on these events repeats the request when the service or connection appears
            // after construction.
            _registrations.Add<AuthenticationServiceStartedEvent>(
            _ =>
            {
                SendRequest(_requestId);
            });

            _registrations.Add<EventServerClientConnectedEvent>(
            _ =>
            {
                SendRequest(_requestId);
            });
        }

        public string Username
        {
            get { return _credential?.Username; }
        }

        public Task<IUserInfo> UserInfo
        {
            get { return _userInfo.Task; }
        }

        private void SendRequest(Guid requestId)
        {
            _registrations.EventService.SendEvent(
                new AuthenticationRequestEvent(_credential, requestId));
        }

        private void OnAuthSuccess(AuthenticationSuccessEvent ase)
        {
            // Registrations are dropped before the task completes, so later duplicate replies or
            // resend triggers reach nothing.
            _registrations.Dispose();
            _userInfo.TrySetResult(ase.UserInfo);
        }

        private void OnAuthFailed(AuthenticationFailedEvent afe)
        {
            _registrations.Dispose();
            _userInfo.TrySetException(afe.Exception);
        }

        public void Dispose()
        {
            _registrations.Dispose();
            _userInfo.TrySetCanceled();
        }
    }
}
