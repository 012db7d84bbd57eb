/*
 * Calls the sessions web service through an IWebApiClient. Each method names one
 * ISessionsServiceContract operation in a lambda and sends it with options built once in the
 * constructor. The constructor can add the contract's route and version prefixes, and the URI
 * overload first points the web client at an address. Only the list call passes its
 * OptionalArguments through ToRequestOptions, and every reply is read with GetResponseAsync.
 * Sessions can be listed, fetched by id, added and updated, but there is no delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Sessions;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.API.Runtime.Sessions
{
    public sealed class Client : ISessionsService
    {
        private readonly IWebApiClient _client;
        private readonly RequestOptions _requestOptions;

        public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();
            // OrNew comes first because the options given may be null; the two prefix calls then
            // produce the options the field keeps.
            if (prependRouteAndVersionPrefix)
            {
                _requestOptions = _requestOptions.OrNew()
                    .AddRoutePrefix<ISessionsServiceContract>()
                    .WithVersionPrefix<ISessionsServiceContract>();
            }
        }

        public Client([NotNull] IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        public Task<IEnumerable<SessionDetails>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default) =>
            _client.InvokeAsync<ISessionsServiceContract, IEnumerable<SessionDetails>>(_ => _.GetAsync(), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                .GetResponseAsync();

        /// <summary>
        /// Unlike the other calls, this one takes no CancellationToken and passes none to
        /// InvokeAsync.
        /// </summary>
        public Task<SessionDetails> GetSessionByIdAsync(Guid id) =>
            _client.InvokeAsync<ISessionsServiceContract, SessionDetails>(_ => _.GetSessionByIdAsync(id), _requestOptions).GetResponseAsync();

        public Task<SessionDetails> AddAsync(SessionDetails session, CancellationToken cancellationToken = default) => 
            _client.InvokeAsync<ISessionsServiceContract, SessionDetails>(_ => _.AddAsync(session), _requestOptions, cancellationToken).GetResponseAsync();

        public Task<SessionDetails> UpdateAsync(Guid id, SessionDetails session, CancellationToken cancellationToken = default) => 
            _client.InvokeAsync<ISessionsServiceContract, SessionDetails>(_ => _.UpdateAsync(id, session), _requestOptions, cancellationToken)
                .GetResponseAsync();
    }
}
