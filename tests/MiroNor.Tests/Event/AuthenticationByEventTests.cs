using System;
using System.Security.Authentication;
using System.Threading.Tasks;
using Xunit;

namespace MiroNor.Tests.Event
{
    using MiroNor.Common.Event;
    using MiroNor.Common.Log;
    using MiroNor.Common.Primitives;

    /// <summary>Sign-in by events: a request event answered by a success or failed event of an authentication handler.</summary>
    public class AuthenticationByEventTests
    {
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task RequestIsAnsweredBySuccessOrFailure()
        {
            var dispatcher = new TestEventDispatcher();
            using var service = new EventService(dispatcher, LogContextFactory.Null);
            var alice = new UserInfo(Guid.NewGuid(), "alice", Domain.New("acme")) { LastName = "Liddell" };

            // asked before the handler runs: nobody hears it, but the handler's start event makes it go out again
            using var early = new AuthenticationByEvent(service, "alice", "secret");
            // Started after the early request. Its start event makes that request go out again.
            using var handler = new TestAuthenticationRequestEventHandler(service, alice);
            using var wrong = new AuthenticationByEvent(service, "bob", "secret");
            // TestEventDispatcher holds every event until ProcessAll, so nothing is answered
            // before this call.
            dispatcher.ProcessAll();

            var user = await early.UserInfo.WaitAsync(Bound);
            Assert.Equal((alice.Id, "alice", "Liddell", alice.Domain.Huid, "acme"),
                (user.Id, user.UserName, user.LastName, user.Domain.Huid, user.Domain.Name));
            // An unknown user name fails with InvalidCredentialException, and the message names
            // the user.
            var error = await Assert.ThrowsAsync<InvalidCredentialException>(() => wrong.UserInfo.WaitAsync(Bound));
            Assert.Contains("bob", error.Message);

            using var other = new EventService(new SimpleEventDispatcher(), LogContextFactory.Null);
            // A handler with a null user cannot answer. The SimpleEventDispatcher delivers at
            // once, so no ProcessAll is needed.
            using var noSource = new TestAuthenticationRequestEventHandler(other, null);
            using var failed = new AuthenticationByEvent(other, "alice", "secret");
            await Assert.ThrowsAsync<AuthenticationException>(() => failed.UserInfo.WaitAsync(Bound)); // not an invalid credential
        }
    }
}
