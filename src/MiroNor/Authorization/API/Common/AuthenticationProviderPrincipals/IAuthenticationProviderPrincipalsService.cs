using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;

namespace MiroNor.Authorization.API.Common.AuthenticationProviderPrincipals
{
    /// <summary>
    /// Authentication provider principals service
    /// </summary>
    public interface IAuthenticationProviderPrincipalsService
    {
        /// <summary>
        /// Returns all authentication provider principals.
        /// </summary>
        /// <param name="optionalArguments">Optional arguments, if any</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IEnumerable<AuthenticationProviderPrincipalInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns all authentication provider principals by id.
        /// </summary>
        /// <param name="providerId">Id to fetch</param>
        /// <param name="providerData">username used in the provider</param>
        /// <returns></returns>
        Task<AuthenticationProviderPrincipalInfo> GetByProviderIdAndProviderData(Guid providerId, string providerData);
    }

    /// <summary>
    /// Interface for AuthenticationProviderPrincipals
    /// </summary>
    [Version(1, 0)]
    [RouteHint("authenticationProviderPrincipals")]
    [Summary("Service for managing AuthenticationProviderPrincipals.")]
    [ServiceContract(Name = "AuthenticationProviderPrincipalsService")]
    [SecuredBy(SecuredByAttribute.Types.Bearer)]
    // ReSharper disable once InconsistentNaming
    public interface IAuthenticationProviderPrincipalsServiceContract
    {
        /// <summary>
        /// Returns a collection of AuthenticationProviderPrincipals.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "")]
        [AllowedRoles("auth.Reader")]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [Summary("Returns a collection of AuthenticationProviderPrincipals.")]
        [MinorVersion(0, "Added")]
        Task<IEnumerable<AuthenticationProviderPrincipalInfo>> GetAsync();

        /// <summary>
        /// Returns an AuthenticationProviderPrincipals.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{providerId}/{providerData}")]
        [AllowedRoles("auth.Reader")]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [Summary("Returns an AuthenticationProviderPrincipals.")]
        [MinorVersion(0, "Added")]
        Task<AuthenticationProviderPrincipalInfo> GetByProviderIdAndProviderData(Guid providerId, string providerData);
    }
}
