/*
 * Calls the roles web service through an IWebApiClient. Each public method names one operation of
 * IRolesServiceContract in a lambda and sends it with request options fixed at construction. The
 * constructors build those options once and can add the contract's route and version prefixes; the
 * URI overload first points the web client at an address. Only the list call takes per-call
 * OptionalArguments. Replies are read with GetResponseAsync, except for the delete, whose reply is
 * only checked with ValidateAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;

namespace MiroNor.Authorization.API.Runtime.Roles
{
    public sealed class Client : IRolesService
    {
        private readonly IWebApiClient _client;
        /// <summary>
        /// Set only in the constructor and shared by every call; the list call passes them through
        /// ToRequestOptions together with its optional arguments.
        /// </summary>
        private readonly RequestOptions _requestOptions;

        public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
        {
            _client = client;
            _requestOptions = requestOptions.Clone();
            // With the flag set, the contract's route prefix and version prefix are added to the
            // stored options and the field takes the result. OrNew comes first because the options
            // passed in may be null.
            if (prependRouteAndVersionPrefix)
            {
                _requestOptions = _requestOptions.OrNew()
                    .AddRoutePrefix<IRolesServiceContract>()
                    .WithVersionPrefix<IRolesServiceContract>();
            }
        }

        /// <summary>
        /// Points the web client at the given address with WithAddress, then runs the other
        /// constructor, so the options are handled the same way on both paths.
        /// </summary>
        public Client([NotNull] IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        public Task<IEnumerable<RoleInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default) =>
            _client.InvokeAsync<IRolesServiceContract, IEnumerable<RoleInfo>>(_ => _.GetAsync(), optionalArguments.ToRequestOptions(_requestOptions), cancellationToken)
                .GetResponseAsync();

        public Task<RoleInfo> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
            _client.InvokeAsync<IRolesServiceContract, RoleInfo>(_ => _.GetByIdAsync(id), _requestOptions, cancellationToken).GetResponseAsync();

        public Task<RoleDetails> UpdateAsync(Guid id, RoleDetails role, CancellationToken cancellationToken = default) =>
            _client.InvokeAsync<IRolesServiceContract, RoleDetails>(_ => _.UpdateAsync(id, role), _requestOptions, cancellationToken).GetResponseAsync();

        public Task<RoleInfo> AddAsync(RoleInfo role, CancellationToken cancellationToken = default) =>
            _client.InvokeAsync<IRolesServiceContract, RoleInfo>(_ => _.AddAsync(role), _requestOptions, cancellationToken).GetResponseAsync();

        /// <summary>
        /// The delete returns no value, so its reply is checked by ValidateAsync rather than read.
        /// </summary>
        public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default) => _client.InvokeAsync<IRolesServiceContract>(_ => _.DeleteAsync(id), _requestOptions, cancellationToken).ValidateAsync();
    }
}
