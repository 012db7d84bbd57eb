/*
 * Forwards provider operations to a remote web API through an IWebApiClient, describing each call
 * with IProvidersServiceContract. The constructor settles the options once and every call reuses
 * them. Only the list call merges per-call arguments into those options.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.API.Runtime.Providers
{
    public sealed class Client : IProvidersService
    {
        /// <summary>
        /// With prependRouteAndVersionPrefix true, route and version prefixes from
        /// IProvidersServiceContract are added to the given options; otherwise the options stand as
        /// passed.
        /// </summary>
        public Client([NotNull]IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = default)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();
            if(prependRouteAndVersionPrefix)
                _requestOptions = _requestOptions.OrNew().AddRoutePrefix<IProvidersServiceContract>().WithVersionPrefix<IProvidersServiceContract>();
        }
        /// <summary>
        /// Points the web client at relativeOrAbsoluteUri first, then runs the main constructor
        /// with the remaining arguments.
        /// </summary>
        public Client([NotNull]IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = default)
          : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {}

        public Task<IEnumerable<ProviderInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IProvidersServiceContract, IEnumerable<ProviderInfo>>(_ => _.GetAsync(), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken).GetResponseAsync();

        /// <summary>
        /// Returns the fuller ProviderDetails, whereas listing and adding yield ProviderInfo.
        /// </summary>
        public Task<ProviderDetails> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IProvidersServiceContract, ProviderDetails>(_ => _.GetByIdAsync(id), _requestOptions, cancellationToken).GetResponseAsync();

        /// <summary>
        /// Takes no id; the contract's GetPrimaryPrincipalSourceProvider call determines which
        /// provider comes back, and its ProviderDetails are read from the response.
        /// </summary>
        public Task<ProviderDetails> GetPrimaryPrincipalSourceProviderAsync(CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IProvidersServiceContract, ProviderDetails>(_ => _.GetPrimaryPrincipalSourceProvider(), _requestOptions, cancellationToken).GetResponseAsync();

        public Task<ProviderInfo> AddAsync(Provider provider, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IProvidersServiceContract, ProviderInfo>(_ => _.AddAsync(provider), _requestOptions, cancellationToken).GetResponseAsync();

        /// <summary>
        /// Update and delete return nothing, so their results go through ValidateAsync rather than
        /// GetResponseAsync.
        /// </summary>
        public Task UpdateAsync(Guid id, ProviderDetails provider, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IProvidersServiceContract>(_ => _.UpdateAsync(id, provider), _requestOptions, cancellationToken).ValidateAsync();

        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IProvidersServiceContract>(_ => _.DeleteAsync(id), _requestOptions, cancellationToken).ValidateAsync();

        /// <summary>
        /// Sends id and orderNo to the contract's MoveToAsync; no body is read, and only
        /// ValidateAsync runs on the result.
        /// </summary>
        public Task MoveToAsync(Guid id, int orderNo, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IProvidersServiceContract>(_ => _.MoveToAsync(id, orderNo), _requestOptions, cancellationToken).ValidateAsync();

        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;
    }
}
