// Part of the stand-in for the product's servers: the authorization server. It serves 001's contracts (token, domains,
// principals, providers, roles, sessions, authentication-provider principals) under {path}/api/{version}/{route}, as
// the 002 clients call them, and the app's sign-in routes (ISignInServiceContract) under {path}; a bearer token makes
// its principal current for the request, and [AllowedRoles] on 001's contracts is checked by the project's
// RoleBasedAccessRequestProcessor.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MiroNor.Authorization.API.Common.AuthenticationProviderPrincipals;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Common.Principals;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Authorization.API.Common.Sessions;
using MiroNor.Authorization.API.Common.Token;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http.Dispatcher;
using MiroNor.Common.Timing;

namespace MiroNor.Servers.Authorization
{
    /// <summary>Settings of the authorization server.</summary>
    public sealed class AuthorizationServerOptions
    {
        public const string DefaultPath = "miroNor/authorization";

        public string Path { get; set; } = DefaultPath;
        public string UsersFile { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Authorization", "users.json");
        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan RefreshTokenLifetime { get; set; } = TimeSpan.FromDays(14);
        public IClock Clock { get; set; } = MiroNor.Common.Timing.Clock.Default;
    }

    /// <summary>The authorization server: its directory, its tokens and the services that serve them.</summary>
    public sealed class AuthorizationServer
    {
        private static readonly Type[] Contracts =
        {
            typeof(ITokenServiceContract), typeof(IDomainsServiceContract), typeof(IPrincipalsServiceContract), typeof(IProvidersServiceContract),
            typeof(IRolesServiceContract), typeof(ISessionsServiceContract), typeof(IAuthenticationProviderPrincipalsServiceContract),
        };

        private AuthorizationServer(AuthorizationServerOptions options)
        {
            Directory = new UserDirectory(options.UsersFile);
            Tokens = new TokenStore(options.AccessTokenLifetime, options.RefreshTokenLifetime, options.Clock);
            Manager = new DirectoryAuthenticationManager(Directory);
        }

        public UserDirectory Directory { get; }
        public TokenStore Tokens { get; }
        public IAuthenticationManager Manager { get; }

        /// <summary>Adds the authorization server to <paramref name="host" />.</summary>
        public static AuthorizationServer AddTo(ServerHost host, AuthorizationServerOptions options = null)
        {
            options = options ?? new AuthorizationServerOptions();
            var server = new AuthorizationServer(options);
            var tokens = new TokenService(server.Tokens, server.Manager, server.Directory);
            var directoryServices = new DirectoryServices(server.Directory);
            var path = options.Path.Trim('/');

            host.AddService(path, typeof(ISignInServiceContract), tokens);
            foreach (var contract in Contracts)
            {
                var implementation = contract == typeof(ITokenServiceContract) ? tokens
                    : contract == typeof(IDomainsServiceContract) ? new DomainsService(server.Directory)
                    : (object)directoryServices;
                foreach (var version in VersionAttribute.GetValues(contract)) // a client names the version an operation came with
                    host.AddService($"{path}/api/{version.Major}.{version.Minor}/{RouteHintAttribute.GetValue(contract)}", contract, implementation);
            }

            host.AddRequestScope(request => server.Authenticate(request));
            host.AddPreRequestHandler(new ContractsOnly(new RoleBasedAccessRequestProcessor()));
            return server;
        }

        /// <summary>Makes the principal of the request's bearer token current (null when it carries no valid one).</summary>
        private IDisposable Authenticate(HttpRequestMessage request)
        {
            var authorization = request.Headers.Authorization;
            var ticket = authorization?.Scheme == "Bearer" ? Tokens.Find(authorization.Parameter, false) : null;
            return ticket == null ? null : PrincipalIdentity.Override(PrincipalIdentity.Create(ticket.Identity).WithToken(authorization.Parameter));
        }

        /// <summary>Checks the roles of 001's operations only (other servers share the host).</summary>
        private sealed class ContractsOnly : IRequestProcessor
        {
            private readonly IRequestProcessor _inner;

            public ContractsOnly(IRequestProcessor inner) => _inner = inner;

            public Task ProcessAsync(IDispatcherOperationContext operationContext) =>
                Contracts.Contains(operationContext.OperationDescriptor.MethodInfo.DeclaringType) ? _inner.ProcessAsync(operationContext) : Task.CompletedTask;
        }
    }
}
