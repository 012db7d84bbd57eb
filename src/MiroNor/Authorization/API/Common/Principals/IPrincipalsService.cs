using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;

namespace MiroNor.Authorization.API.Common.Principals
{
    /// <summary>
    /// Interface for principalsservice
    /// </summary>
    public interface IPrincipalsService
    {
        /// <summary>
        /// Returns a collection of principals.
        /// </summary>
        /// <param name="optionalArguments">Optional arguments, if any</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<IEnumerable<PrincipalInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns specified principal.
        /// </summary>
        /// <param name="id">Id of principal to fetch</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns></returns>
        Task<PrincipalDetails> GetByIdAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Add a principal.
        /// </summary>
        /// <param name="principal">Principal to add</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        /// <returns>Added Principal</returns>
        Task<PrincipalInfo> AddAsync(Principal principal, CancellationToken cancellationToken = default(CancellationToken));
        
        /// <summary>
        /// Update a principal.
        /// </summary>
        /// <param name="id">Id of principal to be updated</param>
        /// <param name="principal">Details of principal update</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        Task UpdateAsync(Guid id, PrincipalDetails principal, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Delete a principal.
        /// </summary>
        /// <param name="id">Id of principal to delete.</param>
        /// <param name="cancellationToken">Cancellationtoken</param>
        Task DeleteAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// API with operations for a principal object
    /// </summary>
    [Version(1, 0)]
    [RouteHint("principals")]
    [Summary("Service for managing principals.")]
    [ServiceContract(Name = "PrincipalsService")]
    [SecuredBy(SecuredByAttribute.Types.Bearer)]
    // ReSharper disable once InconsistentNaming
    public interface IPrincipalsServiceContract
    {
        /// <summary>
        /// Returns a collection of principals.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "")]
        [AllowedRoles("auth.Reader")]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [Summary("Returns a collection of principals.")]
        [MinorVersion(0, "Added")]
        Task<IEnumerable<PrincipalInfo>> GetAsync();

        /// <summary>
        /// Returns specified principal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}")]
        [AllowedRoles("auth.Reader")]
        [Summary("Returns a principal based on id.")]
        [MinorVersion(0, "Added")]
        Task<PrincipalDetails> GetByIdAsync(Guid id);

        /// <summary>
        /// Add a principal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        [AllowedRoles("auth.SystemAdministrator")]
        [Summary("Add a new principal.")]
        [MinorVersion(0, "Added")]
        Task<PrincipalInfo> AddAsync(Principal principal);

        /// <summary>
        /// Update a principal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "{id}")]
        [AllowedRoles("auth.SystemAdministrator")]
        [Summary("Update a principal.")]
        [MinorVersion(0, "Added")]
        Task UpdateAsync(Guid id, PrincipalDetails principal);

        /// <summary>
        /// Delete a principal.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}")]
        [AllowedRoles("auth.SystemAdministrator")]
        [Summary("Delete a principal.")]
        [MinorVersion(0, "Added")]
        Task DeleteAsync(Guid id);
    }
}
