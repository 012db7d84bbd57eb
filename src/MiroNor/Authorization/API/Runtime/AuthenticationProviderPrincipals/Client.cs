using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.AuthenticationProviderPrincipals;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using static MiroNor.Common.Net.Http.RequestOptionsExtensions;
using static MiroNor.Common.Net.Http.WebApiClientExtensions;
using static MiroNor.Common.Net.OptionalArgumentsRequestOptionsExtensions;

namespace MiroNor.Authorization.API.Runtime.AuthenticationProviderPrincipals
{
    /// <inheritdoc cref="IAuthenticationProviderPrincipalsService" />
    public sealed class Client : IAuthenticationProviderPrincipalsService
    {
        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;

        /// <summary>Creates a new client.</summary>
        /// <param name="client">The client used for connecting.</param>
        /// <param name="requestOptions">Optional request options to use.</param>
        /// <param name="prependRouteAndVersionPrefix">True if the route and version should be prepended to the
        /// specified Address.</param>
        public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null,
            bool prependRouteAndVersionPrefix = false)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();

            // With the flag set, route and version prefixes taken from the contract type are added
            // to the options. Without it, the address given to the client must already carry them.
            if (prependRouteAndVersionPrefix)
            {
                _requestOptions = _requestOptions
                    .OrNew()
                    .AddRoutePrefix<IAuthenticationProviderPrincipalsServiceContract>()
                    .WithVersionPrefix<IAuthenticationProviderPrincipalsServiceContract>();
            }
        }

        /// <summary>Creates a new client.</summary>
        /// <param name="client">The client used for connecting.</param>
        /// <param name="relativeOrAbsoluteUri">The base address of the endpoint the client connects
        /// to.</param>
        /// <param name="requestOptions">Optional request options to use.</param>
        /// <param name="prependRouteAndVersionPrefix">True if the route and version should be prepended to the
        /// specified Address.</param>
        public Client([NotNull] IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri,
            [CanBeNull] RequestOptions requestOptions = null,
            bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        /// <inheritdoc />
        public Task<IEnumerable<AuthenticationProviderPrincipalInfo>> GetAsync(
            OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
        {
            // Only the list call takes optional arguments. They are folded into a per-call set of
            // request options built on top of this client's own options.
            return _client
                .InvokeAsync<IAuthenticationProviderPrincipalsServiceContract,
                    IEnumerable<AuthenticationProviderPrincipalInfo>>(
                    _ => _.GetAsync(), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                .GetResponseAsync();
        }

        /// <inheritdoc />
        public Task<AuthenticationProviderPrincipalInfo> GetByProviderIdAndProviderData(Guid providerId,
            string providerData)
        {
            // This call takes no cancellation token and passes default, so a caller cannot cancel
            // it. It also accepts no optional arguments; only the client's request options are
            // sent.
            return _client
                .InvokeAsync<IAuthenticationProviderPrincipalsServiceContract, AuthenticationProviderPrincipalInfo>(
                    _ => _.GetByProviderIdAndProviderData(providerId, providerData), _requestOptions, default)
                .GetResponseAsync();
        }
    }
}
