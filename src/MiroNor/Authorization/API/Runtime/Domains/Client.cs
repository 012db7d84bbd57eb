/*
 * Forwards domain operations to a remote web API through an IWebApiClient, using
 * IDomainsServiceContract to describe each call. The constructors settle the request options once,
 * optionally adding the contract's route and version prefixes. Every method then reuses those
 * options.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.API.Runtime.Domains
{
    public sealed class Client : IDomainsService
    {
        /// <summary>
        /// When prependRouteAndVersionPrefix is true, route and version prefixes taken from
        /// IDomainsServiceContract are added to the options passed in; otherwise those options are
        /// used as given.
        /// </summary>
        public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = default)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();
            if(prependRouteAndVersionPrefix)
                _requestOptions = _requestOptions.OrNew().AddRoutePrefix<IDomainsServiceContract>().WithVersionPrefix<IDomainsServiceContract>();
        }
        /// <summary>
        /// Binds the web client to relativeOrAbsoluteUri before delegating to the main constructor,
        /// so every call goes to that address.
        /// </summary>
        public Client([NotNull]IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = default)
          : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {}

        /// <summary>
        /// Only this method merges per-call optionalArguments into the stored options; the other
        /// methods pass the stored options unchanged.
        /// </summary>
        public Task<IEnumerable<DomainInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IDomainsServiceContract, IEnumerable<DomainInfo>>(_ => _.GetAsync(), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken).GetResponseAsync();

        public Task<DomainInfo> GetByIdAsync(Guid id, CancellationToken cancellation = default)
          => _client.InvokeAsync<IDomainsServiceContract, DomainInfo>(_ => _.GetByIdAsync(id), _requestOptions, cancellation).GetResponseAsync();

        public Task<DomainInfo> AddAsync(DomainInfo domain, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IDomainsServiceContract, DomainInfo>(_ => _.AddAsync(domain), _requestOptions, cancellationToken).GetResponseAsync();

        public Task<DomainInfo> UpdateAsync(Guid id, DomainInfo domain, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IDomainsServiceContract, DomainInfo>(_ => _.UpdateAsync(id, domain), _requestOptions, cancellationToken).GetResponseAsync();

        /// <summary>
        /// No body comes back, so the call's result goes through ValidateAsync rather than
        /// GetResponseAsync.
        /// </summary>
        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IDomainsServiceContract>(_ => _.DeleteAsync(id), _requestOptions, cancellationToken).ValidateAsync();

        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;
    }
}
