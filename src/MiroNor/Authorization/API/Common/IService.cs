using MiroNor.Authorization.API.Common.AuthenticationProviderPrincipals;
using MiroNor.Authorization.API.Common.Domains;
using MiroNor.Authorization.API.Common.Principals;
using MiroNor.Authorization.API.Common.Providers;
using MiroNor.Authorization.API.Common.Roles;
using MiroNor.Authorization.API.Common.Sessions;

namespace MiroNor.Authorization.API.Common
{
    /// <summary>
    /// API with all authentication services
    /// </summary>
    public interface IService :
        IDomainsService,
        IPrincipalsService,
        IProvidersService,
        IRolesService,
        ISessionsService,
        IAuthenticationProviderPrincipalsService
    {
        /// <summary>
        /// Access for domains service.
        /// </summary>
        IDomainsService DomainsService { get; }

        /// <summary>
        /// Access for principals service.
        /// </summary>
        IPrincipalsService PrincipalsService { get; }

        /// <summary>
        /// Access for providers service
        /// </summary>
        IProvidersService ProvidersService { get; }

        /// <summary>
        /// Access for roles service
        /// </summary>
        IRolesService RolesService { get; }

        /// <summary>
        /// Access for sessions service.
        /// </summary>
        ISessionsService SessionsService { get; }

        /// <summary>
        /// Access for authentication provider service.
        /// </summary>
        IAuthenticationProviderPrincipalsService AuthenticationProviderPrincipalsService { get; }
    }
}
