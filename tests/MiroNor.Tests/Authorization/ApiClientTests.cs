/*
 * Calls the authorization API's runtime clients over HTTP against the test authorization server.
 * The results are checked through the clients and in the server's token store and directory.
 * Tokens and PasswordGrant obtain tokens from the token endpoint. Api builds the aggregate client
 * at the API root, with or without a bearer token. Directory state, such as sessions, is read
 * under Directory.Locked. Each test class instance owns its own servers and releases them in
 * Dispose.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Authorization.API.Runtime;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Extensions;
using MiroNor.Common;
using MiroNor.Common.Authorization;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Utils;
using Xunit;
using ApiClient = MiroNor.Authorization.API.Runtime.Client;
using TokenClient = MiroNor.Authorization.API.Runtime.Token.Client;

namespace MiroNor.Tests.Authorization
{
    /// <summary>The 002 clients and the 002/003 service-side pieces against the stand-in authorization server.</summary>
    public class ApiClientTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with its own servers and
        /// its own sessions.
        /// </summary>
        private readonly StandIns _servers = new StandIns();

        public void Dispose() => _servers.Dispose();

        /// <summary>
        /// Without a bearer, the token client calls anonymously. With one, WithAccessToken attaches
        /// it to every request.
        /// </summary>
        private TokenClient Tokens(string bearer = null) =>
            new TokenClient(bearer == null ? new WebApiClient() : new WebApiClient().WithAccessToken(bearer), new Uri(_servers.Url("api/1.0/token")));

        /// <summary>
        /// The password is sent as its MD5 hash. The SHA1 credential further down is refused, which
        /// shows that the server expects this form.
        /// </summary>
        private Task<TokenResponse> PasswordGrant(string user, string password) =>
            Tokens().IssueAsync(new TokenRequest { GrantType = "password", UserName = user, Password = MD5Hash.ForString(password) });

        /// <summary>The aggregate client (route and version prefixed) with a bearer token, or none.</summary>
        private ApiClient Api(string bearer = null) =>
            new ApiClient(bearer == null ? new WebApiClient() : new WebApiClient().WithAccessToken(bearer), new Uri(_servers.Url("api/")));

        [Fact]
        public async Task EachRuntimeClientMakesItsCall()
        {
            var admin = await PasswordGrant("admin@acme", "admin");
            var alice = await PasswordGrant("alice@acme", "alice");
            // GetStatusAsync is called anonymously and takes the token to inspect as its argument.
            // GetClaimsAsync inspects another user's token and needs the admin's bearer.
            Assert.Contains(await Tokens().GetStatusAsync(admin.AccessToken), c => c.Type == ClaimTypes.Role && c.Value == "auth.Reader"); // implied
            Assert.Contains(await Tokens(admin.AccessToken).GetClaimsAsync(alice.AccessToken), c => c.Type == ClaimTypes.Name && c.Value == "alice@acme");

            var api = Api(admin.AccessToken);
            // The list holds the Customers root followed by the two customer domains, in that
            // order.
            Assert.Equal(new[] { "Customers", "acme", "globex" }, (await api.DomainsService.GetAsync()).Select(d => d.Name));
            var dave = await api.PrincipalsService.AddAsync(new MiroNor.Authorization.API.Common.Principals.Principal { Name = "dave@acme" });
            Assert.Equal("dave@acme", (await api.PrincipalsService.GetByIdAsync(dave.Id)).Name);
            var provider = await api.ProvidersService.GetPrimaryPrincipalSourceProviderAsync();
            Assert.Equal("password", provider.Type);
            var reader = (await api.RolesService.GetAsync()).Single(r => r.Name == "auth.Reader");
            Assert.Equal(reader.Id, (await api.RolesService.GetByIdAsync(reader.Id)).Id);
            // The session id is the security context id stored in the identity that the server
            // keeps for the token.
            var aliceSession = SecurityContextOf(alice.AccessToken);
            Assert.Equal("alice@acme", (await api.SessionsService.GetSessionByIdAsync(aliceSession)).PrincipalName);
            // Looking up by the password provider and its provider data returns the principal
            // whose id the grant gave as UserRef.
            var linked = await api.AuthenticationProviderPrincipalsService.GetByProviderIdAndProviderData(provider.Id, "alice@acme");
            Assert.Equal(alice.UserRef, linked.Principal.Id.ToString());
            Assert.Equal("alice@acme", linked.ProviderData.Value);
        }

        private Guid SecurityContextOf(string accessToken) => _servers.Authorization.Tokens.Find(accessToken, false).Identity.GetSecurityContextId();

        [Fact]
        public async Task RoleBasedAccessAllowsAndRefusesByAllowedRoles()
        {
            var alice = await PasswordGrant("alice@acme", "alice");
            var admin = await PasswordGrant("admin@acme", "admin");

            // Without any token, the client raises UnauthorizedAccessException.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Api().RolesService.GetAsync());
            // A valid token without the role fails in a different way, with the message "Not
            // Allowed".
            var refused = await Assert.ThrowsAnyAsync<Exception>(() => Api(alice.AccessToken).RolesService.GetAsync()); // auth.Reader needed
            Assert.Equal("Not Allowed", refused.Message);
            Assert.NotEmpty(await Api(admin.AccessToken).RolesService.GetAsync());
            // the token's own status needs a valid token only
            Assert.NotEmpty(await Tokens().GetStatusAsync(alice.AccessToken));
            // An unknown token is refused the same way as a missing one.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Tokens().GetStatusAsync("no-such-token"));
        }

        [Fact]
        public async Task ThePasswordGrantAuthenticatesThroughTheManagerAndRecordsTheSession()
        {
            var alice = await PasswordGrant("alice@acme", "alice");

            // Single checks that the grant recorded exactly one session, read under the
            // directory's lock.
            var session = _servers.Authorization.Directory.Locked(d => d.Sessions.Single());
            Assert.Equal(SecurityContextOf(alice.AccessToken), session.SecurityContext);
            Assert.Equal(("alice@acme", "password", "127.0.0.1"), (session.PrincipalName, session.AuthProviderType, session.RemoteIp));
            Assert.Equal(alice.UserRef, session.PrincipalId.ToString());

            // A wrong password fails with an invalid_grant message and records no second session.
            var refused = await Assert.ThrowsAnyAsync<Exception>(() => PasswordGrant("alice@acme", "wrong"));
            Assert.StartsWith("invalid_grant", refused.Message);
            Assert.Single(_servers.Authorization.Directory.Locked(d => d.Sessions.ToList()));
        }

        /// <summary>
        /// None returns the input unchanged. The MD5 and SHA1 rows give a fixed digest, so each row
        /// tests computation, recognition and lookup together.
        /// </summary>
        [Theory]
        [InlineData(Hashing.Algorithms.None, "secret", "secret")]
        [InlineData(Hashing.Algorithms.MD5, "abc", "900150983cd24fb0d6963f7d28e17f72")]
        [InlineData(Hashing.Algorithms.SHA1, "abc", "A9993E364706816ABA3E25717850C26C9CD0D89D")]
        public void HashingComputesAndRecognisesItsHashes(Hashing.Algorithms algorithm, string input, string hash)
        {
            var hashing = Hashing.Get(algorithm);

            Assert.Equal(hash, hashing.ComputeHash(input));
            Assert.True(hashing.IsValidHash(hash));
            // Recognition must accept the hash both as given and lowercased.
            Assert.True(hashing.IsValidHash(hash.ToLowerInvariant()));
            // A blank string is not recognised by any algorithm, None included.
            Assert.False(hashing.IsValidHash(" "));
            // Dropping the first character breaks the digest length for MD5 and SHA1. None accepts
            // any length, so only its row expects true here.
            Assert.Equal(algorithm == Hashing.Algorithms.None, hashing.IsValidHash(hash.Substring(1))); // a hash has its length
            // GetOrDefault finds each algorithm by its lowercase name.
            Assert.Equal(hash, Hashing.GetOrDefault(algorithm.ToString().ToLowerInvariant()).ComputeHash(input)); // by name
            // An unknown name falls back to MD5.
            Assert.Equal(Hashing.Get(Hashing.Algorithms.MD5).ComputeHash(input), Hashing.GetOrDefault("rot13").ComputeHash(input)); // MD5 by default
        }

        [Fact]
        public async Task AnOAuthCredentialGetsAndCachesAServiceToken()
        {
            var credential = new OAuthCredential { AuthServer = new Uri(_servers.Url("api/1.0/token")), Username = "admin@acme", Password = "admin" };
            // The credential holds the plain password, and CredentialConfig wraps it for the OAuth
            // flow.
            var config = new CredentialConfig { OAuth = credential };

            var header = await config.TryGetAuthenticationHeaderValueAsync();
            Assert.Equal("Bearer", header.Scheme);
            // The same parameter on the second call, together with a single session on the server,
            // shows the token was cached and not granted twice.
            Assert.Equal(header.Parameter, (await config.TryGetAuthenticationHeaderValueAsync()).Parameter); // cached: one grant
            Assert.Single(_servers.Authorization.Directory.Locked(d => d.Sessions.ToList()));
            // The principal comes back as a PrincipalIdentity that carries the user's name.
            Assert.Equal("admin@acme", ((PrincipalIdentity)await config.TryGetPrincipalAsync(false)).Name);

            // the OAuth service behind WithAuthentication: a 401 makes it get a token, and the call is retried with it
            var roles = await new ApiClient(new WebApiClient().WithAuthentication(credential), new Uri(_servers.Url("api/"))).RolesService.GetAsync();
            Assert.NotEmpty(roles);
            // The service behind the config renews through its refresh grant, and afterwards it
            // hands out a different access token.
            var service = await config.TryGetAuthenticationServiceAsync();
            var token = await service.GetAccessTokenAsync();
            Assert.True(await service.RenewAccessTokenAsync(token)); // refresh grant
            Assert.NotEqual(token, await service.GetAccessTokenAsync());

            var sha1 = new OAuthCredential { AuthServer = credential.AuthServer, Username = "alice@acme", Password = "alice", HashingAlgorithm = "SHA1" };
            // The SHA1-hashed password does not match what the server holds, so the grant fails.
            await Assert.ThrowsAnyAsync<Exception>(() => new CredentialConfig { OAuth = sha1 }.TryGetAuthenticationHeaderValueAsync()); // the server takes MD5
        }

        [Fact]
        public async Task TokenOnlyAuthorizationServiceSignsInByTokenAndRenews()
        {
            var first = await PasswordGrant("alice@acme", "alice");
            // The service gets the test clock, so expiry follows FastForward and not real time.
            var service = new TokenOnlyAuthorizationService(Tokens(), _servers.Clock);

            // Signing in with an existing token response makes the service refresh at once, so its
            // token differs from the grant's.
            Assert.True(await service.SignInByTokenAsync(first));
            var token = await service.GetAccessTokenAsync();
            Assert.NotEqual(first.AccessToken, token); // refresh grant
            Assert.Equal("alice@acme", service.Identity.Name);
            Assert.True(service.IsValid);
            // Expiry is exactly one hour after the clock's current time.
            Assert.Equal(_servers.Clock.UtcNow.AddHours(1), service.Expires);

            // TryAuthorize refreshes again and yields yet another token.
            Assert.True(await service.TryAuthorize());
            Assert.NotEqual(token, await service.GetAccessTokenAsync());
            // Two hours on, past the one-hour expiry, the service is no longer valid.
            _servers.Clock.FastForward(TimeSpan.FromHours(2));
            Assert.False(service.IsValid);
        }

        [Fact]
        public async Task DomainsServiceBaseAddsChildrenOnTheHuidTreeAndGuardsItsRoot()
        {
            var domains = Api((await PasswordGrant("admin@acme", "admin")).AccessToken).DomainsService;
            var acme = (await domains.GetAsync()).Single(d => d.Name == "acme");

            // Children added under the same parent get addresses in the order they are added, 1
            // and then 2. The Huid of each child marks it as a child of that parent.
            var north = await domains.AddAsync(new DomainInfo { Name = "north", ParentId = acme.Huid });
            var south = await domains.AddAsync(new DomainInfo { Name = "south", ParentId = acme.Huid });

            Assert.True(((Huid)north.Huid).IsChildOf(acme.Huid));
            Assert.Equal((1u, 2u), (((Huid)north.Huid).Address, ((Huid)south.Huid).Address));
            Assert.Equal("south", (await domains.GetByIdAsync(south.Huid)).Name);
            // Adding a domain without a parent is refused with this exact message.
            Assert.Equal("Parent domain is required.", (await Assert.ThrowsAnyAsync<Exception>(() => domains.AddAsync(new DomainInfo { Name = "x" }))).Message);
            // Deleting the Customers root is refused, so the later checks still see the tree
            // intact.
            await Assert.ThrowsAnyAsync<Exception>(() => domains.DeleteAsync(Huid.Customers)); // the visible root stays
            await domains.DeleteAsync(north.Huid);
            Assert.DoesNotContain("north", (await domains.GetAsync()).Select(d => d.Name));
        }

        [Fact]
        public async Task ClaimsExtensionsReadAndSetThePrincipalsClaims()
        {
            var claims = await Tokens().GetStatusAsync((await PasswordGrant("alice@acme", "alice")).AccessToken);
            // Passing an authentication type makes the rebuilt ClaimsIdentity count as
            // authenticated in .NET.
            var identity = new ClaimsIdentity(claims.Select(c => new System.Security.Claims.Claim(c.Type, c.Value)), "Signature");

            // GetUserIdentity maps the claims to a name, a domain and roles. Its id matches the
            // one GetUserOrPrincipalId reads from the raw identity.
            var principal = new ClaimsPrincipal(identity).GetUserIdentity();
            Assert.Equal(("alice@acme", "acme"), (principal.Name, principal.Domain.Name));
            Assert.Contains("auth.Access", principal.Roles.Select(r => r.Name));
            Assert.Equal(principal.Id, identity.GetUserOrPrincipalId());

            identity.SetOAuthAuthenticationMethod("google"); // replaces the password method the grant set
            // Exactly one authentication method claim remains, and it holds the provider name
            // prefixed with urn:oauth:.
            Assert.Equal(new[] { "urn:oauth:google" }, identity.FindAll(ClaimTypes.AuthenticationMethod).Select(c => c.Value));
            // Merging an identity that repeats the Name claim adds only the new claim, so Name
            // stays single. The team claim appears on the original identity, which MergeClaims
            // changes in place.
            var extra = new ClaimsIdentity(new[] { new System.Security.Claims.Claim("team", "blue"), identity.FindFirst(ClaimTypes.Name) });
            Assert.Single(identity.MergeClaims(extra).FindAll(ClaimTypes.Name));
            Assert.Equal("blue", identity.FindFirst("team").Value);
        }
    }
}
