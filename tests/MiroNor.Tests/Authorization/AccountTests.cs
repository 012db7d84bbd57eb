/*
 * Exercises the authorization module's account, sign-in and PIN logic through its view models and
 * services directly. AuthApp starts these pieces, and StandIns runs the servers they talk to. Each
 * test checks settings, snackbar messages and tokens held by the server. Sign-in names pass
 * through servers.SignInName first. Each async step is bounded by WaitAsync(AuthApp.Wait), so a
 * hang fails the test and does not block it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Authorization.Portable.Guard;
using MiroNor.Authorization.Portable.ViewModels;
using MiroNor.Common.Configuration;
using MiroNor.Tests.Portable;
using MiroNor.Tests.TestSupport;
using Xunit;

namespace MiroNor.Tests.Authorization
{
    /// <summary>The account, clearing the sign-in info, the PIN guard and the terms, through 004's view models and services.</summary>
    [Collection(RuntimeCollection.Name)]
    public class AccountTests
    {
        [Fact]
        public async Task TheAccountShowsTheUserAndSignsOut()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            // SignInAsync returns whether sign-in succeeded, and the assertion needs it to be
            // true.
            Assert.True(await app.Service.SignInAsync(servers.SignInName("alice@acme")).WaitAsync(AuthApp.Wait));
            var account = app.Get<AccountViewModel>();
            var events = new ConcurrentQueue<string>();
            // A concurrent queue records both events in the order they are raised, whichever
            // thread raises them.
            app.Service.SignOut += () => events.Enqueue("SignOut");
            app.Service.SignedOut += () => events.Enqueue("SignedOut");

            await account.SyncAsync();
            // The tuple compares the four fields in one assertion. The authorization server field
            // is the local loopback address.
            Assert.Equal(("alice", "acme", "acme", "127.0.0.1"), (account.Username, account.Domain, account.Company, account.AuthorizationServer));
            // Both times are stored in UTC and shown converted to local time in the general "G"
            // format.
            Assert.Equal(app.Settings.TokenExpiresAt.ToLocalTime().ToString("G"), account.TokenExpiresAt);
            Assert.Equal(app.Settings.SignedInAt.ToLocalTime().ToString("G"), account.SignedInAt);

            // The token is captured before sign-out, because sign-out clears it from the settings.
            var token = app.Settings.AccessToken;
            Assert.True(await account.SignOutAsync().WaitAsync(AuthApp.Wait));

            // SignOut must be raised before SignedOut.
            Assert.Equal(new[] { "SignOut", "SignedOut" }, events);
            Assert.Null(servers.Authorization.Tokens.Find(token, false)); // the server revoked the session's tokens
            Assert.Null(app.Settings.AccessToken);
            Assert.Null(app.Settings.RefreshToken);
            Assert.False(await app.Service.IsAuthenticated());
        }

        [Fact]
        public async Task ClearingTheSignInInfoForgetsTheUserAndTheSettings()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            var viewModel = app.Get<SignInByUsernameViewModel>();
            viewModel.Username = servers.SignInName("alice@acme");
            await viewModel.SignInAsync().WaitAsync(AuthApp.Wait);
            Assert.Equal(viewModel.Username, app.Settings.Username);

            await viewModel.ClearSignInInfoAsync().WaitAsync(AuthApp.Wait);

            // The snackbar message and the username reset can come after the call returns, so they
            // are polled.
            Assert.True(PortableRuntime.Eventually(() => app.SnackBar.Messages.Contains("Sign-in info cleared.") && viewModel.Username == null));
            var manager = app.Get<ISettingsManager>();
            // The remembered sign-in attempt name is removed as well as the saved username.
            Assert.Null(manager.GetOrDefault<string>("Attempt.SignIn.Username"));
            Assert.Null(app.Settings.Username);
            Assert.Null(manager.GetPersistedRemoteSettingsHash()); // 016's part: the stored remote settings are gone too
        }

        [Fact]
        public async Task ThePinCodeGuardChecksTheAdminPinOnceOneIsConfigured()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            var guard = app.Get<IPinCodeGuard>();
            // With no PIN configured, the guard refuses activation and accepts any deactivation
            // input, even an empty one.
            Assert.False(guard.CanActivate());
            Assert.True(guard.CanDeactivate(""));

            // Loading the unauthenticated settings for the domain brings in the admin PIN from the
            // base section.
            await app.Get<ISettingsManager>().LoadUnauthenticated("acme", servers.Host.BaseAddress.AbsoluteUri).WaitAsync(AuthApp.Wait); // base: AdminPinCode 1234

            Assert.True(guard.CanActivate());
            // A wrong PIN is refused and reported once through the snackbar. The configured PIN is
            // accepted.
            Assert.False(guard.CanDeactivate("0000"));
            Assert.Equal(new[] { "Invalid pin" }, app.SnackBar.Messages);
            Assert.True(guard.CanDeactivate("1234"));
        }

        [Fact]
        public async Task TheTermsComeWithTheSettingsAndAnotherUserResetsTheAcceptedOnes()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            var viewModel = app.Get<SignInByUsernameViewModel>();
            var userChanged = new ConcurrentQueue<bool>();
            viewModel.AfterSignedIn += e => userChanged.Enqueue(e.UserChanged);
            viewModel.Username = servers.SignInName("alice@acme");
            await viewModel.SignInAsync().WaitAsync(AuthApp.Wait);
            // Both sets of terms arrive with the settings loaded at sign-in.
            Assert.Equal("Messages sent to this device are for the person signed in.", app.Settings.GenericTermsAndConditions.ToString());
            Assert.Equal("Terms of acme: answer alerts promptly.", app.Settings.CustomerTermsAndConditions.ToString());
            var manager = app.Get<ISettingsManager>();
            // The update callback returns the same value, so the entry reads as accepted whether
            // or not it existed before.
            manager.AddOrUpdate("AcceptedGenericTermsAndConditions", "<mlText>accepted</mlText>", (k, v) => "<mlText>accepted</mlText>"); // as the terms dialog stores its answer

            viewModel.Username = servers.SignInName("bob@acme");
            await viewModel.SignInAsync().WaitAsync(AuthApp.Wait);

            // The first sign-in reports no user change. The second, under another user, reports
            // one.
            Assert.Equal(new[] { false, true }, userChanged);
            // The user change wipes the accepted terms, and the current access token now belongs
            // to the new user.
            Assert.Null(manager.GetOrDefault<string>("AcceptedGenericTermsAndConditions"));
            Assert.Equal("bob@acme", servers.Authorization.Tokens.Find(app.Settings.AccessToken, false).Identity.Name);
        }
    }
}
