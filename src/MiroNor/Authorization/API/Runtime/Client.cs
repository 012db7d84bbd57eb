/*
 * Combines the domain, principal, provider, role, session and authentication-provider-principal
 * clients behind one object that implements all six service interfaces plus IService. The
 * constructors prepare one IWebApiClient and one set of request options, and every sub-client
 * shares them. Each sub-client is built lazily the first time its property is read. Every
 * interface method forwards straight to the matching property, so the first call into an area also
 * creates that area's client. Among the forwarding methods, only the session calls and
 * GetByProviderIdAndProviderData are public; the rest are explicit and need a cast to their
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common;
using MiroNor.Authorization.API.Common.AuthenticationProviderPrincipals;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Common.Principals;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Authorization.API.Common.Sessions;
using MiroNor.Authorization.API.Runtime.AuthenticationProviderPrincipals;
using MiroNor.Authorization.API.Runtime.Domains;
using MiroNor.Authorization.API.Runtime.Principals;
using MiroNor.Authorization.API.Runtime.Providers;
using MiroNor.Authorization.API.Runtime.Roles;
using MiroNor.Authorization.API.Runtime.Sessions;
using MiroNor.Common;
using MiroNor.Common.Annotations;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Reflection;

namespace MiroNor.Authorization.API.Runtime
{
    /// <summary>
    /// Several interfaces declare GetAsync with the same parameters but different result types, so
    /// those members are implemented explicitly. The public GetAsync, AddAsync and UpdateAsync on
    /// Client are the session versions, so calling them through a Client reference reaches the
    /// sessions client.
    /// </summary>
    public sealed class Client : IService, IDomainsService, IPrincipalsService, IProvidersService, IRolesService, ISessionsService, IAuthenticationProviderPrincipalsService
    {
        /// <summary>
        /// Each Lazy uses the default thread-safe mode, so a sub-client is constructed at most once
        /// even when its property is first read from several threads at once.
        /// </summary>
        private readonly Lazy<Domains.Client> _domainsClient;
        private readonly Lazy<Principals.Client> _principalsClient;
        private readonly Lazy<Providers.Client> _providersClient;
        private readonly Lazy<Roles.Client> _rolesClient;
        private readonly Lazy<Sessions.Client> _sessionsClient;
        private readonly Lazy<AuthenticationProviderPrincipals.Client> _authProviderPrincipalsClient;

        public Client([NotNull] IWebApiClient client, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
        {
            // Everything below, including the route prefix, uses the value Clone returns rather
            // than the argument itself, and all six factories capture that one value.
            requestOptions = requestOptions.Clone();

            if (prependRouteAndVersionPrefix)
            {
                // OrNew comes before AddRoutePrefix because the parameter is marked CanBeNull and
                // may arrive as null.
                requestOptions = requestOptions.OrNew().AddRoutePrefix<IService>();
            }

            // Each sub-client is passed true for its own prefix flag, whatever this constructor's
            // prependRouteAndVersionPrefix was.
            _domainsClient = new Lazy<Domains.Client>(() => new Domains.Client(client, requestOptions, true));
            _principalsClient = new Lazy<Principals.Client>(() => new Principals.Client(client, requestOptions, true));
            _providersClient = new Lazy<Providers.Client>(() => new Providers.Client(client, requestOptions, true));
            _rolesClient = new Lazy<Roles.Client>(() => new Roles.Client(client, requestOptions, true));
            _sessionsClient = new Lazy<Sessions.Client>(() => new Sessions.Client(client, requestOptions, true));
            _authProviderPrincipalsClient = new Lazy<AuthenticationProviderPrincipals.Client>(() => new AuthenticationProviderPrincipals.Client(client, requestOptions, true));
        }

        /// <summary>
        /// Points the web client at relativeOrAbsoluteUri through WithAddress, then runs the first
        /// constructor with the result.
        /// </summary>
        public Client([NotNull] IWebApiClient client, [NotNull] Uri relativeOrAbsoluteUri, [CanBeNull] RequestOptions requestOptions = null, bool prependRouteAndVersionPrefix = false)
            : this(client.WithAddress(relativeOrAbsoluteUri), requestOptions, prependRouteAndVersionPrefix)
        {
        }

        /// <summary>
        /// Reading any of these properties creates its sub-client on first use and returns that
        /// same instance on every later read.
        /// </summary>
        public IDomainsService DomainsService => _domainsClient.Value;
        public IPrincipalsService PrincipalsService => _principalsClient.Value;
        public IProvidersService ProvidersService => _providersClient.Value;
        public IRolesService RolesService => _rolesClient.Value;
        public ISessionsService SessionsService => _sessionsClient.Value;
        public IAuthenticationProviderPrincipalsService AuthenticationProviderPrincipalsService => _authProviderPrincipalsClient.Value;

        /// <summary>
        /// The explicit implementations from here on only forward to the matching property. They
        /// add no checks or options of their own, so argument handling and errors come from the
        /// sub-clients.
        /// </summary>
        Task<DomainInfo> IDomainsService.GetByIdAsync(Guid id, CancellationToken cancellation) =>
            DomainsService.GetByIdAsync(id, cancellation);

        Task<DomainInfo> IDomainsService.AddAsync(DomainInfo domain, CancellationToken cancellationToken) =>
            DomainsService.AddAsync(domain, cancellationToken);

        Task<DomainInfo> IDomainsService.UpdateAsync(Guid id, DomainInfo domain, CancellationToken cancellationToken) =>
            DomainsService.UpdateAsync(id, domain, cancellationToken);

        Task IDomainsService.DeleteAsync(Guid id, CancellationToken cancellationToken) =>
            DomainsService.DeleteAsync(id, cancellationToken);

        Task<IEnumerable<DomainInfo>> IDomainsService.GetAsync(OptionalArguments optionalArguments, CancellationToken cancellationToken) =>
            DomainsService.GetAsync(optionalArguments, cancellationToken);

        Task<IEnumerable<PrincipalInfo>> IPrincipalsService.GetAsync(OptionalArguments optionalArguments, CancellationToken cancellationToken) =>
            PrincipalsService.GetAsync(optionalArguments, cancellationToken);

        Task<PrincipalDetails> IPrincipalsService.GetByIdAsync(Guid id, CancellationToken cancellationToken) =>
            PrincipalsService.GetByIdAsync(id, cancellationToken);

        Task<PrincipalInfo> IPrincipalsService.AddAsync(Principal principal, CancellationToken cancellationToken) =>
            PrincipalsService.AddAsync(principal, cancellationToken);

        Task IPrincipalsService.UpdateAsync(Guid id, PrincipalDetails principal, CancellationToken cancellationToken) =>
            PrincipalsService.UpdateAsync(id, principal, cancellationToken);

        Task IPrincipalsService.DeleteAsync(Guid id, CancellationToken cancellationToken) =>
            PrincipalsService.DeleteAsync(id, cancellationToken);

        Task<IEnumerable<ProviderInfo>> IProvidersService.GetAsync(OptionalArguments optionalArguments, CancellationToken cancellationToken) =>
            ProvidersService.GetAsync(optionalArguments, cancellationToken);

        Task<ProviderDetails> IProvidersService.GetByIdAsync(Guid id, CancellationToken cancellationToken) =>
            ProvidersService.GetByIdAsync(id, cancellationToken);

        Task<ProviderDetails> IProvidersService.GetPrimaryPrincipalSourceProviderAsync(CancellationToken cancellationToken) =>
            ProvidersService.GetPrimaryPrincipalSourceProviderAsync(cancellationToken);

        Task<ProviderInfo> IProvidersService.AddAsync(Provider provider, CancellationToken cancellationToken) =>
            ProvidersService.AddAsync(provider, cancellationToken);

        Task IProvidersService.UpdateAsync(Guid id, ProviderDetails provider, CancellationToken cancellationToken) =>
            ProvidersService.UpdateAsync(id, provider, cancellationToken);

        Task IProvidersService.DeleteAsync(Guid id, CancellationToken cancellationToken) =>
            ProvidersService.DeleteAsync(id, cancellationToken);

        /// <summary>
        /// orderNo is passed through unchanged; its meaning and valid range are decided by the
        /// providers client.
        /// </summary>
        Task IProvidersService.MoveToAsync(Guid id, int orderNo, CancellationToken cancellationToken) =>
            ProvidersService.MoveToAsync(id, orderNo, cancellationToken);

        Task<IEnumerable<RoleInfo>> IRolesService.GetAsync(OptionalArguments optionalArguments, CancellationToken cancellationToken) =>
            RolesService.GetAsync(optionalArguments, cancellationToken);

        Task<RoleInfo> IRolesService.GetByIdAsync(Guid id, CancellationToken cancellationToken) =>
            RolesService.GetByIdAsync(id, cancellationToken);

        Task<RoleDetails> IRolesService.UpdateAsync(Guid id, RoleDetails role, CancellationToken cancellationToken) =>
            RolesService.UpdateAsync(id, role, cancellationToken);

        Task<RoleInfo> IRolesService.AddAsync(RoleInfo role, CancellationToken cancellationToken) =>
            RolesService.AddAsync(role, cancellationToken);

        Task IRolesService.DeleteAsync(Guid id, CancellationToken cancellationToken) =>
            RolesService.DeleteAsync(id, cancellationToken);

        /// <summary>
        /// optionalArguments defaults to null and is forwarded as is.
        /// </summary>
        public Task<IEnumerable<SessionDetails>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            SessionsService.GetAsync(optionalArguments, cancellationToken);

        /// <summary>
        /// Takes no cancellation token, so this call cannot be cancelled through the composite.
        /// </summary>
        public Task<SessionDetails> GetSessionByIdAsync(Guid Id) =>
            SessionsService.GetSessionByIdAsync(Id);

        public Task<SessionDetails> AddAsync(SessionDetails session, CancellationToken cancellationToken = default(CancellationToken)) =>
            SessionsService.AddAsync(session, cancellationToken);

        public Task<SessionDetails> UpdateAsync(Guid id, SessionDetails session, CancellationToken cancellationToken = default(CancellationToken)) =>
            SessionsService.UpdateAsync(id, session, cancellationToken);

        /// <summary>
        /// Forwards providerId and providerData unchanged and takes no cancellation token.
        /// </summary>
        public Task<AuthenticationProviderPrincipalInfo> GetByProviderIdAndProviderData(Guid providerId, string providerData) =>
            AuthenticationProviderPrincipalsService.GetByProviderIdAndProviderData(providerId, providerData);

        /// <summary>
        /// Explicit because a public GetAsync with these parameters already exists for sessions.
        /// </summary>
        Task<IEnumerable<AuthenticationProviderPrincipalInfo>> IAuthenticationProviderPrincipalsService.GetAsync(OptionalArguments optionalArguments, CancellationToken cancellationToken) =>
            AuthenticationProviderPrincipalsService.GetAsync(optionalArguments, cancellationToken);
    }
}
