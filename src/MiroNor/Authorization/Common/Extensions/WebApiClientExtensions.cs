/*
 * Adds authentication to an IWebApiClient by registering request behaviors that set the
 * Authorization header and, for OAuth and Basic, a response behavior for 401 replies. The
 * Options.UseAuthorization flag ties the two together: the OAuth and Basic request behaviors add a
 * header only when it is true, and the 401 handler sets an unset flag to true and asks for a
 * retry, so a request first sent without credentials is resent with them. A fixed bearer token is
 * attached to every request regardless of the flag.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Net.Http.Behaviors;

namespace MiroNor.Authorization.Common.Extensions
{
    public static class WebApiClientExtensions
    {
        public static IWebApiClient WithCurrentUserToken(this IWebApiClient client)
        {
            // The explicit cast throws if Current is a non-null identity that does not implement
            // IWithAccessToken; a null Current reaches the exception below.
            var accessToken = ((IWithAccessToken)PrincipalIdentity.Current)?.AccessToken;
            if (accessToken == null)
                throw new Exception("The current context is not having an authenticated Principal with AccessToken");

            return client.WithAccessToken(accessToken);
        }

        public static IWebApiClient WithAccessToken(this IWebApiClient client, [NotNull] string accessToken)
        {
            // Blank or whitespace tokens are rejected too, still as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(accessToken))
                throw new ArgumentNullException(nameof(accessToken));

            var behavior = new BearerTokenBehavior(accessToken);
            client.AddRequestBehavior(behavior);

            return client;
        }

        public static IWebApiClient WithAuthentication(this IWebApiClient client, IAuthorizationService authService)
        {
            // One instance serves both pipelines, so the header writer and the 401 handler share
            // the same authorization service.
            var behavior = new OAuthBehavior(authService);
            client.AddRequestBehavior(behavior);
            client.AddResponseBehavior(HttpStatusCode.Unauthorized, behavior);
            return client;
        }

        [NotNull]
        public static IWebApiClient WithAuthentication([NotNull] this IWebApiClient client, [NotNull] BasicCredential credential)
        {
            var behavior = new BasicAuthBehavior(credential.Username, credential.Password);
            client.AddRequestBehavior(behavior);
            client.AddResponseBehavior(HttpStatusCode.Unauthorized, behavior);
            return client;
        }

        private class OAuthBehavior : IWebApiRequestBehavior, IWebApiResponseBehavior
        {
            private readonly IAuthorizationService _authService;

            public OAuthBehavior(IAuthorizationService authService)
            {
                _authService = authService;
            }

            async Task IWebApiRequestBehavior.Apply(WebApiRequestContext context)
            {
                // Only an explicit true adds a header; null or false leave the request without
                // one.
                if (context.Request.Options.UseAuthorization == true)
                {
                    var accessToken = await _authService.GetAccessTokenAsync();
                    // The header goes on the client's default headers, so it also applies to later
                    // requests through the same client.
                    if (!string.IsNullOrWhiteSpace(accessToken))
                        context.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                }
            }

            async Task<IWebApiBehaviorResponse> IWebApiResponseBehavior.Apply<T>(WebApiRequest request, HttpResponseMessage response)
            {
                // don't do anything with requests using authorization servic as UserData as it would result in infinite loop
                if (request.Options.UserData is IAuthorizationService)
                    return WebApiBehaviorResponse.Continue;

                try
                {
                    // The token that was actually sent is passed along, or null when the request
                    // had no Authorization header; a false result or any exception stops further
                    // handling with Break.
                    var renewed = await _authService.RenewAccessTokenAsync(response.RequestMessage.Headers.Authorization?.Parameter);

                    if (!renewed)
                        return WebApiBehaviorResponse.Break;
                }
                catch(Exception)
                {
                    return WebApiBehaviorResponse.Break;
                }

                // Since the original request to be processed is built with Authorization set to false, we need to allow it to be reprocessed with Authroiztion check now, with a new token
                if (!request.Options.UseAuthorization.HasValue)
                    request.Options.UseAuthorization = true;

                // An explicit false is kept, so the retried request still goes out without a
                // header.
                return WebApiBehaviorResponse.Retry;
            }
        }

        class BearerTokenBehavior : IWebApiRequestBehavior
        {
            readonly string _bearerToken;

            public BearerTokenBehavior(string bearerToken)
            {
                _bearerToken = bearerToken;
            }

            /// <summary>
            /// Applies unconditionally, ignoring UseAuthorization; the method has no await and
            /// completes synchronously.
            /// </summary>
            async Task IWebApiRequestBehavior.Apply(WebApiRequestContext context)
            {
                context.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _bearerToken);
            }
        }

        sealed class BasicAuthBehavior : IWebApiRequestBehavior, IWebApiResponseBehavior
        {
            [NotNull]
            private readonly string _token;

            public BasicAuthBehavior([NotNull] string username, [NotNull] string password)
            {
                if (String.IsNullOrWhiteSpace(username))
                    throw new ArgumentException("username should not be empty", nameof(username));

                if (username.Contains(":"))
                    throw new ArgumentException("username may not contain a colon ':'", nameof(username));

                // The header value is Base64 of the ASCII bytes of username:password; username a
                // and password b give a:b, encoded as YTpi. A colon in the username would be read
                // as the separator, hence the check above.
                _token = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + password));
            }

            Task IWebApiRequestBehavior.Apply(WebApiRequestContext context)
            {
                if (context.Request.Options.UseAuthorization == true)
                    context.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", this._token);
                return Task.CompletedTask;
            }

            Task<IWebApiBehaviorResponse> IWebApiResponseBehavior.Apply<T>(WebApiRequest request, HttpResponseMessage response)
            {
                // A retry happens only when the server offers the Basic scheme and the flag was
                // unset; if the flag was already true the request already carried the Basic
                // header, so Break prevents an endless retry.
                if (response.Headers.WwwAuthenticate.Any(a => a.Scheme == "Basic"))
                {
                    if (!request.Options.UseAuthorization.HasValue)
                    {
                        request.Options.UseAuthorization = true;

                        return Task.FromResult(WebApiBehaviorResponse.Retry);
                    }
                }

                return Task.FromResult(WebApiBehaviorResponse.Break);
            }
        }
    }
}
