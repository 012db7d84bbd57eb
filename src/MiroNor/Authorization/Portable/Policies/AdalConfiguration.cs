/*
 * Base for ADAL settings that bundle a resource, a tenant id and a client id, and that build an
 * ADAL AuthenticationContext for the tenant only when all three are non-blank. GetToken first
 * tries a silent acquisition unless the caller asks for explicit login, then falls back to the
 * subclass's GetTokenByCredentials. Equality compares the three ids ignoring case, so callers can
 * tell whether a newly parsed configuration differs from the one in use.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;

namespace MiroNor.Authorization.Portable.Policies
{
    abstract class AdalConfiguration : IEquatable<AdalConfiguration>
    {
        protected const string LogPrefix = "AdalConfiguration";
        protected ILogging Logging;

        protected const string AdalAuthority = "https://login.microsoftonline.com/{0}";
        protected static readonly Uri AdalRedirectUri = new Uri("https://login.microsoftonline.com/common/oauth2/nativeclient");


        /// <summary>
        /// Fixed at construction. When it is false, _authenticationContext stays null, and GetToken
        /// logs a warning and returns null.
        /// </summary>
        private readonly bool _isValid;
        private readonly AuthenticationContext _authenticationContext;

        protected AdalConfiguration(string resource, string tenantId, string clientId, ILogging logging)
        {
            Logging = logging;
            Resource = resource;
            TenantId = tenantId;
            ClientId = clientId;
            _isValid = !string.IsNullOrWhiteSpace(Resource) && !string.IsNullOrWhiteSpace(TenantId) && !string.IsNullOrWhiteSpace(ClientId);
            if (_isValid)
            {
                // The tenant id fills the {0} slot of the authority template, formatted with the
                // invariant culture.
                _authenticationContext = new AuthenticationContext(string.Format(CultureInfo.InvariantCulture, AdalAuthority, TenantId));
            }

            Logging.Event("[AdalConfiguration] Configuration initialized with: Resource=" + Resource + "; TenantId=" + TenantId + "; ClientId=" + ClientId);
        }

        public string Resource { get; }
        public string TenantId { get; }
        public string ClientId { get; }

        public bool IsValid()
        {
            return _isValid;
        }

        public async Task<string> GetToken(bool requireExplicitLoginOnProxy)
        {
            if (_authenticationContext == null)
            {
                Logging.Warning("[AdalConfiguration] Cannot get token as context is null");
                return null;
            }

            // When explicit login is required, the silent step is skipped and credentials are
            // always used.
            if (!requireExplicitLoginOnProxy)
            {
                Logging.Diagnostic("[AdalConfiguration] Try acquire token silent");
                try
                {
                    // A null result, a blank access token and the silent-acquisition exception all
                    // count as failure. Each of them falls through to the credentials call below.
                    var token = (await _authenticationContext.AcquireTokenSilentAsync(Resource, ClientId))?.AccessToken;

                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        Logging.Event("[AdalConfiguration] Token acquired as silent");
                        return token;
                    }

                    Logging.Diagnostic("[AdalConfiguration] Acquire token silently failed");
                }
                catch (AdalSilentTokenAcquisitionException e)
                {
                    Logging.Diagnostic("[AdalConfiguration] Acquire token silently failed: " + e.GetDescriptiveMessage());
                }
            }

            Logging.Diagnostic("[AdalConfiguration] Call get token by credentials");
            return await GetTokenByCredentials(_authenticationContext);
        }

        /// <summary>
        /// Only reached with a non-null context, because GetToken returns early when the context is
        /// missing.
        /// </summary>
        protected abstract Task<string> GetTokenByCredentials([NotNull] AuthenticationContext authenticationContext);

        public bool Equals(AdalConfiguration other)
        {
            // When other is null, each comparison sees null, so the result is true only if this
            // instance's three ids are also all null.
            return  string.Equals(Resource, other?.Resource, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(TenantId, other?.TenantId, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(ClientId, other?.ClientId, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
