/*
 * Forwards principal operations to a remote web API through an IWebApiClient, describing each call
 * with IPrincipalsServiceContract. The constructor settles the options once and every call reuses
 * them. Only the list call merges per-call arguments into those options.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Principals;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.API.Runtime.Principals
{
    public sealed class Client : IPrincipalsService
    {
        /// <summary>
        /// With prependRouteAndVersionPrefix true, route and version prefixes from
        /// IPrincipalsServiceContract are added to the given options; otherwise the options stand
        /// as passed.
        /// </summary>
        public Client([NotNull]IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = default)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();
            if(prependRouteAndVersionPrefix)
                _requestOptions = _requestOptions.OrNew().AddRoutePrefix<IPrincipalsServiceContract>().WithVersionPrefix<IPrincipalsServiceContract>();
        }
        /// <summary>
        /// Points the web client at relativeOrAbsoluteUri first, then runs the main constructor
        /// with the remaining arguments.
        /// </summary>
        public Client([NotNull]IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = default)
          : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix) {}

        public Task<IEnumerable<PrincipalInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IPrincipalsServiceContract, IEnumerable<PrincipalInfo>>(_ => _.GetAsync(), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken).GetResponseAsync();

        /// <summary>
        /// Returns the fuller PrincipalDetails, whereas listing and adding yield PrincipalInfo.
        /// </summary>
        public Task<PrincipalDetails> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IPrincipalsServiceContract, PrincipalDetails>(_ => _.GetByIdAsync(id), _requestOptions, cancellationToken).GetResponseAsync();

        /// <summary>
        /// Takes a Principal and returns the PrincipalInfo read from the response.
        /// </summary>
        public Task<PrincipalInfo> AddAsync(Principal principal, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IPrincipalsServiceContract, PrincipalInfo>(_ => _.AddAsync(principal), _requestOptions, cancellationToken).GetResponseAsync();

        /// <summary>
        /// The update returns no body, so its result is checked through ValidateAsync, as the
        /// delete's is.
        /// </summary>
        public Task UpdateAsync(Guid id, PrincipalDetails principal, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IPrincipalsServiceContract>(_ => _.UpdateAsync(id, principal), _requestOptions, cancellationToken).ValidateAsync();

        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default)
          => _client.InvokeAsync<IPrincipalsServiceContract>(_ => _.DeleteAsync(id), _requestOptions, cancellationToken).ValidateAsync();

        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;
    }
}
