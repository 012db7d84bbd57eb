/*
 * Attaches credentials to a web API client, picking OAuth first, then Basic, and otherwise a
 * bearer token from the same configuration.
 */
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Authorization.Common;
using MiroNor.Authorization.Common.Extensions;
using MiroNor.Authorization.Common.Model;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.API.Runtime {
    public static class WebApiClientExtensions {

        [NotNull]
        public static IWebApiClient WithAuthentication([NotNull] this IWebApiClient client, [NotNull] CredentialConfig credentialConfig) {
            if (credentialConfig.OAuth.HasValue) {
                return client.WithAuthentication(credentialConfig.OAuth);
            }
            if (credentialConfig.Basic.HasValue) {
                return client.WithAuthentication(credentialConfig.Basic);
            }

            // Reached only when neither OAuth nor Basic has a value.
            return client.WithAccessToken(credentialConfig.BearerToken.Value);
        }

        [NotNull]
        [ItemNotNull]
        public static IWebApiClient WithAuthentication([NotNull] this IWebApiClient client, [NotNull] OAuthCredential credential) {
            // The OAuth service comes from GetOAuthServiceCached on the credential and is handed
            // to another WithAuthentication overload.
            return client.WithAuthentication(credential.GetOAuthServiceCached());
        }
    }
}
