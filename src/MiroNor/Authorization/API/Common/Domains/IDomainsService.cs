using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using MiroNor.Authorization.Common;
using MiroNor.Common.Net;

namespace MiroNor.Authorization.API.Common.Domains
{
    /// <summary>
    /// Interface for domain services
    /// </summary>
    public interface IDomainsService
    {
        /// <summary>
        /// Access for domains service.
        /// </summary>
        Task<IEnumerable<DomainInfo>> GetAsync(OptionalArguments optionalArguments = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get a domain by id.
        /// </summary>
        Task<DomainInfo> GetByIdAsync(Guid id, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Add domain.
        /// </summary>
        Task<DomainInfo> AddAsync(DomainInfo domain, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Update domain.
        /// </summary>
        Task<DomainInfo> UpdateAsync(Guid id, DomainInfo domain, CancellationToken cancellationToken = new CancellationToken());

        /// <summary>
        /// Delete domain.
        /// </summary>
        Task DeleteAsync(Guid id, CancellationToken cancellationToken = new CancellationToken());
    }

    /// <summary>
    /// Service for managing Domains
    /// </summary>
    [Version(1, 0)]
    [Version(1, 1)]
    [RouteHint("domains")]
    [Summary("Service for managing domains.")]
    [ServiceContract(Name = "DomainsService")]
    [SecuredBy(SecuredByAttribute.Types.Bearer)]
    // ReSharper disable once InconsistentNaming
    public interface IDomainsServiceContract
    {
        /// <summary>
        /// Returns a collection of domains.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "")]
        [AllowedRoles("auth.Reader")]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        [OptArgs(typeof(OptionalArguments.Sorting))]
        [Summary("Returns a collection of domains.")]
        [MinorVersion(0, "Added")]
        Task<IEnumerable<DomainInfo>> GetAsync();

        /// <summary>
        /// Get a domain by id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}")]
        [AllowedRoles(Roles = "auth.Reader")]
        [Summary("Get specified domain by id")]
        [MinorVersion(1, "Added")]
        Task<DomainInfo> GetByIdAsync(Guid id);

        /// <summary>
        /// Add a domain.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        [AllowedRoles("auth.SystemAdministrator")]
        [Summary("Add a new domain.")]
        [MinorVersion(0, "Added")]
        Task<DomainInfo> AddAsync(DomainInfo domain);

        /// <summary>
        /// Update a domain.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "{id}")]
        [AllowedRoles("auth.SystemAdministrator")]
        [Summary("Update a domain.")]
        [MinorVersion(0, "Added")]
        Task<DomainInfo> UpdateAsync(Guid id, DomainInfo domain);

        /// <summary>
        /// Delete a domain.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}")]
        [AllowedRoles("auth.SystemAdministrator")]
        [Summary("Delete a domain.")]
        [MinorVersion(0, "Added")]
        Task DeleteAsync(Guid id);
    }
}
