/*
 * Turns a CredentialConfig into an HTTP Authorization header, an authorization service or a claims
 * principal, depending on which of its Basic, BearerToken and OAuth parts is set. OAuth work goes
 * through three process-wide caches: tokens and services keyed by auth server, user name and
 * password, and claims keyed by access token. Concurrent callers with the same credentials wait on
 * one shared token request, and a token or claim set is reused until its expiry passes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common;
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Authorization.API.Runtime.Token;
using MiroNor.Authorization.Common;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http;
using Claim = System.Security.Claims.Claim;

namespace MiroNor.Authorization.API.Runtime
{
    public static class ConfigExtensions
    {
        [NotNull, ItemCanBeNull]
        public static async Task<AuthenticationHeaderValue> TryGetAuthenticationHeaderValueAsync([NotNull] this CredentialConfig credentials)
        {
            // Basic is checked before BearerToken and OAuth, so a config with several parts set
            // uses the first one in that order. The value is Base64 of ASCII "username:password";
            // for example u and p give "u:p", which encodes to dTpw. Non-ASCII characters become
            // '?' under Encoding.ASCII.
            if (credentials.Basic.HasValue)
            {
                var basicCreds = credentials.Basic.Value;
                var encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(basicCreds.Username + ":" + basicCreds.Password));

                return new AuthenticationHeaderValue("Basic", encoded);
            }

            if (credentials.BearerToken.HasValue)
            {
                return new AuthenticationHeaderValue("Bearer", credentials.BearerToken.Value);
            }

            if (credentials.OAuth.HasValue)
            {
                var token = await GetOAuthTokenCached(credentials.OAuth.Value);

                return new AuthenticationHeaderValue("Bearer", token.AccessToken);
            }

            return null;
        }

        [NotNull, ItemCanBeNull]
        public static async Task<IAuthorizationService> TryGetAuthenticationServiceAsync([NotNull] this CredentialConfig credentials)
        {
            // Basic and BearerToken are checked first and throw, so a config that also has OAuth
            // set still fails here.
            if (credentials.Basic.HasValue)
            {
                throw new NotSupportedException("BasicCreds Auth services is not yet supported");
            }

            if (credentials.BearerToken.HasValue)
            {
                throw new NotSupportedException("BearerToken Auth services is not yet supported");
            }

            if (credentials.OAuth.HasValue)
            {
                return GetOAuthServiceCached(credentials.OAuth.Value);
            }

            return null;
        }

        /// <summary>
        /// Unlike the header method, this checks OAuth first, so OAuth wins even when Basic or
        /// BearerToken is also set. With ignoreUnsupported true, every non-OAuth config yields null
        /// instead of an exception.
        /// </summary>
        public static async Task<IPrincipal> TryGetPrincipalAsync([NotNull] this CredentialConfig credentials, bool ignoreUnsupported)
        {
            if (credentials.OAuth.HasValue)
            {
                var token = (await GetOAuthTokenCached(credentials.OAuth.Value)).AccessToken;
                // Claims are looked up on the auth server for the token just obtained, then
                // wrapped in a ClaimsIdentity for PrincipalIdentity.Create.
                var claimsResult = await GetClaimsCached(token, credentials.OAuth.Value.AuthServer);
                var claims = new ClaimsIdentity(claimsResult);

                return PrincipalIdentity.Create(claims);
            }

            if (ignoreUnsupported)
            {
                return null;
            }

            if (credentials.BearerToken.HasValue)
            {
                throw new ArgumentException("bearer token authentication is not supported (needs AuthServer)", nameof(credentials));
            }

            if (credentials.Basic.HasValue)
            {
                throw new ArgumentException("basic authentication is not supported", nameof(credentials));
            }

            return null;
        }

        private static async Task<IEnumerable<Claim>> GetClaimsCached(
            string accessToken,
            Uri address,
            CancellationToken cancellation = default(CancellationToken))
        {
            // A cached entry is used up to and including its expiry instant. A stale entry is
            // removed and the claims are fetched again.
            if (AccessTokenToClaimsCache.TryGetValue(accessToken, out var entry))
            {
                if (DateTime.UtcNow <= entry.expiry)
                {
                    return entry.claims;
                }

                AccessTokenToClaimsCache.TryRemove(accessToken, out _);
            }

            var claimsResult = (await GetClaims(accessToken, address, cancellation)).ToList();
            // Only a response with a ClaimTypes.Expired claim that parses under the invariant
            // culture is cached; any other response is fetched anew on every call.
            var expiryClaim = claimsResult.FirstOrDefault(c => c.Type == ClaimTypes.Expired);

            // With DateTimeStyles.None, a value without an offset gets an unspecified kind, which
            // ToUniversalTime treats as local time.
            if (expiryClaim != null && DateTime.TryParse(expiryClaim.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiry))
            {
                AccessTokenToClaimsCache[accessToken] = (claimsResult, expiry.ToUniversalTime());
            }

            return claimsResult;
        }

        private static async Task<IEnumerable<Claim>> GetClaims(
            string accessToken,
            Uri address,
            CancellationToken cancellation = default(CancellationToken))
        {
            // Uses a fresh WebApiClient on each call. The Select is deferred, and GetClaimsCached
            // materialises it with ToList before searching and storing it.
            var client = new Runtime.Token.Client(new WebApiClient(), address);
            var claimsResult = (await client.GetStatusAsync(accessToken, cancellation).ConfigureAwait(false));

            return claimsResult.Select(c => new Claim(c.Type, c.Value));
        }

        [NotNull]
        internal static IAuthorizationService GetOAuthServiceCached([NotNull] this OAuthCredential oAuthCredentials)
        {
            // The password is part of the key, so changed credentials for the same server get a
            // separate service. Entries are never removed. Under contention, GetOrAdd may run the
            // factory more than once but stores and returns one instance.
            var cacheKey = (oAuthCredentials.AuthServer, (string)oAuthCredentials.Username, (string)oAuthCredentials.Password);

            return OAuthServicesCache.GetOrAdd(cacheKey, _ => new OAuthAuthorizationService(new WebApiClient(), oAuthCredentials, true));
        }

        [NotNull, ItemNotNull]
        private static async Task<TokenResponse> GetOAuthTokenCached([NotNull] OAuthCredential oAuthCredentials, int retries = 2)
        {
            var cacheKey = (oAuthCredentials.AuthServer, (string)oAuthCredentials.Username, (string)oAuthCredentials.Password);
            // tcs.Value is touched only inside the GetOrAdd factory, so IsValueCreated is true
            // when this call created the cache entry and must issue the request itself.
            var tcs = new Lazy<TaskCompletionSource<TokenResponse>>(() => new TaskCompletionSource<TokenResponse>());
            var task = OAuthResponseCache.GetOrAdd(cacheKey, _ => tcs.Value.Task);

            if (tcs.IsValueCreated)
            {
                var client = new Runtime.Token.Client(new WebApiClient().WithAddress(oAuthCredentials.AuthServer));
                var request = TokenRequest.FromNameValueCollection(oAuthCredentials.GetOAuthRequestParameters());

                try
                {
                    var res = await client.IssueAsync(request);

                    // Completing the source hands the same result, cancellation or exception to
                    // every caller awaiting the cached task.
                    tcs.Value.TrySetResult(res);

                    return res;
                }
                catch (TaskCanceledException)
                {
                    tcs.Value.TrySetCanceled();

                    throw;
                }
                catch (Exception ex)
                {
                    tcs.Value.TrySetException(ex);

                    throw;
                }
            }
            else
            {
                try
                {
                    // A waiter uses the shared result only while Expires is not before the current
                    // UTC time. A failed or expired task is dropped from the cache and the call
                    // tries again.
                    var res = await task;

                    if (res.Expires >= DateTime.UtcNow)
                    {
                        return res;
                    }
                }
                catch
                {
                    // ignored
                }

                OAuthResponseCache.TryRemove(cacheKey, out _);

                // retries defaults to 2, so a caller makes up to three passes. For example: an
                // expired token on the first pass, a failure on the second, and a throw on the
                // third if it also finds a bad entry. A pass that creates the entry returns the
                // request's own outcome without the expiry check.
                if (retries > 0)
                {
                    return await GetOAuthTokenCached(oAuthCredentials, retries - 1);
                }

                throw new Exception($"Couldn't acquire a token after the maximum allotted attempts (authSrv:{oAuthCredentials.AuthServer}, user:{oAuthCredentials.Username})");
            }
        }

        /// <summary>
        /// Holds tasks rather than tokens so that a request in flight is shared. Entries leave only
        /// when a waiter finds them expired or failed.
        /// </summary>
        private static readonly ConcurrentDictionary<(Uri address, string username, string password), Task<TokenResponse>> OAuthResponseCache = new ConcurrentDictionary<(Uri address, string username, string password), Task<TokenResponse>>();
        private static readonly ConcurrentDictionary<(Uri address, string username, string password), IAuthorizationService> OAuthServicesCache = new ConcurrentDictionary<(Uri address, string username, string password), IAuthorizationService>();
        /// <summary>
        /// Entries leave only when looked up after their expiry; a token never looked up again
        /// stays for the process lifetime.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (List<Claim> claims, DateTime expiry)> AccessTokenToClaimsCache = new ConcurrentDictionary<string, (List<Claim> claims, DateTime expiry)>();
    }
}
