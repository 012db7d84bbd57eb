/*
 * Base for authentication managers: Create loads a configured subclass by type name and checks it
 * before handing it out. The AuthenticateAsync overloads and the public CreatePrincipalAsync first
 * build a SessionInfo from the request data on the calling thread, then run inside Task.Run to
 * resolve a provider and obtain a principal. The private CreatePrincipalAsync then merges claims
 * from the primary provider when needed, records principal, domain and provider on the session,
 * and passes it to the subclass's TryPersistSession. Principal lookups go straight to the injected
 * IPrincipalStore.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using MiroNor.Authorization.Common.Model;
using MiroNor.Common;
using MiroNor.Common.Authorization;
using MiroNor.Common.Dependencies;
using MiroNor.Common.Event;
using MiroNor.Common.Net.Http;
using MiroNor.Common.Reflection;
using MiroNor.Common.Timing;
using MiroNor.Common.Utils;
using MiroNor.Authorization.Common.Extensions;

namespace MiroNor.Authorization.Common
{
    public abstract class AuthenticationManager : IAuthenticationManager
    {
        private class SessionInfo : ISession
        {
            /// <summary>
            /// The session id is the security context id, so both always hold the same value.
            /// </summary>
            public Guid Id => SecurityContext;

            public Guid DomainId { get; set; }

            public Guid SecurityContext { get; set; }

            public Guid PrincipalId { get; set; }

            public string AuthProvider { get; set; }

            public string AuthProviderType { get; set; }

            public string PrincipalName { get; set; }

            public string UserAgent { get; set; }

            public string RemoteIp { get; set; }

            public DateTime Created { get; set; }

            public DateTime LastUpdate { get; set; }
        }

        protected IPrincipalStore Principals { get; }

        /// <summary>
        /// A null store is rejected here, so Principals is never null in the methods below.
        /// </summary>
        protected AuthenticationManager(IPrincipalStore principals) =>
            Principals = principals ?? throw new ArgumentNullException(nameof(principals));

        /// <summary>
        /// Only primary principal providers are used to the authenticate. Other principal sources are just used for roles/domains.
        /// </summary>
        public abstract Task<IAuthenticationProvider> GetPrimaryPrincipalSourceProviderAsync();

        /// <summary>
        /// Asynchronously finds an installed <see cref="IAuthenticationProvider"/> by its type ID.
        /// </summary>
        public abstract Task<IAuthenticationProvider> FindProviderAsync(string type);

        /// <summary>
        /// Asynchronously finds an installed <see cref="IAuthenticationProvider"/> by its CLR type.
        /// </summary>
        public abstract Task<IAuthenticationProvider> FindProviderAsync<TProvider>();

        /// <summary>
        /// Asynchronously fetches all <see cref="IPrincipal"/>s that are available from the configured providers and triggers a store update.
        /// </summary>
        public abstract Task SyncPrincipalsAsync();

        /// <summary>
        /// Returns true when the subclass has stored the session; only then does the principal's
        /// identity get the security context id stamped on it.
        /// </summary>
        protected abstract bool TryPersistSession(ISession session, out Task completionTask);

        public void Dispose() { }

        /// <summary>
        /// Injects a configured authentication manager instance by using the given configuration.
        /// </summary>
        /// <param name="configuration">Configuration of the subsystem to inject</param>
        /// <param name="model">Target model</param>
        /// <param name="serviceLocator">Service Locator for injecting dependencies</param>
        public static IAuthenticationManager Create(IAuthenticationConfiguration configuration, IPrincipalStore model, IDomainServiceLocator serviceLocator)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // A blank manager type name is rejected before any type lookup is tried.
            if (string.IsNullOrWhiteSpace(configuration.AuthenticationManager))
                throw new InvalidOperationException("There is no authentication manager configured.");

            // TryGetType yields null for a name it cannot resolve, which is turned into an
            // InvalidOperationException naming that type.
            var type = TypeHelper.TryGetType(configuration.AuthenticationManager);
            if (type == null)
                throw new InvalidOperationException("Cannot find AuthenticationManager type: " + configuration.AuthenticationManager);

            // The type needs a public constructor taking the store and service locator; if it does
            // not implement IAuthenticationManager the as-cast yields null and the next check
            // throws.
            var authManager = Activator.CreateInstance(type, model, serviceLocator) as IAuthenticationManager;
            if (authManager == null)
                throw new InvalidOperationException("Invalid authentication manager: " + configuration.AuthenticationManager);

            // Blocks on the task so that a manager with no primary principal source fails here,
            // when it is created, rather than at its first authentication.
            if (authManager.GetPrimaryPrincipalSourceProviderAsync().Result == null)
                throw new InvalidOperationException("Cannot find any primary principal source authentication provider");
            return authManager;
        }

        /// <inheritdoc />
        public virtual Task<IAuthenticationPrincipal> AuthenticateAsync(string providerType, params object[] arguments)
        {
            // Request data is read here, before Task.Run, so the session is built on the calling
            // thread and not inside the worker delegate.
            var session = GetSessionInfo();
            return Task.Run(async () =>
            {
                // A blank provider type completes with a null principal instead of throwing.
                if (string.IsNullOrWhiteSpace(providerType))
                    return null;

                var provider = await FindProviderAsync(providerType);
                // When no provider matches, FindProviderAsync gives null and
                // InternalAuthenticateAsync returns null.
                return await InternalAuthenticateAsync(provider, session, arguments);
            });
        }

        /// <inheritdoc />
        public virtual Task<IAuthenticationPrincipal> AuthenticateAsync<TProvider>(params object[] arguments)
        {
            var session = GetSessionInfo();
            return Task.Run(async () =>
            {
                var provider = await FindProviderAsync<TProvider>();
                return await InternalAuthenticateAsync(provider, session, arguments);
            });
        }

        /// <inheritdoc />
        public virtual Task<IPrincipal> FindPrincipalAsync(Guid id)
        {
            if (id == Guid.Empty)
                throw new ArgumentException("Invalid principal id.", nameof(id));

            return Principals.FindPrincipalAsync(id);
        }

        /// <inheritdoc />
        public virtual Task<IPrincipal> FindPrincipalAsync(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Invalid name.", nameof(name));

            return Principals.FindPrincipalAsync(name);
        }

        /// <inheritdoc />
        public Task<IAuthenticationPrincipal> CreatePrincipalAsync(string providerType, IPrincipal principal, Guid? securityContextId)
        {
            // A non-empty securityContextId is reused for the session; null or Guid.Empty starts a
            // new one.
            var session = GetSessionInfo(securityContextId);
            return Task.Run(async () =>
            {
                var provider = await FindProviderAsync(providerType);
                if (provider == null)
                    return null;

                // The provider turns the plain IPrincipal into an authentication principal, which
                // then takes the same path as a freshly authenticated one.
                return await CreatePrincipalAsync(provider, await provider.CreatePrincipalAsync(principal), session);
            });
        }

        private async Task<IAuthenticationPrincipal> InternalAuthenticateAsync(IAuthenticationProvider authProvider, SessionInfo session, params object[] arguments)
        {
            if (authProvider == null)
                return null;

            var principal = await authProvider.AuthenticateAsync(arguments);
            return await CreatePrincipalAsync(authProvider, principal, session);
        }

        private async Task<IAuthenticationPrincipal> CreatePrincipalAsync(IAuthenticationProvider authProvider, IAuthenticationPrincipal principal, SessionInfo session)
        {
            if (authProvider == null)
                return null;

            IAuthenticationPrincipal authPrincipal;
            // A principal from a primary provider is used as it is; one from another provider
            // keeps its own claims merged with those of a principal the primary source builds from
            // it.
            if (authProvider.IsPrimary)
            {
                authPrincipal = principal;
            }
            else
            {
                var primaryPrincipalSource = await GetPrimaryPrincipalSourceProviderAsync();
                authPrincipal = principal.MergeClaims(await primaryPrincipalSource.CreatePrincipalAsync(principal));
            }

            // Session fields come from the provider's principal, not the merged one; that
            // principal must carry a real domain, because Domain.Null throws when its Huid is
            // read.
            session.PrincipalId = principal.Id;
            session.PrincipalName = principal.Name;
            session.DomainId = principal.Domain.Huid;
            session.AuthProvider = authProvider.Name;
            session.AuthProviderType = authProvider.ProviderType;

            // Only identities that are ClaimsIdentity get the security context id; any other
            // identity type is passed over by the as-cast.
            if (TryPersistSession(session, out var persistTask))
                (authPrincipal.Identity as ClaimsIdentity)?.SetSecurityContextId(session.SecurityContext);

            return authPrincipal;
        }

        private SessionInfo GetSessionInfo(Guid? securityContext = null)
        {
            var httpContext = HttpRequestContext.Current;
            // Without a current request, user agent and remote IP fall back to empty strings.
            var userAgent = httpContext?.RequestHeaders["User-Agent"] ?? string.Empty;
            var remoteIp = httpContext?.Connection?.OriginalClientAddress ?? string.Empty;

            // Both null and Guid.Empty get a fresh GUID, so passing Guid.Empty to
            // CreatePrincipalAsync starts a new security context.
            if (securityContext == null || securityContext == Guid.Empty)
                securityContext = Guid.NewGuid();

            // Created and LastUpdate start from one clock reading, so a new session has equal
            // timestamps.
            var now = Clock.Default.UtcNow;

            return new SessionInfo
            {
                SecurityContext = securityContext.Value,
                UserAgent = userAgent,
                RemoteIp = remoteIp,
                Created = now,
                LastUpdate = now
            };
        }
    }
}
