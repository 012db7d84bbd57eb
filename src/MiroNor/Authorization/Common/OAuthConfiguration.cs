/*
 * Holds OAuth client settings: client ID, secret, scope, the authorization, token and user
 * endpoints, and a user ID path.
 */
namespace MiroNor.Authorization.Common
{
    public class OAuthConfiguration
    {
        public string ClientId { get; set; }
        public string SecretKey { get; set; }
        public string Scope { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string TokenEndpoint { get; set; }
        public string UserEndpoint { get; set; }
        public string UserIdPath { get; set; }
    }
}
