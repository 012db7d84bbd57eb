/*
 * Runs the app's authorization service and sign-in view model against the in-process servers from
 * StandIns. Each test starts fresh servers and a fresh app, signs in with a name of the form
 * user@company=>host, and checks both sides: the tokens and values in the app's settings, and the
 * tickets and sessions the server holds. The later tests build on a sign-in to cover refused
 * names, a restart on the same database, renewal once the server's clock has passed the token's
 * life, and a 401 on an API call.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.Portable.ViewModels;
using MiroNor.Common.Authorization;
using MiroNor.Common.Configuration;
using MiroNor.Tests.TestSupport;
using Xunit;
using DRSettings = MiroNor.DeviceRegistration.Portable.Settings;

namespace MiroNor.Tests.Authorization
{
    /// <summary>Signing in by name and staying signed in: 004's AuthorizationService and view model against the stand-in servers.</summary>
    [Collection(RuntimeCollection.Name)]
    public class SignInTests
    {
        /// <summary>
        /// Both events fire in order; then the stored access and refresh tokens are found at the
        /// server, and the settings hold the user, domain, expiry and the URIs the servers handed
        /// out.
        /// </summary>
        [Fact]
        public async Task SignInByNameLoadsTheSettingsSignsInOnTheWebAndKeepsTheToken()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            var events = new ConcurrentQueue<string>();
            app.Service.SignInSucceeded += () => events.Enqueue("SignInSucceeded");
            var viewModel = app.Get<SignInByUsernameViewModel>();
            viewModel.AfterSignedIn += e => events.Enqueue("AfterSignedIn, user changed: " + e.UserChanged);
            viewModel.Username = servers.SignInName("alice@acme");

            await viewModel.SignInAsync().WaitAsync(AuthApp.Wait);

            Assert.Equal(new[] { "SignInSucceeded", "AfterSignedIn, user changed: False" }, events);
            var settings = app.Settings;
            // Find's second argument is false for the access token here and true for the refresh
            // token below.
            var ticket = servers.Authorization.Tokens.Find(settings.AccessToken, false);
            Assert.Equal("alice@acme", ticket.Identity.Name);
            Assert.NotNull(servers.Authorization.Tokens.Find(settings.RefreshToken, true));
            Assert.Equal(ticket.Identity.GetUserRef(), settings.UserRef);
            Assert.Equal(viewModel.Username, settings.Username);
            Assert.Equal("acme", settings.SignInDomain);
            // Exact, because the app's clock has not moved and one hour is the lifetime StandIns
            // sets when none is given.
            Assert.Equal(app.Clock.UtcNow.AddHours(1), settings.TokenExpiresAt);
            // the unauthenticated settings named the servers, the authenticated ones the device registration
            Assert.Equal(servers.Url("signout"), settings.SignOutUri);
            Assert.StartsWith(servers.Host.BaseAddress.AbsoluteUri, app.Get<ISettingsStore>().Get<DRSettings>().Value.RegistrationUri);
            // the web sign-in went through the server's AuthenticationManager, which recorded the session
            Assert.Equal("alice@acme", servers.Authorization.Directory.Locked(d => d.Sessions.Single()).PrincipalName);
        }

        /// <summary>
        /// Each name fails at its own stage: the first two lack the =&gt;host part, the third names
        /// a company the server lacks, and the fourth a user the sign-in page refuses; each yields
        /// exactly one SignInFailed message.
        /// </summary>
        [Theory]
        [InlineData("", "Invalid user credentials provided.")]
        [InlineData("alice", "Invalid user credentials provided.")]
        [InlineData("alice@initech=>{host}", "Loading settings failed on all possible endpoints...")] // no such company
        [InlineData("mallory@acme=>{host}", "A task was canceled.")] // the sign-in page does not know the user
        public async Task AnEmptyMalformedOrRefusedNameFailsWithItsMessage(string name, string message)
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            var failures = new ConcurrentQueue<string>();
            app.Service.SignInFailed += failures.Enqueue;

            // {host} becomes the base address without its trailing slash, the same form SignInName
            // builds.
            Assert.False(await app.Service.SignInAsync(name.Replace("{host}", servers.Host.BaseAddress.AbsoluteUri.TrimEnd('/'))).WaitAsync(AuthApp.Wait));

            Assert.Equal(new[] { message }, failures);
            // A failed sign-in leaves no access token and the service unauthenticated.
            Assert.Null(app.Settings.AccessToken);
            Assert.False(await app.Service.IsAuthenticated());
        }

        /// <summary>
        /// After a stop and a start on the same database the stored token is still there;
        /// TryAuthorize replaces it with a new one for the same user, and after the server revokes
        /// that token's security context TryAuthorize fails.
        /// </summary>
        [Fact]
        public async Task TryAuthorizeAtALaterStartRenewsTheTokenByTheRefreshGrantUnlessTheSessionEnded()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            Assert.True(await app.Service.SignInAsync(servers.SignInName("alice@acme")).WaitAsync(AuthApp.Wait));
            var firstToken = app.Settings.AccessToken;
            // Stopped but not disposed: the outer using still disposes app, which then skips the
            // stop and deletes the database it created.
            await app.StopAsync();

            // Given a path, later does not own the file, so its Dispose leaves it for app's
            // Dispose to delete.
            using (var later = await AuthApp.StartAsync(app.DatabasePath))
            {
                Assert.Equal(firstToken, later.Settings.AccessToken);
                Assert.True(await later.Service.TryAuthorize().WaitAsync(AuthApp.Wait));
                Assert.NotEqual(firstToken, later.Settings.AccessToken);
                Assert.Equal("alice@acme", servers.Authorization.Tokens.Find(later.Settings.AccessToken, false).Identity.Name);

                var ticket = servers.Authorization.Tokens.Find(later.Settings.AccessToken, false);
                // Revoking by security context id ends the session the tokens belong to, so the
                // refresh grant is refused.
                servers.Authorization.Tokens.Revoke(ticket.Identity.GetSecurityContextId()); // signed out elsewhere
                Assert.False(await later.Service.TryAuthorize().WaitAsync(AuthApp.Wait));
            }
        }

        /// <summary>
        /// Without expiry, RenewAccessTokenAsync keeps the token. After two hours on the server's
        /// clock only, past the one-hour lifetime, the app still holds the token as valid, the
        /// server's check fails and the refresh grant yields a new one. Either way the result is
        /// true and the final token is known to the server.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // expired for the server, not yet for the app
        public async Task RenewingChecksTheTokenAtTheServerAndReplacesItByTheRefreshGrantWhenNotTaken(bool expiredAtTheServer)
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            Assert.True(await app.Service.SignInAsync(servers.SignInName("alice@acme")).WaitAsync(AuthApp.Wait));
            var token = app.Settings.AccessToken;
            if (expiredAtTheServer)
                servers.Clock.FastForward(TimeSpan.FromHours(2));

            Assert.True(await app.Service.RenewAccessTokenAsync(token).WaitAsync(AuthApp.Wait)); // checked at token/status

            // The token changes exactly when it had expired at the server.
            Assert.Equal(expiredAtTheServer, token != app.Settings.AccessToken);
            Assert.NotNull(servers.Authorization.Tokens.Find(app.Settings.AccessToken, false));
        }

        /// <summary>
        /// Both clocks move two hours, past the one-hour lifetime; the domains call gets a 401, the
        /// token is renewed and the call retried, so the list arrives under a new stored token.
        /// </summary>
        [Fact]
        public async Task A401OnACallRenewsTheTokenAndRetries()
        {
            using var servers = new StandIns();
            using var app = await AuthApp.StartAsync();
            Assert.True(await app.Service.SignInAsync(servers.SignInName("admin@acme")).WaitAsync(AuthApp.Wait));
            var token = app.Settings.AccessToken;
            servers.Clock.FastForward(TimeSpan.FromHours(2));
            app.Clock.FastForward(TimeSpan.FromHours(2));

            // 004 registers the domains client on the app's web client, which 003's OAuth behaviour serves
            var domains = await app.Get<IDomainsService>().GetAsync().WaitAsync(AuthApp.Wait);

            Assert.Contains("acme", domains.Select(d => d.Name));
            Assert.NotEqual(token, app.Settings.AccessToken);
            Assert.True(await app.Service.IsAuthenticated());
        }
    }
}
